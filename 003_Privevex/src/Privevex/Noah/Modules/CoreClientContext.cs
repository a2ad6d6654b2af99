namespace Privevex.Noah.Modules
{
	internal static class CoreClientContext
	{
		/// <summary>
		/// This is one more accessor for the provider's current context, and it is fetched on every
		/// read.
		/// </summary>
		internal static ModuleContext Instance { get { return ModuleContextProvider.GetCurrent(); } }
	}
}
