using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    public abstract class IChain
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
