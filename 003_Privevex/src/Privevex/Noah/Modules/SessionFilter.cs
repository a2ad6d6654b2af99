/*
 * Decides whether an action passes a filter that can restrict by module and by a list of data type
 * codes and formats. IsMatch checks the module first, then looks for a data type entry matching
 * the action's code and format. Assigning Module or DataTypes pushes the filter to the attached
 * Sessions through ApplyFilter. Reset clears the criteria, and Copy yields a filter with rebuilt
 * criteria and no Sessions.
 */
namespace Privevex.Noah.Modules
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using log4net;

    public sealed class SessionFilter
    {
        /// <summary>
        /// A data type entry with this format accepts its code in any format.
        /// </summary>
        private const short AnyFormat = -1;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Sessions sessions;
        private DataTypes dataTypes;
        private Module module;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            if (this.dataTypes == null)
            {
                return;
            }
            // Empties the existing collection in place, so anyone holding the same DataTypes
            // instance sees it cleared.
            this.dataTypes.Clear();
            this.module = null;
            if ((this.sessions != null) && (this.sessions.Parent != null))
            {
                this.Sessions.ApplyFilter(null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SessionFilter Copy()
        {
            // The copy gets no Sessions, so setting its criteria applies nothing until Sessions is
            // assigned.
            SessionFilter filter = new SessionFilter();
            filter.module = this.module == null ? null : new Module(this.module);
            if (this.dataTypes == null)
            {
                return filter;
            }
            filter.dataTypes = new DataTypes();
            foreach (DataType type in this.dataTypes)
            {
                filter.dataTypes.Add(new DataType(type));
            }
            return filter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsMatch(Action action)
        {
            // A null module or null data type list leaves that criterion open; a non-null but
            // empty list matches no action.
            bool flag = true;
            if ((this.module != null) && (this.module.ModuleId != action.ModuleId))
            {
                return false;
            }
            if (this.dataTypes != null)
            {
                flag = false;
                // Example: entries (Code 5, Format 2) and (Code 5, AnyFormat) both pass an action
                // with Code 5 and Format 2; only the second passes Format 3.
                foreach (DataType type in this.dataTypes)
                {
                    if (action.DataType.Code != type.Code)
                    {
                        continue;
                    }
                    if (type.Format == AnyFormat)
                    {
                        flag = true;
                        break;
                    }
                    flag = action.DataType.Format == type.Format;
                    if (flag)
                    {
                        break;
                    }
                }
            }
            return flag;
        }

        internal Sessions Sessions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.sessions;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.sessions = value;
            }
        }

        public DataTypes DataTypes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.dataTypes;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Only assignment reapplies the filter; adding to the returned collection does not
                // call ApplyFilter.
                this.dataTypes = value;
                if (this.Sessions != null)
                {
                    this.Sessions.ApplyFilter(this);
                }
            }
        }

        public Module Module
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.module;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.module = value;
                if (this.Sessions != null)
                {
                    this.Sessions.ApplyFilter(this);
                }
            }
        }
    }
}
