using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The module's chain of units of work (ModuleAPI.Chain). ModuleAPI hands it only the
    /// ACTION_CHANGED events of its own module, and it accepts exactly those.
    /// </summary>
    public class ModuleWorkChain : UnitOfWorkChain
    {
        protected override bool CanHandleRequest(INCEventArgs request)
        {
            return request.EventType == NCEventType.ACTION_CHANGED;
        }
    }
}
