namespace Privevex.Noah.Modules
{
    /// <summary>
    /// A conversion the server offers for public data of one data type code, from one format to
    /// another (see Action.ConvertData).
    /// </summary>
    public class ActionConverter : NoahObjectBase
    {
        internal ActionConverter(short dataTypeCode, short fromFormat, short toFormat)
        {
            this.DataTypeCode = dataTypeCode;
            this.FromFormat = fromFormat;
            this.ToFormat = toFormat;
        }

        public short DataTypeCode { get; private set; }

        public short FromFormat { get; private set; }

        public short ToFormat { get; private set; }
    }
}
