namespace Privevex.Noah.Modules
{
	internal static class ClientContext
	{
		/// <summary>
		/// This returns whatever ModuleContextProvider.GetCurrent gives, the same as
		/// ClientConnection.Instance does.
		/// </summary>
		internal static ModuleContext GetCurrent()
		{
			return ModuleContextProvider.GetCurrent();
		}
	}
}
