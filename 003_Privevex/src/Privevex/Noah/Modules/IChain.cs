using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// A handler of server events; Action, Session, Patient and the module's own handlers each
    /// answer whether they handled the event.
    /// </summary>
    public interface IChain
    {
        bool HandleRequest(INCEventArgs request);
    }

    /// <summary>
    /// One link of a chain of units of work: the first link that accepts a request and has a unit
    /// of work handles it, else the request goes down the chain.
    /// </summary>
    public abstract class UnitOfWorkChain : IChain
    {
        private IUnitOfWork unitOfWork;
        private IChain nextChain;

        /// <summary>
        /// Returns this link, not the next one, so a.SetNextChain(b).SetNextChain(c) replaces b
        /// with c.
        /// </summary>
        public IChain SetNextChain(IChain next) { nextChain = next; return this; }

        protected abstract bool CanHandleRequest(INCEventArgs request);

        #region IChain Members
        /// <summary>
        /// The first link that accepts the request and has a unit of work handles it; false if no
        /// link does.
        /// </summary>
        public bool HandleRequest(INCEventArgs request)
        {
            if (CanHandleRequest(request) && unitOfWork != null)
            {
                return unitOfWork.HandleRequest(request);
            }
            else if (nextChain != null)
            {
                return nextChain.HandleRequest(request);
            }

            return false;
        }

        #endregion
    }
}
