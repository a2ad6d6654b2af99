namespace Privevex.Noah.Modules
{
	internal static class ModuleContextProvider
	{
		/// <summary>The process-wide client session.</summary>
		internal static ModuleContext GetCurrent()
		{
			return Singleton<ModuleContext>.Instance;
		}

		/// <summary>
		/// Another name for GetCurrent; both return the same singleton session.
		/// </summary>
		internal static ModuleContext GetContext()
		{
			return GetCurrent();
		}
	}
}
