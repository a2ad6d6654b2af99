using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules;
using Xunit;

namespace Tests.Part003
{
	public class ConnectTests : ModuleApiTest
	{
		/// <summary>
		/// These ids must match the sample data: UnknownCategoryModule is in the module list, but
		/// connecting it is refused with ModuleCategoryDoNotExist.
		/// </summary>
		const int FittingModule2 = 65538, Audiometer = 65539, UnknownCategoryModule = 131073;

		/// <summary>
		/// Filled on the publisher's worker thread, so adds and the final copy take the list's
		/// lock.
		/// </summary>
		readonly List<NotifyEventArgs> events = new List<NotifyEventArgs>();

		// Another client of the server (as the Noah GUI or another module program would be).
		INoahClient OtherClient(out int instanceId)
		{
			return new NoahClientConnect().Connect(null, NoahAppType.APPLICATION_CLIENT_LOCAL, null, out instanceId);
		}

		void Subscribe()
		{
			Api.EventPublisher.Notify += (sender, e) => { lock (events) events.Add((NotifyEventArgs)e); };
		}

		// Notify runs on the publisher's worker thread: wait for the count, then a little longer so a
		// second copy of an event would show.
		string[] WaitForEvents(int count)
		{
			// Waits at most 200 × 25 ms = 5 s for the count. It returns whatever arrived even if
			// short, so the assert shows what is missing.
			for (int i = 0; i < 200 && events.Count < count; i++)
				Thread.Sleep(25);
			Thread.Sleep(200);
			// Each entry reads "Notification ActionId SessionId ModuleId", with 0 for ids the
			// event lacks, e.g. "PatientChanged 0 0 0".
			lock (events)
				return events.Select(e => e.Notification + " " + e.ActionId + " " + e.SessionId + " " + e.ModuleId).ToArray();
		}

		[Fact]
		public void RegisteredModuleConnectsAndDisconnectReleasesIt()
		{
			Assert.Equal(ConnectRes.Ok, Connect());
			Assert.NotNull(Api.CurrentPatient);
			int instanceId, userKey;
			object launchData;
			INoahClient other = OtherClient(out instanceId);
			// While this API holds the module, the server refuses the same module id to any other
			// client.
			Assert.Equal(NCRCode.NCR_ModuleAlreadyRunning, other.ConnectModule(instanceId, FittingModule, false, false, out launchData, out userKey));

			Api.Disconnect();

			// Disconnect frees the module id at once and disposes the API: afterwards it throws
			// ObjectDisposedException, not the InvalidOperationException of a module never
			// connected.
			Assert.Equal(NCRCode.NCR_OK, other.ConnectModule(instanceId, FittingModule, false, false, out launchData, out userKey));
			Assert.Throws<ObjectDisposedException>(() => Api.CurrentPatient);
		}

		[Fact]
		public void ContextComesFromTheServer()
		{
			Connect();

			Assert.Equal(1, Api.CurrentPatient.ID);
			Assert.Equal(1, Api.CurrentPatient.Sessions.Count);
			// The patient's one stored session exists but is not current.
			Assert.Null(Api.CurrentSession);
			Assert.Equal(1, Api.CurrentUser.Id);
			Assert.Equal(1033, Api.LanguageId);
			Assert.Equal(2, Api.RegionId);
			Assert.True(Api.EditOldActionsAllowed);
			Assert.Equal(1, Api.Manufacturer.ID);
			Assert.Equal(new[] { 1, 2 }, Api.Manufacturers.Select(m => m.ID));
			Assert.Equal(4, ModuleAPI.GetNoahProperties().ServerVersion.FileMajorPart);
			// The same 1048576 is the public-data limit checked in DataTests.
			Assert.Equal(1048576, ModuleAPI.GetNoahProperties().MaxBigBlobSize);
			Assert.True(Api.IsNoahAlive());
			Assert.False(Api.IsNoahShuttingDown());
			LaunchInfo launch = Api.GetLaunchInfo();
			// Connected directly rather than launched, so every launch field is empty.
			Assert.Null(launch.ModuleId);
			Assert.False(launch.Print);
			Assert.Null(launch.Action);
			Assert.Null(launch.UnboundAction);

			Server.ShutDown();
			// Read live from the server, not fixed at connect.
			Assert.True(Api.IsNoahShuttingDown());
		}

