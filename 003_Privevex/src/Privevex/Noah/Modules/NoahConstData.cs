using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The server's constant data: the registered data types that DataType.Include checks a
    /// code and format against. NoahConstDef.ConstData creates it once connected.
    /// </summary>
    internal class NoahConstData
    {
        private DataTypes dataTypes;

        public NoahConstData()
        {
        }

        /// <summary>
        /// The registered data types, read from the server on first use.
        /// </summary>
        internal DataTypes GetDataTypes()
        {
            if (this.dataTypes == null)
            {
                ModuleContext context = NoahConstDef.Context;
                DataTypes registered = new DataTypes();
                foreach (IDataType dataType in context.GetConnection().GetDataTypes(context.InstanceId))
                {
                    registered.Add(new DataType(dataType.DataTypeCode(context.InstanceId), dataType.DataFmtStd(context.InstanceId),
                        dataType.DataFmtExt(context.InstanceId)));
                }
                this.dataTypes = registered;
            }
            return this.dataTypes;
        }
    }
}
