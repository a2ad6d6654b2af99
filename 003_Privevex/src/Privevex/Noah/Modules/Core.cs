namespace Privevex.Noah.Modules
{
	internal static class Core
	{
		internal static ModuleContext Instance { get { return ModuleContextProvider.GetCurrent(); } }

		/// <summary>The session that lists the modules (GetModules), or null while it is not connected.</summary>
		internal static ModuleContext ModuleManager { get { return Internals.ContextProvider.GetEnvironment(); } }
	}
}