		[Fact]
		public void ServerEventsReachNotifyOnceWithTheirIds()
		{
			Connect();
			Subscribe();
			int instanceId, actionId, sessionId, unboundId;
			INoahClient other = OtherClient(out instanceId);

			// The patient has no current session, so this add creates one: SessionAdded comes
			// before ActionAdded, hence two events.
			other.AddAction(instanceId, "Audiogram", 0, 500, 0, Audiometer, 1, new byte[] { 1 }, null, null, false, DateTime.Now, out actionId, out sessionId);
			// The counts passed to WaitForEvents are cumulative: 2, 3, 5, then all 9.
			WaitForEvents(2);
			Session session = Api.CurrentPatient.Sessions.Get(sessionId, false);
			// The session the other client's add created becomes this module's current session.
			Assert.Same(session, Api.CurrentSession);
			Assert.Equal(actionId, session.Actions.Single().ActionId);
			IAction action = other.GetActionCollection(instanceId, null).Single(a => a.ID(instanceId) == actionId);
			action.Update(instanceId, "Audiogram 2", null, null, null, null, null, null, null, null, null, null);
			WaitForEvents(3);
			Assert.Equal("Audiogram 2", session.Actions.Single().Description);
			action.Remove(instanceId);
			other.AddUnBoundAction(instanceId, "Pending", 0, 1, 0, FittingModule2, 2, new byte[] { 2 }, null, null, false, DateTime.Now, out unboundId);
			WaitForEvents(5);
			Assert.Empty(session.Actions);
			Assert.Contains(unboundId, Api.UnboundActionCollection.Select(u => u.ActionId));
			other.GetUnBoundAction(instanceId, unboundId).Remove(instanceId);
			other.PutManufacturerSetup(instanceId, new[] { (IManufacturerSetup)other.CreateManufacturerSetup(instanceId, 1, "Key", new byte[] { 3 }) });
			Server.SelectPatient(2);
			Server.LogOn(2);

			// Exact order and count: each server change gives one event, unbound events carry
			// session 0, and setup, patient and user events carry no ids.
			Assert.Equal(new[]
			{
				"SessionAdded 0 " + sessionId + " " + Audiometer,
				"ActionAdded " + actionId + " " + sessionId + " " + Audiometer,
				"ActionUpdated " + actionId + " " + sessionId + " " + Audiometer,
				"ActionRemoved " + actionId + " " + sessionId + " " + Audiometer,
				"UnboundActionAdded " + unboundId + " 0 " + FittingModule2,
				"UnboundActionRemoved " + unboundId + " 0 " + FittingModule2,
				"ManufacturerSetupChanged 0 0 0",
				"PatientChanged 0 0 0",
				"UserChanged 0 0 0",
			}, WaitForEvents(9));
			// The unbound remove also reaches the local unbound collection, not just Notify.
			Assert.DoesNotContain(unboundId, Api.UnboundActionCollection.Select(u => u.ActionId));
			Assert.Equal(2, Api.CurrentPatient.ID);
			Assert.Equal(2, Api.CurrentUser.Id);
		}

