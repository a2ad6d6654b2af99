/*
 * Holds chain handlers and an owner of type P, and offers a request to the handlers one at a time
 * until one of them handles it. Parent is set by the protected constructor or by internal code.
 */
using System.Reflection;

using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    public abstract class NoahObjectCollectionWithChain<T, P> : NoahObjectCollection<T>
        where T : NoahObjectBase, IChain
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private P parent;

        protected internal P Parent
        {
            get { return this.parent; }
            internal set { this.parent = value; }
        }

        internal NoahObjectCollectionWithChain()
        {
        }

        protected NoahObjectCollectionWithChain(P parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Returns true when there are no handlers. Otherwise it returns the last handler's answer,
        /// which is true as soon as one handler handles the request and false if none does.
        /// </summary>
        internal bool HandleRequest(INCEventArgs a)
        {
            bool handled = false;
            int count = this.items.Count;
            if (count == 0)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("No handlers in chain");
                }
                return true;
            }
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Asking: {0}", this.items[count - 1].GetType());
            }
            // Walks from the end of the list. With three items, index 2 is asked first, and index
            // 0 is asked only if both 2 and 1 decline.
            for (int i = count - 1; i >= 0; i--)
            {
                handled = this.items[i].HandleRequest(a);
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Handle: {0}", handled);
                }
                if (handled)
                {
                    break;
                }
            }
            return handled;
        }
    }
}
