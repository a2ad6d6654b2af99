namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Implemented by the module program and handed to ModuleAPI.Connect: the local object the
    /// server's requests to the module reach. The client connection keeps it (wrapped as the
    /// server's callback object) for as long as the module is connected. The code passes it
    /// through only, so it declares no member.
    /// </summary>
    public interface ICallbackHandler
    {
    }
}
