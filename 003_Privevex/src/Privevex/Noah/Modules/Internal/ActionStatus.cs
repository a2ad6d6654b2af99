namespace Privevex.Noah.Modules.Internal
{
    /// <summary>
    /// The module's action status object, created once by ModuleAPI; the code reads nothing from it.
    /// </summary>
    internal sealed class ActionStatus
    {
    }
}
