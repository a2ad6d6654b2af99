// Stand-in for the external Noah server: an in-process, in-memory server behind
// Privevex.Noah.ClientIF. Not the real server. Start(path) reads its starting data from an XML
// data file (see SampleData.xml); NoahClientConnect and Common reach the started server. Every
// change raises its event to the clients' callbacks (all but the client whose call made it) and
// on NCEvent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Privevex.Noah.ClientIF
{
	public sealed class NoahServerStandIn : INoah, INoahClient
	{
		/// <summary>Guards all server state. Events are raised outside it.</summary>
		internal static readonly object Sync = new object();
		static NoahServerStandIn current;

		readonly ServerData data;
		readonly Dictionary<int, Client> clients = new Dictionary<int, Client>();
		int lastInstanceId, lastUserKey, lastActionId, lastSessionId;

		sealed class Client
		{
			internal NCEventDelegate Callback;
			internal IMSCallBack MsCallBack;
			/// <summary>Connected modules by the user key ConnectModule gave out.</summary>
			internal readonly Dictionary<int, int> Modules = new Dictionary<int, int>();
		}

		sealed class EventArgs : INCEventArgs
		{
			public NCEventType EventType { get; set; }
			public int ActionId { get; set; }
			public int[] ActionIds { get; set; }
			public int SessionId { get; set; }
			public int ModuleId { get; set; }
			public int ManufacturerID { get; set; }
		}

		/// <summary>The running stand-in, or null.</summary>
		public static NoahServerStandIn Current { get { return current; } }

		/// <summary>Starts a server from the data file at path; it replaces any running one.</summary>
		public static NoahServerStandIn Start(string path)
		{
			ServerData data;
			using (FileStream stream = File.OpenRead(path))
				data = (ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(stream);
			NoahServerStandIn server = new NoahServerStandIn(data);
			lock (Sync)
				current = server;
			return server;
		}

		/// <summary>Stops the running server; its clients are dropped.</summary>
		public static void Stop()
		{
			lock (Sync)
				current = null;
		}

		NoahServerStandIn(ServerData data)
		{
			this.data = data;
			foreach (ActionRecord action in data.UnboundActions)
				Adopt(action, 0);
			foreach (SessionRecord session in data.Patients.SelectMany(p => p.Sessions))
			{
				lastSessionId = Math.Max(lastSessionId, session.Id);
				foreach (ActionRecord action in session.Actions)
					Adopt(action, session.Id);
			}
		}

		void Adopt(ActionRecord action, int sessionId)
		{
			action.Server = this;
			action.SessionId = sessionId;
			action.Unbound = sessionId == 0;
			lastActionId = Math.Max(lastActionId, action.Id);
		}

		internal NoahProperties Properties { get { return data.Properties; } }

		internal DateTime Now { get { return DateTime.Now; } }

		/// <summary>True once a module asked for the Noah user interface.</summary>
		public bool GuiStarted { get; private set; }

		#region Connections

		internal INoahClient ConnectClient(NCEventDelegate callback, IMSCallBack msCallBack, out int instanceId)
		{
			lock (Sync)
			{
				instanceId = ++lastInstanceId;
				clients[instanceId] = new Client { Callback = callback, MsCallBack = msCallBack };
			}
			return this;
		}

		/// <summary>Drops the client and so releases its modules.</summary>
		internal void DisconnectClient(int instanceId)
		{
			lock (Sync)
				clients.Remove(instanceId);
		}

		internal void CheckClient(int instanceId)
		{
			GetClient(instanceId);
		}

		Client GetClient(int instanceId)
		{
			Client client;
			lock (Sync)
				if (current != this || !clients.TryGetValue(instanceId, out client))
					throw new InvalidOperationException("Client " + instanceId + " is not connected to the Noah server.");
			return client;
		}

		/// <summary>The instance id of the client running the module, or 0.</summary>
		int ClientOfModule(int moduleId)
		{
			lock (Sync)
				return clients.Where(c => c.Value.Modules.ContainsValue(moduleId)).Select(c => c.Key).FirstOrDefault();
		}

		public NCRCode ConnectModule(int instanceId, int moduleId, bool connectAsPrintHandler, bool switchPatientWithoutDisconnect, out object launchData, out int userKey)
		{
			launchData = null;
			userKey = 0;
			lock (Sync)
			{
				Client client = GetClient(instanceId);
				ModuleRecord module = data.Modules.Find(m => m.Id == moduleId);
				if (module == null)
					return NCRCode.NCR_ModuleNotRegistered;
				CategoryRecord category = data.Categories.Find(c => c.Number == module.Category);
				if (category == null)
					return NCRCode.NCR_ModuleCategoryDoNotExist;
				List<int> running = clients.Values.SelectMany(c => c.Modules.Values).ToList();
				if (running.Contains(moduleId))
					return NCRCode.NCR_ModuleAlreadyRunning;
				if (category.MaxRunning > 0 && running.Count(id => data.Modules.Exists(m => m.Id == id && m.Category == category.Number)) >= category.MaxRunning)
					return NCRCode.NCR_NoActionAvailable;
				userKey = ++lastUserKey;
				client.Modules[userKey] = moduleId;
				return NCRCode.NCR_OK;
			}
		}

		public void RemoveUser(int instanceId, int userKey)
		{
			lock (Sync)
				GetClient(instanceId).Modules.Remove(userKey);
		}

		public bool IsAlive(int instanceId)
		{
			lock (Sync)
				return current == this && clients.ContainsKey(instanceId);
		}

		public event NCEventHandler NCEvent;

		public bool IsNoahAlive(int processId)
		{
			return current == this;
		}

		public void DisconnectModule(int processId, int moduleId)
		{
			lock (Sync)
				foreach (Client client in clients.Values)
					foreach (int key in client.Modules.Where(m => m.Value == moduleId).Select(m => m.Key).ToList())
						client.Modules.Remove(key);
		}

		/// <summary>Sends one event to every client but the source (0 = the host itself) and on NCEvent.</summary>
		void Raise(int sourceInstanceId, NCEventType type, int actionId, int sessionId, int moduleId, int manufacturerId, int[] actionIds = null)
		{
			EventArgs args = new EventArgs { EventType = type, ActionId = actionId, ActionIds = actionIds ?? new[] { actionId }, SessionId = sessionId, ModuleId = moduleId, ManufacturerID = manufacturerId };
			List<NCEventDelegate> targets;
			lock (Sync)
				targets = clients.Where(c => c.Key != sourceInstanceId && c.Value.Callback != null).Select(c => c.Value.Callback).ToList();
			foreach (NCEventDelegate target in targets)
			{
				try { target(args); }
				catch (Exception ex) { Trace.TraceError("Noah server stand-in: a client failed on {0}: {1}", type, ex); }
			}
			NCEventHandler handler = NCEvent;
			if (handler != null)
				handler(this, args);
		}

		internal void Raise(int sourceInstanceId, NCEventType type, ActionRecord action)
		{
			Raise(sourceInstanceId, type, action.Id, action.SessionId, action.ModuleId, action.ModuleId >> 16);
		}

		#endregion

		#region Host (the Noah user interface and other clients, as seen by the modules)

		/// <summary>Makes the patient current (0 closes it) and tells every client.</summary>
		public void SelectPatient(int patientId)
		{
			lock (Sync)
			{
				if (patientId != 0 && !data.Patients.Exists(p => p.Id == patientId))
					throw new ArgumentException("Unknown patient " + patientId, "patientId");
				data.CurrentPatientId = patientId;
			}
			Raise(0, NCEventType.PATIENTCHANGED, 0, 0, 0, 0);
		}

		/// <summary>Logs the user on (0 logs off) and tells every client.</summary>
		public void LogOn(int userId)
		{
			lock (Sync)
			{
				if (userId != 0 && !data.Users.Exists(u => u.Id == userId))
					throw new ArgumentException("Unknown user " + userId, "userId");
				data.CurrentUserId = userId;
			}
			Raise(0, NCEventType.USERCHANGED, 0, 0, 0, 0);
		}

		/// <summary>Tells every client that Noah shuts down.</summary>
		public void ShutDown()
		{
			Raise(0, NCEventType.MUSTDISCONNECT, 0, 0, 0, 0);
		}

		/// <summary>Brings a removed unbound action back and tells every client it was created.</summary>
		public void RestoreUnboundAction(int actionId)
		{
			ActionRecord action;
			lock (Sync)
			{
				action = FindAction(actionId, true);
				action.Removed = false;
			}
			Raise(0, NCEventType.UnboundActionCreateRequest, action);
		}

		/// <summary>Tells every client that the unbound action was activated or deactivated.</summary>
		public void ActivateUnboundAction(int actionId, bool active)
		{
			ActionRecord action;
			lock (Sync)
				action = FindAction(actionId, true);
			Raise(0, active ? NCEventType.UnboundActionActivateRequest : NCEventType.UnboundActionDeactivateRequest, action);
		}

		#endregion

		#region Context and settings

		public object CurrentPatient(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.Patients.Find(p => p.Id == data.CurrentPatientId);
			}
		}

		public object CurrentUser(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.Users.Find(u => u.Id == data.CurrentUserId);
			}
		}

		public int LanguageId(int instanceId)
		{
			CheckClient(instanceId);
			return data.LanguageId;
		}

		public int RegionId(int instanceId)
		{
			CheckClient(instanceId);
			return data.RegionId;
		}

		public DateTime NoahServerTime(int instanceId)
		{
			CheckClient(instanceId);
			return Now;
		}

		/// <summary>The setting as a bool or int when its text reads as one, else the text; null when not set.</summary>
		public object GetGlobalClientSettings(int instanceId, string key)
		{
			SettingRecord setting;
			lock (Sync)
			{
				CheckClient(instanceId);
				setting = data.Settings.Find(s => s.Key == key);
			}
			bool flag;
			int number;
			if (setting == null)
				return null;
			if (bool.TryParse(setting.Value, out flag))
				return flag;
			if (int.TryParse(setting.Value, out number))
				return number;
			return setting.Value;
		}

		public List<IDataType> GetDataTypes(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.DataTypes.ConvertAll<IDataType>(t => t);
			}
		}

		public List<IManufacturer> GetManufacturers(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.Manufacturers.ConvertAll<IManufacturer>(m => m);
			}
		}

		public List<IModuleCategory> GetModuleCategories(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.Categories.ConvertAll<IModuleCategory>(c => c);
			}
		}

		public List<IModule> GetModules(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.Modules.ConvertAll<IModule>(m => m);
			}
		}

		public List<IActionConverter> GetActionConverters(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.ActionConverters.ConvertAll<IActionConverter>(c => c);
			}
		}

		public List<IModuleAlias> GetModuleAliases(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.Aliases.ConvertAll<IModuleAlias>(a => a);
			}
		}

		public bool StartNoahGUI(int moduleId)
		{
			lock (Sync)
				GuiStarted = current == this;
			return GuiStarted;
		}

		#endregion

		#region Actions

		PatientRecord RequirePatientAndUser(int instanceId, out UserRecord user)
		{
			CheckClient(instanceId);
			user = data.Users.Find(u => u.Id == data.CurrentUserId);
			if (user == null)
				throw new InvalidOperationException("No user is logged on.");
			PatientRecord patient = data.Patients.Find(p => p.Id == data.CurrentPatientId);
			if (patient == null)
				throw new InvalidOperationException("No patient is selected.");
			return patient;
		}

		ActionRecord NewAction(UserRecord user, int sessionId, string description, short deviceType, short dataFmtStd, short dataFmtExt, int moduleId,
			short dataTypeCode, byte[] publicData, byte[] privateData, int[] referencedActionIds, bool hidden, DateTime actionGroup)
		{
			DateTime now = Now;
			ActionRecord action = new ActionRecord
			{
				Id = ++lastActionId, Created = now, Modified = now, Group = actionGroup, ModuleId = moduleId, UserId = user.Id,
				Initials = user.Initials, Text = description, Device = deviceType, Code = dataTypeCode, Format = dataFmtStd,
				FormatExt = dataFmtExt, IsHidden = hidden, PublicBytes = publicData, PrivateBytes = privateData, References = referencedActionIds
			};
			Adopt(action, sessionId);
			return action;
		}

		/// <summary>The patient's latest session of today, or a new one (created = true).</summary>
		SessionRecord TodaysSession(PatientRecord patient, out bool created)
		{
			DateTime now = Now;
			SessionRecord session = patient.Sessions.LastOrDefault(s => s.Created.Date == now.Date);
			created = session == null;
			if (created)
			{
				session = new SessionRecord { Id = ++lastSessionId, Created = now };
				patient.Sessions.Add(session);
			}
			return session;
		}

		public bool AddAction(int instanceId, string description, short deviceType, short dataFmtStd, short dataFmtExt, int moduleId, short dataTypeCode,
			byte[] publicData, byte[] privateData, int[] referencedActionIds, bool hidden, DateTime actionGroup, out int actionId, out int sessionId)
		{
			bool created;
			ActionRecord action;
			lock (Sync)
			{
				UserRecord user;
				SessionRecord session = TodaysSession(RequirePatientAndUser(instanceId, out user), out created);
				action = NewAction(user, session.Id, description, deviceType, dataFmtStd, dataFmtExt, moduleId, dataTypeCode, publicData, privateData, referencedActionIds, hidden, actionGroup);
				session.Actions.Add(action);
			}
			actionId = action.Id;
			sessionId = action.SessionId;
			if (created)
				Raise(instanceId, NCEventType.SESSIONADDED, 0, sessionId, moduleId, 0);
			Raise(instanceId, NCEventType.ACTIONADDED, action);
			return created;
		}

		/// <summary>Adds all actions to one session (today's, or a new one: returns true); the given session id is not used.</summary>
		public bool AddActions(int instanceId, string[] descriptions, short[] deviceTypes, short[] dataFmtStds, short[] dataFmtExts, int[] moduleIds, short[] dataTypeCodes,
			byte[][] publicDatas, byte[][] privateDatas, int[][] referencedActionIds, bool[] hidden, DateTime[] actionGroups, ref int[] actionIds, ref int sessionId)
		{
			bool created;
			List<ActionRecord> added = new List<ActionRecord>();
			lock (Sync)
			{
				UserRecord user;
				SessionRecord session = TodaysSession(RequirePatientAndUser(instanceId, out user), out created);
				for (int i = 0; i < descriptions.Length; i++)
					added.Add(NewAction(user, session.Id, descriptions[i], deviceTypes[i], dataFmtStds[i], dataFmtExts[i], moduleIds[i], dataTypeCodes[i],
						publicDatas[i], privateDatas[i], referencedActionIds[i], hidden[i], actionGroups[i]));
				session.Actions.AddRange(added);
				sessionId = session.Id;
			}
			actionIds = added.Select(a => a.Id).ToArray();
			if (created)
				Raise(instanceId, NCEventType.SESSIONADDED, 0, sessionId, 0, 0);
			if (added.Count > 0)
				Raise(instanceId, NCEventType.ACTIONSADDED, actionIds[0], sessionId, added[0].ModuleId, added[0].ModuleId >> 16, actionIds);
			return created;
		}

		/// <summary>The current patient's actions, removed ones included, of the given data type codes (null or empty = all).</summary>
		public IEnumerable<IAction> GetActionCollection(int instanceId, short[] dataTypeCodes)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				PatientRecord patient = data.Patients.Find(p => p.Id == data.CurrentPatientId);
				if (patient == null)
					return new List<IAction>();
				return patient.Sessions.SelectMany(s => s.Actions)
					.Where(a => dataTypeCodes == null || dataTypeCodes.Length == 0 || dataTypeCodes.Contains(a.Code))
					.ToList<IAction>();
			}
		}

		ActionRecord FindAction(int actionId, bool unbound)
		{
			IEnumerable<ActionRecord> all = unbound ? data.UnboundActions : data.Patients.SelectMany(p => p.Sessions).SelectMany(s => s.Actions);
			return all.FirstOrDefault(a => a.Id == actionId);
		}

		public int GetArchivedActionsCount(int instanceId, int actionId, bool unbound)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				ActionRecord action = FindAction(actionId, unbound);
				return action == null ? 0 : action.Archive.Count;
			}
		}

		public List<IAction> GetArchivedActions(int instanceId, int actionId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				ActionRecord action = FindAction(actionId, false);
				return action == null ? new List<IAction>() : action.Archive.ConvertAll<IAction>(a => a);
			}
		}

		public List<IUnBoundAction> GetArchivedUnBoundActions(int instanceId, int actionId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				ActionRecord action = FindAction(actionId, true);
				return action == null ? new List<IUnBoundAction>() : action.Archive.ConvertAll<IUnBoundAction>(a => a);
			}
		}

		/// <summary>
		/// The host's converter modules are not rebuilt: data already in the wanted format, or with an
		/// ActionConverter for its type and the two formats in the data file, comes back as an unchanged
		/// copy (the caller gives it the target format); anything else as null.
		/// </summary>
		public object ConvertPublicData(int instanceId, short dataTypeCode, short fromFormat, short toFormat, byte[] data)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				bool registered = this.data.ActionConverters.Exists(c => c.Type == dataTypeCode && c.From == fromFormat && c.To == toFormat);
				return data == null || (fromFormat != toFormat && !registered) ? null : data.Clone();
			}
		}

		public bool ValidateXMLAudiogramFormat(int instanceId, byte[] data, ref string errorText)
		{
			return ValidateXml(instanceId, data, ref errorText);
		}

		public bool ValidateXMLFormatAction(int instanceId, byte[] data, short dataTypeCode, short dataFmtStd, ref string errorText)
		{
			return ValidateXml(instanceId, data, ref errorText);
		}

		/// <summary>The data must be a well-formed XML document.</summary>
		bool ValidateXml(int instanceId, byte[] data, ref string errorText)
		{
			CheckClient(instanceId);
			if (data == null || data.Length == 0)
			{
				errorText = "No data.";
				return false;
			}
			try
			{
				using (MemoryStream stream = new MemoryStream(data))
					new XmlDocument().Load(stream);
				return true;
			}
			catch (XmlException ex)
			{
				errorText = ex.Message;
				return false;
			}
		}

		#endregion

		#region Unbound actions

		/// <summary>All unbound actions, removed ones included.</summary>
		public List<IUnBoundAction> GetUnBoundActions(int instanceId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.UnboundActions.ConvertAll<IUnBoundAction>(a => a);
			}
		}

		public IUnBoundAction GetUnBoundAction(int instanceId, int actionId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return FindAction(actionId, true);
			}
		}

		public void AddUnBoundAction(int instanceId, string description, short deviceType, short dataFmtStd, short dataFmtExt, int moduleId, short dataTypeCode,
			byte[] publicData, byte[] privateData, int[] referencedActionIds, bool hidden, DateTime actionGroup, out int actionId)
		{
			ActionRecord action;
			lock (Sync)
			{
				CheckClient(instanceId);
				UserRecord user = data.Users.Find(u => u.Id == data.CurrentUserId);
				if (user == null)
					throw new InvalidOperationException("No user is logged on.");
				action = NewAction(user, 0, description, deviceType, dataFmtStd, dataFmtExt, moduleId, dataTypeCode, publicData, privateData, referencedActionIds, hidden, actionGroup);
				data.UnboundActions.Add(action);
			}
			actionId = action.Id;
			Raise(instanceId, NCEventType.UnboundActionAddRequest, action);
		}

		#endregion

		#region Patient identification

		/// <summary>Stores an external identification of the patient for the module.</summary>
		public void UpdateModuleContext(int moduleId, int patientId, int manufacturerCode, string identification)
		{
			lock (Sync)
			{
				if (!data.Patients.Exists(p => p.Id == patientId))
					throw new ArgumentException("Unknown patient " + patientId, "patientId");
				DeleteModuleContext(moduleId, patientId, manufacturerCode, identification);
				data.Identifications.Add(new IdentificationRecord { PatientId = patientId, ModuleId = moduleId, ManufacturerCode = manufacturerCode, Value = identification });
			}
		}

		public void DeleteModuleContext(int moduleId, int patientId, int manufacturerCode, string identification)
		{
			lock (Sync)
				data.Identifications.RemoveAll(i => i.PatientId == patientId && i.ModuleId == moduleId && i.ManufacturerCode == manufacturerCode && i.Value == identification);
		}

		/// <summary>The info is an identification text, or its parts (int[] or string[]) that stand joined by commas.</summary>
		static string InfoText(object patientInfo)
		{
			IEnumerable parts = patientInfo as IEnumerable;
			return patientInfo is string || parts == null ? (string)patientInfo : string.Join(",", parts.Cast<object>());
		}

		public bool GetPatientIDsByInfo(int moduleId, object patientInfo, out int[] patientIds)
		{
			string text = InfoText(patientInfo);
			lock (Sync)
				patientIds = data.Identifications.Where(i => i.ModuleId == moduleId && i.Value == text).Select(i => i.PatientId).Distinct().ToArray();
			return patientIds.Length > 0;
		}

		public void GetPatientFromIdentification(int moduleId, string patientInfo, int manufacturerCode, out int[] patientIds)
		{
			lock (Sync)
				patientIds = data.Identifications.Where(i => i.ManufacturerCode == manufacturerCode && i.Value == patientInfo).Select(i => i.PatientId).Distinct().ToArray();
		}

		/// <summary>Selects the one patient the module's identification names; false when modules may not set the patient or none or several match.</summary>
		public bool SetPatientIDByInfo(int moduleId, int[] patientInfo, out int patientId)
		{
			int[] ids;
			patientId = 0;
			if (data.Properties != null && data.Properties.ModulesCanSetPatient == false)
				return false;
			if (!GetPatientIDsByInfo(moduleId, patientInfo, out ids) || ids.Length > 1)
				return false;
			patientId = ids[0];
			lock (Sync)
				data.CurrentPatientId = patientId;
			Raise(ClientOfModule(moduleId), NCEventType.PATIENTCHANGED, 0, 0, moduleId, 0);
			return true;
		}

		#endregion

		#region Setups

		/// <summary>The patient's setups of the module. The meaning of the flag is not known; it is not used.</summary>
		public object GetPatientsSetup(int instanceId, int patientId, int moduleId, bool flag)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return CopySetups(s => s.PatientId == patientId && s.ModuleId == moduleId);
			}
		}

		/// <summary>The current patient's setups of every module of the module's manufacturer. The flag is not used.</summary>
		public object GetPatientSetupForCompanyModules(int instanceId, int moduleId, bool flag)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return CopySetups(s => s.PatientId == data.CurrentPatientId && s.ModuleId >> 16 == moduleId >> 16);
			}
		}

		PatientSetup[] CopySetups(Func<PatientSetup, bool> match)
		{
			return data.PatientSetups.Where(match).Select(s => new PatientSetup { ID = s.ID, CreateDate = s.CreateDate, PatientId = s.PatientId, ModuleId = s.ModuleId, Setup = (byte[])s.Setup?.Clone() }).ToArray();
		}

		public object GetManufacturerSetupKeys(int instanceId, int manufacturerId)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.ManufacturerSetups.Where(s => s.ManufacturerId == manufacturerId).Select(s => s.Key).ToArray();
			}
		}

		/// <summary>The stored setups of the keys (null = every key); keys with none are left out.</summary>
		public object GetManufacturerSetup(int instanceId, int manufacturerId, string[] keys)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				return data.ManufacturerSetups.Where(s => s.ManufacturerId == manufacturerId && (keys == null || keys.Contains(s.Key)))
					.Select(s => (IManufacturerSetup)CreateManufacturerSetup(instanceId, s.ManufacturerId, s.Key, (byte[])s.Setup.Clone())).ToArray();
			}
		}

		public object CreateManufacturerSetup(int instanceId, int manufacturerId, string key, byte[] setup)
		{
			CheckClient(instanceId);
			return new ManufacturerSetupRecord { ManufacturerId = manufacturerId, Key = key, Setup = setup };
		}

		/// <summary>Stores each setup under its manufacturer and key; an empty or null setup deletes the key.</summary>
		public void PutManufacturerSetup(int instanceId, IManufacturerSetup[] setups)
		{
			lock (Sync)
			{
				CheckClient(instanceId);
				foreach (IManufacturerSetup setup in setups)
				{
					data.ManufacturerSetups.RemoveAll(s => s.ManufacturerId == setup.ManufacturerId && s.Key == setup.Key);
					if (setup.Setup != null && setup.Setup.Length > 0)
						data.ManufacturerSetups.Add(new ManufacturerSetupRecord { ManufacturerId = setup.ManufacturerId, Key = setup.Key, Setup = (byte[])setup.Setup.Clone() });
				}
			}
			foreach (int manufacturerId in setups.Select(s => s.ManufacturerId).Distinct())
				Raise(instanceId, NCEventType.MANUFACTURERSETUPCHANGED, 0, 0, 0, manufacturerId);
		}

		#endregion
	}
}
