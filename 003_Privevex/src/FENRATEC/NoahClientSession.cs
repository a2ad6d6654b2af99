/*
 * Manages one session with the Noah client interface. Open records the module id, builds a fresh
 * EventLogger and MSCallBack, and, only when not yet connected, stores the caller's event handler
 * and calls Connect, which obtains the INoahClient and instance id. Client events reach
 * EventLogger.OnNoahEvent, which drops timeouts and forwards the rest, under the current module
 * context's sync root, to that context's stored handler. EditOldActions and the Noah properties
 * are cached lazily, and the property cache is reset on connect and teardown. Dispose calls Close,
 * which drops the client and disconnects, clearing the connected and open flags.
 */
using System;
using CommonUtil;

namespace FENRATEC
{
	internal partial class NoahClientSession : IDisposable
	{
		/// <summary>
		/// Assigned once in the constructor and prepended to the debug messages written on entry to
		/// and exit from each member.
		/// </summary>
		readonly object enterPrefix;
		readonly object leavePrefix;
		/// <summary>
		/// Holds the MSCallBack built in Open; Connect casts it to IMSCallBack.
		/// </summary>
		object msCallBack;
		/// <summary>
		/// Filled through the out parameter of NoahClientConnect.Connect.
		/// </summary>
		int instanceId;
		/// <summary>
		/// Null means not yet resolved; the EditOldActions getter fills it from the global client
		/// settings.
		/// </summary>
		bool? editOldActions;

		/// <summary>
		/// Lazy cache for GetNoahProperties; Connect, Close and Dispose set it to null so the next
		/// read rebuilds it.
		/// </summary>
		object noahProperties;
		/// <summary>
		/// Set in Open only on first connection; OnNoahEvent reads it from the current module
		/// context and casts it to NCEventHandler.
		/// </summary>
		internal object eventCallback;

		/// <summary>
		/// Static, so every session shares the same two lock objects, created in the static
		/// constructor.
		/// </summary>
		static readonly object syncRoot;
		static readonly object secondaryLock;

		static readonly log4net.ILog log;

		internal delegate bool NCEventHandler(Privevex.Noah.ClientIF.INCEventArgs args);
		/// <summary>
		/// Becomes true only after Connect succeeds and false in Disconnect; Open connects only
		/// while it is false.
		/// </summary>
		bool connected;
		object noahConnect;

		/// <summary>
		/// Its OnNoahEvent is the delegate handed to Connect, so this object receives client
		/// events.
		/// </summary>
		EventLogger logCallback;

		internal partial class EventLogger : MarshalByRefObject
		{
			readonly object enterPrefix;
			readonly object leavePrefix;

			public EventLogger()
			{
				ProtectionRuntime.StartHook.Run();
				enterPrefix = Translation.MapString(36346);
				leavePrefix = Translation.MapString(36414);
				BaseConstructor(this);

				try
				{
					if (log.IsDebugEnabled)
						log.Debug(enterPrefix + Translation.MapString(36482));
				}
				catch (Exception ex)
				{
					log.Error(ex);
					throw;
				}
				finally
				{
					if (log.IsDebugEnabled)
						log.Debug(leavePrefix + Translation.MapString(36526));
				}
			}

			/// <summary>
			/// Under .NET Remoting a null lease means the object never expires, so the client can
			/// keep calling the event delegate however long the session lasts.
			/// </summary>
			public override object InitializeLifetimeService()
			{
				try
				{
					if (log.IsDebugEnabled)
						log.Debug(enterPrefix + Translation.MapString(36570));

					return null;
				}
				finally
				{
					if (log.IsDebugEnabled)
						log.Debug(leavePrefix + Translation.MapString(36628));
				}
			}

