/*
 * Gives module code shared access to one context object and to a constant-data object that is
 * built lazily, and only once a connection exists.
 */
using System.Runtime.CompilerServices;

namespace Privevex.Noah.Modules
{
    internal static class NoahConstDef
    {
        private static readonly ModuleContext _context = Singleton<ModuleContext>.GetInstance();
        private static NoahConstData _constDef = null;

        internal static ModuleContext Context
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _context; }
        }

        internal static NoahConstData ConstData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_context.GetConnection() == null)
                {
                    // Without a connection nothing is created, so this returns whatever was stored
                    // before, which stays null until the setter or a read made with a connection
                    // fills it.
                    return _constDef;
                }
                if (_constDef == null)
                {
                    _constDef = new NoahConstData();
                }
                return _constDef;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _constDef = value; }
        }
    }
}