		[Theory]
		[InlineData(999999, 0, ConnectRes.ModuleNotRegistered)]
		[InlineData(UnknownCategoryModule, 0, ConnectRes.ModuleCategoryDoNotExist)]
		[InlineData(FittingModule, FittingModule, ConnectRes.ModuleAlreadyRunning)]
		[InlineData(FittingModule, FittingModule2, ConnectRes.TooManyRunningModulesOfSameCategory)]
		public void RefusedConnectGivesItsCodeAndCanBeRetried(int moduleId, int heldByOther, ConnectRes expected)
		{
			int instanceId, userKey;
			object launchData;
			// 0 means no other client holds a module first. FittingModule2 shares FittingModule's
			// category, which gives TooManyRunningModulesOfSameCategory.
			if (heldByOther != 0)
				OtherClient(out instanceId).ConnectModule(instanceId, heldByOther, false, false, out launchData, out userKey);

			Assert.Equal(expected, Connect(moduleId));

			// The failure leaves the module unconnected; it connects as another module and gets events.
			Assert.Throws<InvalidOperationException>(() => Api.CurrentPatient);
			// A second Connect is allowed after a refusal; after a success it throws.
			Assert.Equal(ConnectRes.Ok, Connect(Audiometer));
			Subscribe();
			Server.SelectPatient(2);
			Assert.Equal(new[] { "PatientChanged 0 0 0" }, WaitForEvents(1));
		}

		[Fact]
		public void ShortConnectOverloadsThrowOnRefusal()
		{
			// The shorter overloads throw InvalidOperationException where the four-argument form
			// returns the ConnectRes.
			Assert.Throws<InvalidOperationException>(() => Api.Connect(999999, new Callback()));
			Assert.Throws<InvalidOperationException>(() => Api.Connect(UnknownCategoryModule, new Callback(), false));
			Api.Connect(FittingModule, new Callback());
			Assert.Equal(1, Api.CurrentPatient.ID);
		}

		[Fact]
		public void ConnectRejectsNullCallbackAndSecondConnect()
		{
			// A null callback throws rather than returning a code, and leaves the API free to
			// connect.
			Assert.Throws<ArgumentNullException>(() => Api.Connect(FittingModule, null, false, false));
			Assert.Equal(ConnectRes.Ok, Connect());
			// A second connect throws even for another module and keeps the first connection.
			Assert.Throws<InvalidOperationException>(() => Connect(Audiometer));
			Assert.Equal(1, Api.CurrentPatient.ID);
		}

		[Fact]
		public void ModuleApiNeedsARunningServer()
		{
			NoahServerStandIn.Stop();
			// Dispose calls Stop again after this, so Stop must accept a stopped server.
			Assert.Throws<NullRefException>(() => new ModuleAPI());
		}

		// A launched module reads its launch info from its own command line (LaunchedModule.exe,
		// which starts its own stand-in from the same sample data).
		static string RunLaunchedModule(string arguments)
		{
			// UseShellExecute must be false for standard output to be redirected.
			ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LaunchedModule.exe"), arguments)
			{ UseShellExecute = false, RedirectStandardOutput = true };
			using (Process process = Process.Start(start))
			{
				// Reading to the end before WaitForExit keeps the child from blocking on a full
				// pipe.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void LaunchInfoComesFromTheCommandLine()
		{
			string output = RunLaunchedModule("/ModuleID:65539 /ActionID:1 /UnboundActionID:10 /ActionGroup:2024-03-01T10:00:00 /Print:True");

			// ActionGroup comes back in round-trip form with seven fractional digits.
			Assert.Contains("ModuleId=65539 ActionGroup=2024-03-01T10:00:00.0000000 Print=True", output);
			Assert.Contains("Connect: Ok", output);
			Assert.Contains("Action=1 UnboundAction=10", output);
		}

		[Fact]
		public void LaunchedModuleRefusedGetsItsConnectRes()
		{
			string output = RunLaunchedModule("/ModuleID:" + UnknownCategoryModule + " /ActionID:1 /UnboundActionID:10");

			Assert.Contains("Connect: ModuleCategoryDoNotExist", output);
			// A refused connect prints empty action fields.
			Assert.Contains("Action= UnboundAction=", output);
		}
	}
}
