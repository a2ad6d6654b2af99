using System.Runtime.CompilerServices;

namespace Privevex.Noah.Modules
{
    public partial class DataType
    {
        /// <summary>
        /// Copies the three codes of another data type. A null other throws NullReferenceException
        /// before any field is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataType(DataType other)
            : this(other.Code, other.Format, other.FormatExt)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataType(short code, short format, short formatExt)
            : base()
        {
            this.Code = code;
            this.Format = format;
            this.FormatExt = formatExt;
        }

        /// <summary>
        /// True for a registered code and format combination (see Include).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsValid()
        {
            return Include();
        }

        /// <summary>
        /// This check is the same as IsValid, since both only call Include.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsValidConfigFormat()
        {
            return Include();
        }
    }
}
