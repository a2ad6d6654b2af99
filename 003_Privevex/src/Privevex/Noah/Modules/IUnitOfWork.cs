using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The work that a UnitOfWorkChain link does for a request it accepts.
    /// </summary>
    public interface IUnitOfWork
    {
        bool HandleRequest(INCEventArgs request);
    }
}
