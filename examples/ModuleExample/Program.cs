using System;
using System.IO;
using System.Threading;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules;

namespace ModuleExample {
	/// <summary>
	/// A small module program against the Noah server stand-in: starts the stand-in from a data
	/// file (default: SampleData.xml beside the program), connects as the fitting module 65537,
	/// prints its context, subscribes to EventPublisher.Notify, has the host and another client
	/// make changes, prints the events that arrive, and disconnects.
	/// </summary>
	static class Program {
		const int FittingModule = 65537;

		sealed class Callback : ICallbackHandler { }

		static int Main(string[] args) {
			string dataFile = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleData.xml"));
			// Launches look for the shared launcher (PRIVEVEX/ModuleLauncher.exe under Mono) and for
			// module programs in the current folder: the copies beside this program.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			NoahServerStandIn server = NoahServerStandIn.Start(dataFile);
			Console.WriteLine("Stand-in started from " + dataFile);
			try {
				using ( ModuleAPI api = new ModuleAPI() ) {
					ConnectRes res = api.Connect(FittingModule, new Callback(), false, false);
					Console.WriteLine("Connect({0}): {1}", FittingModule, res);
					if ( res != ConnectRes.Ok )
						return 1;
					PrintContext(api);
					ShowEvents(api, server);
					EditActions(api);
					ModulesSetupsAndLaunches(api);
					api.Disconnect();
					Console.WriteLine("Disconnected");
				}
			} finally {
				NoahServerStandIn.Stop();
			}
			return 0;
		}

		static void PrintContext(ModuleAPI api) {
			Patient patient = api.CurrentPatient;
			Console.WriteLine("Patient: {0}, sessions: {1}", patient?.ID, patient?.Sessions.Count);
			Console.WriteLine("Session: {0}", api.CurrentSession?.Id);
			Console.WriteLine("User: {0}", api.CurrentUser?.Id);
			Console.WriteLine("Language: {0}, region: {1}", api.LanguageId, api.RegionId);
			Console.WriteLine("Edit old actions allowed: {0}", api.EditOldActionsAllowed);
			Console.WriteLine("Manufacturer: {0} (of {1})", api.Manufacturer?.ID, api.Manufacturers.Count);
			var version = ModuleAPI.GetNoahProperties().ServerVersion;
			Console.WriteLine("Server version: {0}.{1}.{2}", version.FileMajorPart, version.FileMinorPart, version.FileBuildPart);
			LaunchInfo launch = api.GetLaunchInfo();
			Console.WriteLine("Launch info: module {0}, print {1}, action {2}", launch.ModuleId, launch.Print, launch.Action?.ActionId);
			Console.WriteLine("Noah alive: {0}, shutting down: {1}", api.IsNoahAlive(), api.IsNoahShuttingDown());
		}

		/// <summary>
		/// Another client adds an action (a new session of today, then the action), the host
		/// selects patient 2, logs user 2 on and selects patient 1 again; each change reaches
		/// Notify on the publisher's worker thread.
		/// </summary>
		static void ShowEvents(ModuleAPI api, NoahServerStandIn server) {
			int received = 0;
			api.EventPublisher.Notify += (sender, e) => {
				NotifyEventArgs n = (NotifyEventArgs)e;
				Console.WriteLine("  event {0}: action {1}, session {2}, module {3}", n.Notification, n.ActionId, n.SessionId, n.ModuleId);
				Interlocked.Increment(ref received);
			};
			int instanceId, actionId, sessionId;
			INoahClient other = new NoahClientConnect().Connect(null, NoahAppType.APPLICATION_CLIENT_LOCAL, null, out instanceId);
			other.AddAction(instanceId, "Audiogram of another client", 0, 500, 0, 65539, 1, new byte[] { 1 }, null, null, false, DateTime.Now, out actionId, out sessionId);
			Console.WriteLine("Another client added action {0} in session {1}", actionId, sessionId);
			Wait(ref received, 2);
			Console.WriteLine("Patient {0} now has {1} sessions, current session {2} with {3} action(s)", api.CurrentPatient.ID,
				api.CurrentPatient.Sessions.Count, api.CurrentSession?.Id, api.CurrentSession?.Actions.Count);
			server.SelectPatient(2);
			server.LogOn(2);
			Wait(ref received, 4);
			Console.WriteLine("Patient: {0}, user: {1}", api.CurrentPatient?.ID, api.CurrentUser?.Id);
			server.SelectPatient(1);
			Wait(ref received, 5);
			new NoahClientConnect().Disconnect(instanceId);
		}