			public void OnNoahEvent(Privevex.Noah.ClientIF.INCEventArgs args)
			{
				// Timeout events return at once, with no logging, locking or handler call.
				if (args.EventType == Privevex.Noah.ClientIF.NCEventType.NCET_Timeout)
					return;

				try
				{
					if (log.IsDebugEnabled)
						log.Debug(Translation.MapString(36686));

					// Serializes event handling with any other code that locks the shared sync
					// root.
					lock (Privevex.Noah.Modules.ModuleContextProvider.GetCurrent().GetSyncRoot())
					{
						// The using block pops the pushed log4net context entry once the handler
						// finishes, even if it throws.
						using (log4net.ThreadContext.Stacks[Translation.MapString(36716)].Push(Translation.MapString(36726)))
						{
							if (log.IsInfoEnabled)
								log.InfoFormat(Translation.MapString(36752), args.EventType);

							// A false result from the handler is only logged as a warning; nothing
							// is thrown.
							if (!((NCEventHandler)Privevex.Noah.Modules.ModuleContextProvider.GetCurrent().eventCallback)(args))
							{
								string message = string.Format(Translation.MapString(36798), args.EventType);
								if (log.IsWarnEnabled)
									log.Warn(message);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Logged and rethrown, so the exception propagates to the code that raised the
					// event.
					log.Fatal(ex);

					throw;
				}
				finally
				{
					if (log.IsInfoEnabled)
						log.InfoFormat(Translation.MapString(36860), args.EventType);
				}
			}
		}

		Privevex.Noah.ClientIF.INoahClient noahClient;

		int moduleId;
		internal int ModuleId { get { return moduleId; } set { moduleId = value; } }
		bool isOpen;

		internal bool EditOldActions
		{
			get
			{
				try
				{
					if (log.IsDebugEnabled)
						log.Debug(enterPrefix + Translation.MapString(35364));

					// Once set, by the setter or an earlier read, the cached value is returned
					// without querying the client.
					if (editOldActions.HasValue)
						return editOldActions.Value;

					if (GetNoahClient() == null)
						throw new InvalidOperationException(Translation.MapString(35436));

					object setting = GetNoahClient().GetGlobalClientSettings(
						Privevex.Noah.Modules.ModuleContextProvider.GetCurrent().InstanceId,
						Translation.MapString(35404));
					// A null setting is not cached, so each later read queries again and returns
					// the default true; a non-bool setting makes the cast throw.
					if (setting != null)
						editOldActions = (bool)setting;

					return editOldActions ?? true;
				}
				finally
				{
					if (log.IsDebugEnabled)
						log.Debug(leavePrefix + Translation.MapString(35516));
				}
			}

			set
			{
				try
				{
					if (log.IsDebugEnabled)
						log.Debug(enterPrefix + Translation.MapString(35556));

					editOldActions = value;
				}
				finally
				{
					if (log.IsDebugEnabled)
						log.Debug(leavePrefix + Translation.MapString(35596));
				}
			}
		}

		internal Privevex.Noah.Modules.NoahProperties GetNoahProperties()
		{
			try
			{
				if (log.IsDebugEnabled)
					log.Debug(enterPrefix + Translation.MapString(35636));

				// The first call wraps the ClientIF properties in a Modules.NoahProperties; later
				// calls return that instance until the cache is cleared.
				if (noahProperties == null)
					noahProperties = 
							new Privevex.Noah.Modules.NoahProperties
									((Privevex.Noah.ClientIF.NoahProperties)Privevex.Noah.ClientIF.Common.GetNoahProperties());

				return (Privevex.Noah.Modules.NoahProperties)noahProperties;
			}
			finally
			{
				if (log.IsDebugEnabled)
					log.Debug(leavePrefix + Translation.MapString(35676));
			}
		}

		internal void SetNoahProperties(Privevex.Noah.Modules.NoahProperties np)
		{
			try
			{
				if (log.IsDebugEnabled)
					log.Debug(enterPrefix + Translation.MapString(35716));
				// Replaces the cache; passing null makes the next GetNoahProperties rebuild it.
				noahProperties = np;
			}
			finally
			{
				if (log.IsDebugEnabled)
					log.Debug(leavePrefix + Translation.MapString(35756));
			}
		}

		internal int InstanceId { get { return instanceId; } }

		internal Privevex.Noah.ClientIF.INoahClient GetNoahClient() { return noahClient; }
		void SetNoahClient(Privevex.Noah.ClientIF.INoahClient a) { noahClient = a; }

		internal object GetSecondaryLock() { return secondaryLock; }
		internal object GetSyncRoot() { return syncRoot; }

		internal bool GetIsOpen() { return isOpen; }
		void SetIsOpen(bool a) { isOpen = a; }

		public NoahClientSession()
		{
			ProtectionRuntime.StartHook.Run();
			enterPrefix = Translation.MapString(36250);
			leavePrefix = Translation.MapString(36298);
			BaseConstructor(this);
		}

		static NoahClientSession()
		{
			ProtectionRuntime.StartHook.Run();
			syncRoot = new object();
			secondaryLock = new object();
			log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		}

		void Close()
		{
			try
			{
				if (log.IsDebugEnabled)
					log.Debug(enterPrefix + Translation.MapString(35796));

				// The client and properties are cleared only when a client exists, but Disconnect
				// runs either way.
				if (GetNoahClient() != null)
				{
					noahProperties = null;

					SetNoahClient(null);
				}

				Disconnect(null, null);
			}
			catch (Exception ex)
			{
				// Any exception, including one from Disconnect, is logged and swallowed, so
				// Dispose does not throw from Close.
				log.Fatal(ex);
			}
			finally
			{
				if (log.IsDebugEnabled)
					log.Debug(leavePrefix + Translation.MapString(35830));
			}
		}

		/// <summary>
		/// The signature matches a System.Timers.Timer Elapsed handler; Close passes nulls.
		/// </summary>
		internal void Disconnect(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				if (log.IsDebugEnabled)
					log.Debug(enterPrefix + Translation.MapString(35864));

				((Privevex.Noah.ClientIF.NoahClientConnect)noahConnect).Disconnect(Privevex.Noah.Modules.ModuleContextProvider.GetCurrent().InstanceId);
				// The flags are cleared only if the disconnect call returned without throwing.
				connected = false;
				SetIsOpen(false);
			}
			finally
			{
				if (log.IsDebugEnabled)
					log.Debug(leavePrefix + Translation.MapString(35916));
			}
		}

		void Connect()
		{
			try
			{
				if (log.IsDebugEnabled)
					log.Debug(enterPrefix + Translation.MapString(35968));

				// A new connect object is created on each call, and Disconnect uses the most
				// recent one.
				noahConnect = new Privevex.Noah.ClientIF.NoahClientConnect();

				SetNoahClient(
					((Privevex.Noah.ClientIF.NoahClientConnect)noahConnect)
					.Connect(
							new Privevex.Noah.ClientIF.NCEventDelegate(logCallback.OnNoahEvent),
							Privevex.Noah.ClientIF.NoahAppType.APPLICATION_CLIENT_REMOTE,
							(Privevex.Noah.ClientIF.IMSCallBack)msCallBack,
							out instanceId));

				// A null client counts as failure: the exception leaves connected false.
				if (GetNoahClient() == null)
					throw new InvalidOperationException(Translation.MapString(36002));

				// Drops any properties cached from an earlier connection.
				noahProperties = null;

				connected = true;
			}
			catch (Exception ex)
			{
				log.Fatal(ex);

				throw;
			}
			finally
			{
				if (log.IsDebugEnabled)
					log.Debug(leavePrefix + Translation.MapString(36064));
			}
		}

		internal void Open(NCEventHandler callback, int modId, Privevex.Noah.Modules.ICallbackHandler cbh)
		{
			try
			{
				if (log.IsDebugEnabled)
					log.Debug(enterPrefix + Translation.MapString(36098));

				if (log.IsInfoEnabled)
					log.InfoFormat(Translation.MapString(36126), modId);

				ModuleId = modId;

				// A new logger and callback are built on every Open, but when already connected
				// the client keeps the delegate bound at the first Connect.
				logCallback = new EventLogger();

				msCallBack = new MSCallBack(cbh);

				if (!connected)
				{
					eventCallback = callback;
					Connect();
				}

				// Marked open even when an existing connection is reused.
				SetIsOpen(true);
			}
			finally
			{
				if (log.IsDebugEnabled)
					log.Debug(leavePrefix + Translation.MapString(36178));
			}
		}

		public void Dispose()
		{
			try
			{
				if (log.IsDebugEnabled)
					log.Debug(enterPrefix + Translation.MapString(36206));

				Close();

				// Clears the cache even when Close skipped it because no client was set.
				noahProperties = null;
			}
			finally
			{
				if (log.IsDebugEnabled)
					log.Debug(leavePrefix + Translation.MapString(36228));
			}
		}
	}
}
