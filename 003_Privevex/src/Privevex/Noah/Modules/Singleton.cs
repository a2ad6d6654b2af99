/*
 * Provides one shared T per type argument, created by T's parameterless constructor in the nested
 * class's static initializer, which runs once.
 */
using CommonUtil;
using log4net;

namespace Privevex.Noah.Modules
{
    // Template Class
    internal static class Singleton<T> where T : new()
    {
        private class Nested
        {
            internal static readonly T Value = new T();               
        }

        internal static T Instance { get { return Nested.Value; } }

        internal static T GetInstance() { return Instance; }
    }
}