		static void Wait(ref int received, int count) {
			for ( int i = 0; i < 100 && Volatile.Read(ref received) < count; i++ )
				Thread.Sleep(50);
		}

		/// <summary>Sessions and actions, action categories, unbound actions.</summary>
		static void EditActions(ModuleAPI api) {
			Patient patient = api.CurrentPatient;
			foreach ( Session session in patient.Sessions )
				foreach ( Privevex.Noah.Modules.Action action in session.Actions )
					Console.WriteLine("Session {0}: action {1} '{2}' of module {3}, data type {4}/{5}", session.Id, action.Id, action.Description, action.ModuleId, action.DataType.Code, action.DataType.Format);
			int id = patient.Sessions[0].Actions.Add(new Privevex.Noah.Modules.Action { Description = "Example fitting", DataType = new DataType(2, 1, 0) });
			Actions today = patient.CurrentSession.Actions;
			today.Get(id, false).Description = "Example fitting, changed";
			Console.WriteLine("Added action {0} to session {1}: '{2}', {3} archived version(s)", id, patient.CurrentSession.Id, today.Get(id, false).Description, today.Get(id, false).GetArchivedActionsCount());
			today.Remove(id);
			Console.WriteLine("Removed action {0}; session {1} has {2} action(s)", id, patient.CurrentSession.Id, today.Count);

			UnboundActions unbound = api.UnboundActionCollection;
			unbound.Add(new UnboundAction { Description = "Example pending fitting", DataType = new DataType(2, 1, 0) });
			UnboundAction pending = unbound[unbound.Count - 1];
			pending.Description = "Example pending fitting, changed";
			Console.WriteLine("Added unbound action {0}: '{1}'; {2} unbound action(s)", pending.Id, pending.Description, unbound.Count);
			unbound.Remove(pending.Id);
			Console.WriteLine("Removed unbound action {0}; {1} left", pending.Id, unbound.Count);
		}

		/// <summary>Launches, patient identification, setups, module registry.</summary>
		static void ModulesSetupsAndLaunches(ModuleAPI api) {
			foreach ( Module module in api.Modules )
				Console.WriteLine("Module {0} '{1}': category {2}, {3}", module.ModuleId, module.Name, module.Category.Code, module.GetNoahVersion());
			Console.WriteLine("{0} module categories, {1} action converter(s)", api.ModuleCategories.Count, api.ActionConverters.Count);
			api.Modules.Filter = new ModuleFilter { Category = api.ModuleCategories[0], Protocol = new Protocol { Number = 1 } };
			Console.WriteLine("Modules of category {0} with protocol 1: {1}", api.ModuleCategories[0].Name, api.Modules.Count);
			api.Modules.Filter = null;

			int[] patientIds;
			api.PutInfoByPatientID("4712");
			api.GetPatientIDsByInfo("4712", out patientIds);
			Console.WriteLine("Patients identified by 4712: {0}", string.Join(",", patientIds));
			api.DeleteInfoByPatientID("4712");
			Console.WriteLine("Patient setups: {0}; manufacturer setup keys: {1}", api.GetPatientsSetupEx().Length, string.Join(",", api.GetManufacturerSetupKeys(1)));
			api.PutManufacturerSetup(new[] { new ManufacturerSetup(1, "Example", new byte[] { 1, 2 }) });
			Console.WriteLine("After put: {0}", string.Join(",", api.GetManufacturerSetupKeys(1)));
			api.DeleteManufacturerSetup(1, "Example");
			Console.WriteLine("Start Noah GUI: {0}", api.StartNoahGUI());

			// Version 4 goes through the shared launcher (PRIVEVEX/ModuleLauncher.exe here), version 5 runs the
			// module's program (LaunchedModule.exe) with /ModuleID and /ActionID: both print what they got.
			api.LaunchWithUnboundAction(api.Modules.Get(65538, false), api.UnboundActionCollection[0]);
			api.LaunchWithAction(api.Modules.Get(65539, false), api.CurrentPatient.Sessions[0].Actions[0]);
			api.ModuleAlias = 65538;
			Console.WriteLine("Module alias: {0}", api.ModuleAlias);
		}
	}
}
