namespace FENRATEC
{
	/// <summary>
	/// The names under which the rest of the module reaches this session, each a one-line alias of
	/// the member that does the work.
	/// </summary>
	internal partial class NoahClientSession
	{
		internal partial class EventLogger
		{
			/// <summary>Stands for the base constructor call, which the compiler already makes; does nothing.</summary>
			static void BaseConstructor(object self)
			{
			}
		}

		/// <summary>Stands for the base constructor call, which the compiler already makes; does nothing.</summary>
		static void BaseConstructor(object self)
		{
		}

		internal Privevex.Noah.ClientIF.INoahClient GetClient() { return GetNoahClient(); }

		internal Privevex.Noah.ClientIF.INoahClient GetClientCore() { return GetNoahClient(); }

		internal Privevex.Noah.ClientIF.INoahClient ClientCore { get { return GetNoahClient(); } }

		/// <summary>Null while the session is not connected.</summary>
		internal Privevex.Noah.ClientIF.INoahClient GetConnection() { return GetNoahClient(); }

		internal bool IsInitialized() { return GetNoahClient() != null; }

		internal Privevex.Noah.Modules.NoahProperties GetProperties() { return GetNoahProperties(); }

		internal object SyncRoot { get { return GetSyncRoot(); } }

		/// <summary>The client instance id the server gave at connect.</summary>
		internal int SessionId { get { return InstanceId; } }

		/// <summary>The module that opened the session.</summary>
		internal int SessionOwner { get { return ModuleId; } }

		/// <summary>The modules registered on the server for this connection.</summary>
		internal Privevex.Noah.Modules.Modules GetModules() { return Privevex.Noah.Modules.ModuleRegistration.Current.Modules; }

		/// <summary>The session itself: it holds the client core and the instance id.</summary>
		internal NoahClientSession GetRegistration() { return this; }

		/// <summary>
		/// Replaces the event handler and the module's callback handler; (null, null) clears them.
		/// The connection that is already open keeps the callback wrapper it was given at connect.
		/// </summary>
		internal void SetCallbackHandler(NCEventHandler callback, Privevex.Noah.Modules.ICallbackHandler cbh)
		{
			eventCallback = callback;
			msCallBack = cbh == null ? null : new MSCallBack(cbh);
		}
	}
}
