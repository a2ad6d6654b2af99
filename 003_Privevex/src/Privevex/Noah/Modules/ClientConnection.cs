namespace Privevex.Noah.Modules
{
	internal static class ClientConnection
	{
		/// <summary>
		/// The provider is asked again on every read, so the context is never cached here.
		/// </summary>
		internal static ModuleContext Instance { get { return ModuleContextProvider.GetCurrent(); } }
	}
}
