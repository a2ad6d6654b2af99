namespace Privevex.Noah.Modules.Internals
{
	internal static class ContextProvider
	{
		internal static ModuleContext GetContext()
		{
			return ModuleContextProvider.GetCurrent();
		}

		/// <summary>The session that lists the modules (GetModules), or null while it is not connected.</summary>
		internal static ModuleContext GetEnvironment()
		{
			ModuleContext context = ModuleContextProvider.GetCurrent();
			return context.IsInitialized() ? context : null;
		}
	}
}
