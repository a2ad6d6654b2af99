namespace Privevex.Noah.Modules.Internal
{
    /// <summary>
    /// Runs one action callback at a time for the module.
    /// </summary>
    internal sealed class ActionDispatcher
    {
        internal delegate void ActionCallback(int action, ICallbackHandler caller);

        /// <summary>
        /// There is one dispatcher per AppDomain, so all callers share its lock and run their
        /// callbacks one after another.
        /// </summary>
        static readonly ActionDispatcher current = new ActionDispatcher();

        readonly object sync = new object();

        internal static ActionDispatcher Current
        {
            get { return current; }
        }

        /// <summary>True while a callback runs.</summary>
        internal bool IsDispatching { get; private set; }

        /// <summary>
        /// The callback runs on the calling thread while the lock is held. The finally clears
        /// IsDispatching even when the callback throws, and the exception still propagates.
        /// </summary>
        internal void Dispatch(ActionCallback callback, int action, ICallbackHandler caller)
        {
            lock (sync)
            {
                IsDispatching = true;
                try
                {
                    callback(action, caller);
                }
                finally
                {
                    IsDispatching = false;
                }
            }
        }
    }
}
