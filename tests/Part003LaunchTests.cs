using System;
using System.IO;
using System.Linq;
using System.Threading;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules;
using PRIVEVEX.Noah.CommonUtil;
using Xunit;

namespace Tests.Part003
{
	// Launching modules, patient identification, setups and the module registry.
	// Launches start the example's LaunchedModule.exe (module 65539, version 5) and
	// PRIVEVEX/ModuleLauncher.exe (module 65538, version 4) from the test folder; both append what
	// they print to the file NOAH_EXAMPLE_LOG names.
	public class LaunchTests : ModuleApiTest, IDisposable
	{
		private const int LaunchedModule = 65539;
		private const int LauncherModule = 65538;
		/// <summary>
		/// A new file per test, so lines left by an earlier launch cannot satisfy a later assert.
		/// </summary>
		private readonly string log = Path.Combine(Path.GetTempPath(), "noah-launch-" + Guid.NewGuid().ToString("N") + ".log");

		public LaunchTests()
		{
			// Set before any launch, since a started process copies the environment at that
			// moment.
			Environment.SetEnvironmentVariable("NOAH_EXAMPLE_LOG", log);
		}

		/// <summary>
		/// LaunchTests lists IDisposable again, so IDisposable.Dispose maps to this method rather
		/// than the base one. It calls the base first so the module disconnects before the variable
		/// and the log go.
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();
			Environment.SetEnvironmentVariable("NOAH_EXAMPLE_LOG", null);
			// File.Delete does not throw when no launch wrote the log.
			File.Delete(log);
		}

		private Module ModuleOf(int id)
		{
			return Api.Modules.First(m => m.ModuleId == id);
		}

		// Waits until the launched programs have printed every expected line.
		private void AssertLaunched(params string[] lines)
		{
			string[] printed = new string[0];
			// Waits at most 300 × 100 ms = 30 s and rereads the whole file each round.
			for (int i = 0; i < 300 && !lines.All(printed.Contains); i++)
			{
				Thread.Sleep(100);
				// The file may be locked while a child writes. The last good read is kept and
				// retried.
				try { printed = File.Exists(log) ? File.ReadAllLines(log) : printed; } catch (IOException) { }
			}
			foreach (string line in lines)
				Assert.Contains(line, printed);
		}

		[Fact]
		public void LaunchesOtherModulesAndStartsTheGui()
		{
			Connect();
			Privevex.Noah.Modules.Action action = Api.CurrentPatient.Sessions[0].Actions.First(a => a.ActionId == 1);
			UnboundAction unbound = Api.UnboundActionCollection.First(u => u.UnboundActionId == 10);

			Api.LaunchWithUnboundAction(ModuleOf(LauncherModule), unbound);
			// The launcher prints each argument on its own line, bracketed and indented two
			// spaces.
			AssertLaunched("  [{6B1A3C2E-0000-4000-8000-000000000002}]", "  [Second fitting module]", "  [65538]", "  [10]", "  [Controller]", "  [NOAH4]", "  [/fit]");
			// One launched program at a time: they append to the same log.
			Api.LaunchWithAction(ModuleOf(LaunchedModule), action);
			Assert.True(Api.StartNoahGUI());

			// The server records that the GUI was asked to start.
			Assert.True(Server.GuiStarted);
			// The launched module reads its launch info back from the command line.
			AssertLaunched("LaunchedModule args: /ModuleID:65539 /ActionID:1", "Action=1 UnboundAction=");
		}

		[Fact]
		public void CloseAndLaunchReleasesTheModuleBeforeTheLaunch()
		{
			Connect();
			Privevex.Noah.Modules.Action action = Api.CurrentPatient.Sessions[0].Actions.First(a => a.ActionId == 1);

			// The API is disposed before the launch, so its module is free for another client.
			Api.CloseAndLaunchWithAction(ModuleOf(LaunchedModule), action);

			Assert.Throws<ObjectDisposedException>(() => Api.CurrentPatient);
			int instanceId, userKey;
			object launchData;
			INoahClient other = new NoahClientConnect().Connect(null, NoahAppType.APPLICATION_CLIENT_LOCAL, null, out instanceId);
			Assert.Equal(NCRCode.NCR_OK, other.ConnectModule(instanceId, FittingModule, false, false, out launchData, out userKey));
			AssertLaunched("LaunchedModule args: /ModuleID:65539 /ActionID:1", "Action=1 UnboundAction=");
		}

