/*
 * Holds a data type as three short values (code, format and format extension) and checks it
 * against the data types in the shared constant data. Set copies all three values from another
 * instance and then runs that check. Include walks the list from NoahConstDef.ConstData and
 * matches an entry with an equal code whose format range covers this format. DataTypes is the
 * collection of such entries, and its clear empties the backing list.
 */
using Privevex.Noah.ClientIF;
using System.Runtime.CompilerServices;


namespace Privevex.Noah.Modules
{
    public partial class DataType : NoahObjectBase
    {
        private short _code;
        public short Code
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _code; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _code = value; }
        }

        private short _format;
        public short Format
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _format; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _format = value; }
        }

        private short _formatExt;
        public short FormatExt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _formatExt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _formatExt = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataType()
            : base()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataType Copy()
        {
            DataType retClass = new DataType(this);
            return retClass;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Set(DataType dataType)
        {
            this.Code = dataType.Code;
            this.Format = dataType.Format;
            this.FormatExt = dataType.FormatExt;
            Include();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool Include()
        {
            DataTypes dataTypes = NoahConstDef.ConstData.GetDataTypes();
            foreach (DataType item in dataTypes)
            {
                if (this.Code == item.Code)
                {
                    // A Format of 0 matches any entry with the same code; otherwise an entry with
                    // Format 100 accepts 100 through 199, so 150 matches and 200 does not.
                    if ((this.Format == 0) ||
                        ((item.Format <= this.Format) && (this.Format <= (item.Format + 99))))
                    {
                        return true;
                    }
                }
            }
            // Reached when no entry has this code, or when every entry with this code has a range
            // that leaves Format out.
            return false;
        }
    } 
    public class DataTypes : NoahObjectCollection<DataType>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void clear()
        {
            items.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public new void Add(DataType item)
        {
            base.Add(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTypes()
            : base()
        {
        }
    }
}
