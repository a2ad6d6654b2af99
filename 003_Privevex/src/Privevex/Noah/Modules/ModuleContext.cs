namespace Privevex.Noah.Modules
{
	/// <summary>
	/// The module's name for its one client session. All of the session's work is in
	/// FENRATEC.NoahClientSession; the process-wide instance is Singleton&lt;ModuleContext&gt;.Instance,
	/// which every context accessor (ModuleContextProvider, ClientContext, ClientConnection,
	/// CoreClientContext, Core, Internals.ContextProvider) returns.
	/// </summary>
	internal sealed class ModuleContext : FENRATEC.NoahClientSession
	{
		internal sealed class SessionManager
		{
			static readonly SessionManager instance = new SessionManager();

			internal static SessionManager GetInstance()
			{
				return instance;
			}

			/// <summary>
			/// The client session while a module is connected on it, else null: a refused
			/// ConnectModule clears the session's callbacks.
			/// </summary>
			internal ModuleContext GetCurrentSession()
			{
				ModuleContext context = ModuleContextProvider.GetCurrent();
				return context.GetIsOpen() && context.eventCallback != null ? context : null;
			}
		}
	}
}