		[Fact]
		public void UnboundActionReachesTheLaunchedModule()
		{
			Connect();
			UnboundAction unbound = Api.UnboundActionCollection.First(u => u.UnboundActionId == 10);

			Api.LaunchWithUnboundAction(ModuleOf(LaunchedModule), unbound);

			AssertLaunched("LaunchedModule args: /ModuleID:65539 /UnboundActionID:10", "Action= UnboundAction=10");
		}

		[Fact]
		public void LauncherArgumentsAreQuoted()
		{
			// The launcher module gets a class id with a quote in it and no name.
			int instanceId;
			new NoahClientConnect().Connect(null, NoahAppType.APPLICATION_CLIENT_LOCAL, null, out instanceId);
			ModuleRecord record = (ModuleRecord)Server.GetModules(instanceId).First(m => m.ID(instanceId) == LauncherModule);
			// Changed on the server before Connect so the module list read after it shows the
			// change.
			record.Class = "{6B1A \"Q\"}";
			record.Title = null;
			Connect();

			// A null action is accepted.
			Api.LaunchWithAction(ModuleOf(LauncherModule), null);

			// A missing action leaves its place empty; the name stays an (empty) argument of its own.
			AssertLaunched("  [{6B1A \"Q\"}]", "  []", "  [65538]", "  [Action]", "  [NOAH4]");
		}

		[Fact]
		public void CommandLineIsReadBack()
		{
			DateTime group = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Local);
			string arguments = Util.MakeCmdLineModuleAPI(new CmdLineModuleAPI(LaunchedModule, 10, 1, 3, group, true));

			// No generated argument holds a space, so splitting on ' ' rebuilds the argument
			// array.
			CmdLineModuleAPI read = CmdLineModuleAPI.GetInstance(("Module.exe " + arguments).Split(' '));

			// The constructor order is module, unbound, action, archived, so 10 is the unbound id
			// and 1 the action id.
			Assert.Equal(new int?[] { LaunchedModule, 10, 1, 3 }, new[] { read.ModuleID, read.UnboundActionID, read.ActionID, read.ArchivedActionID });
			Assert.Equal(group, read.ActionGroup);
			Assert.True(read.Print);
			// A null id stays null after the round trip.
			Assert.Null(CmdLineModuleAPI.GetInstance(Util.MakeCmdLineModuleAPI(new CmdLineModuleAPI(LaunchedModule, null, null, null, null, null)).Split(' ')).ActionID);
		}

		[Fact]
		public void IdentifiesPatientsByInfo()
		{
			Connect();
			int[] ids;
			int patientId;

			Api.PutInfoByPatientID("5,6");
			// The string "5,6" stored above is found by the array { 5, 6 }.
			Assert.True(Api.GetPatientIDsByInfo(new[] { 5, 6 }, out ids));
			Assert.Equal(new[] { 1 }, ids);
			Api.GetPatientIDsByInfo("4711", out ids);
			Assert.Equal(new[] { 1 }, ids);

			Server.SelectPatient(2);
			// Matching by info switches the current patient from 2 back to 1.
			Assert.True(Api.SetPatientByInfo(new[] { 5, 6 }, out patientId));
			Assert.Equal(1, patientId);
			Assert.Equal(1, Api.CurrentPatient.ID);

			Api.DeleteInfoByPatientID("5,6");
			// Once the info is deleted, both lookups fail and the patient is not changed.
			Assert.False(Api.GetPatientIDsByInfo(new[] { 5, 6 }, out ids));
			Assert.False(Api.SetPatientByInfo(new[] { 5, 6 }, out patientId));
		}

		[Fact]
		public void ReadsPatientSetupsAndStoresManufacturerSetups()
		{
			Connect();

			Privevex.Noah.Modules.PatientSetup setup = Assert.Single(Api.GetPatientsSetupEx());
			Assert.Equal(new object[] { 1, 1, FittingModule, "volume=3" }, new object[] { setup.ID, setup.PatientId, setup.ModuleId, System.Text.Encoding.ASCII.GetString(setup.Setup) });
			Assert.Equal(1, Assert.Single(Api.GetPatientSetupForCompanyModulesEx()).ID);
#pragma warning disable 612, 618
			Assert.Equal(1, Assert.Single(Api.GetPatientsSetup()).ID);
			Assert.Equal(1, Assert.Single(Api.GetPatientSetupForCompanyModules()).ID);
#pragma warning restore 612, 618

			Api.PutManufacturerSetup(new[] { new ManufacturerSetup(1, "Extra", new byte[] { 7, 8 }) });

			// The stored "Defaults" key comes first, then the new one.
			Assert.Equal(new[] { "Defaults", "Extra" }, Api.GetManufacturerSetupKeys(1));
			ManufacturerSetup stored = Assert.Single(Api.GetManufacturerSetup(1, new[] { "Extra" }));
			Assert.Equal(new byte[] { 7, 8 }, stored.Setup);
			Assert.Empty(Api.GetManufacturerSetupKeys(2));
		}

		[Fact]
		public void DeletedManufacturerSetupIsGone()
		{
			Connect();

			Api.DeleteManufacturerSetup(1, "Defaults");

			Assert.Empty(Api.GetManufacturerSetupKeys(1));
			Assert.Empty(Api.GetManufacturerSetup(1, new[] { "Defaults" }));
		}

		[Fact]
		public void ListsTheRegistryAndSetsAnAlias()
		{
			Connect();

			Assert.Equal(new[] { 65537, 65538, 65539, 131073 }, Api.Modules.Select(m => m.ModuleId));
			Assert.Equal(NoahVersionType.NOAH4, ModuleOf(LauncherModule).GetNoahVersion());
			Assert.Equal(new[] { "Fitting", "Measurement" }, Api.ModuleCategories.Select(c => c.Name));
			ActionConverter converter = Assert.Single(Api.ActionConverters);
			Assert.Equal(new short[] { 1, 500, 501 }, new[] { converter.DataTypeCode, converter.FromFormat, converter.ToFormat });

			// FittingModule may take LauncherModule as alias.
			Api.ModuleAlias = LauncherModule;

			Assert.Equal(LauncherModule, Api.ModuleAlias);
			// Under the alias the setups are the alias's: it has none.
			Assert.Empty(Api.GetPatientsSetupEx());
			// Cleared, the alias gives way to the module itself again.
			Api.ModuleAlias = 0;
			// Patient setup 1 belongs to FittingModule.
			Assert.Single(Api.GetPatientsSetupEx());
		}

		[Fact]
		public void AliasIsRefusedUnlessItMayReplaceTheModule()
		{
			Connect();

			// Unknown module, another manufacturer's module, a module of the maker that may not replace this one.
			foreach (int alias in new[] { 999, 131073, LaunchedModule })
				Assert.Throws<InvalidOperationException>(() => Api.ModuleAlias = alias);

			// A refused alias leaves none set.
			Assert.Equal(0, Api.ModuleAlias);
		}

		[Fact]
		public void FilterMatchesCategoryAndProtocol()
		{
			Connect();
			Modules modules = Api.Modules;
			ModuleFilter filter = new ModuleFilter { Category = Api.ModuleCategories.First(c => c.Code == 1) };

			// Held by reference: the Protocol set afterwards applies without reassigning.
			modules.Filter = filter;
			Assert.Equal(new[] { 65537, 65538 }, modules.Select(m => m.ModuleId));
			// A module without protocols matches any protocol of its category.
			filter.Protocol = new Protocol { Number = 2 };
			Assert.Equal(new[] { 65538 }, modules.Select(m => m.ModuleId));

			filter.Reset();
			// Reset clears the filter but leaves it assigned; all 4 registered modules show.
			Assert.Equal(4, modules.Count);
			// Without a category nothing is filtered.
			modules.Filter = new ModuleFilter { Protocol = new Protocol { Number = 2 } };
			Assert.Equal(4, modules.Count);
		}
	}
}
