using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Privevex.Noah.EQATECLog;
using Privevex.Utility;
using Xunit;

namespace Tests.Part001 {
	public class EQATECLogTests {
		/// <summary>
		/// Every test reads and writes these machine-wide paths. xUnit runs the tests of one class
		/// one after another, so they don't race, but they do share the files.
		/// </summary>
		static readonly string Common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		static readonly string SettingsFile = Path.Combine(Common, "PRIVEVEX", "Noah", "ConfigFiles", "LoggingSettings.xml");
		static readonly string LoggingDir = Path.Combine(Common, "PRIVEVEX", "Noah", "Logging");
		static readonly string SentDir = Path.Combine(LoggingDir, "Eqatec");

		public EQATECLogTests() {
			// A fresh settings file; LicenseLog(0, 0) puts the licence type back to "not yet set".
			if ( File.Exists(SettingsFile) ) File.Delete(SettingsFile);
			EQATECLog.LicenseLog(0, 0);
			// Each test starts with no sent logs, so Tracked shows only what that test sent.
			if ( Directory.Exists(SentDir) ) Directory.Delete(SentDir, true);
		}

		static SettingsCollection Settings() {
			// A new collection on every call, so an assert reads the file as it was last saved.
			return new SettingsCollection(SettingsFile, @"Global\PRIVEVEX_NOAH_EQATECStorage_GlobalLock");
		}

		static void Set(string key, object value) {
			SettingsCollection sc = Settings();
			sc[key] = value;
			// Saving puts the value in the file, where EQATECLog will find it.
			sc.Save();
		}

		// What the stand-in monitor recorded for a collector, without its start and stop lines.
		static string[] Tracked(string collector = "Generic") {
			string file = Path.Combine(SentDir, collector + ".log");
			if ( !File.Exists(file) ) return new string[0];
			// The first line is skipped. Each later line holds tab-separated fields: the third is
			// the kind of call and the fourth its text. For example, "...\tFeature\tOpenECG"
			// becomes "Feature OpenECG".
			return File.ReadLines(file).Skip(1).Select(line => line.Split('\t'))
				.Where(f => f[2] != "Start" && f[2] != "Stop").Select(f => f[2] + " " + f[3]).ToArray();
		}

		[Fact]
		public void GuiFeatureIsSentAsGroupDotFeature() {
			EQATECLog.NoahGUILog(DataCollectorFeatureLog.LogService_GetLicense);
			Assert.Equal(new[] { "Feature LogService.GetLicense" }, Tracked());
		}

		[Fact]
		public void LoginIsSentOncePerUserAndANewLevelReplacesTheOld() {
			EQATECLog.NoahGUILog(DataCollectorFeatureLog.UserLevel_Level1, 42);
			EQATECLog.NoahGUILog(DataCollectorFeatureLog.UserLevel_Level1, 42);
			EQATECLog.NoahGUILog(DataCollectorFeatureLog.UserLevel_Level2, 42);
			// A null user id sends nothing, as the expected list shows.
			EQATECLog.NoahGUILog(DataCollectorFeatureLog.UserLevel_Level1, null);
			Assert.Equal(new[] { "Feature Login.UserLevel_Level1.42", "Feature Login.UserLevel_Level2.42" }, Tracked());
			// When a new level replaces the old one, the old level's last-log key is removed.
			Assert.False(Settings().KeyExists("LastLogTime.Login.UserLevel_Level1.42"));
			Assert.True(Settings().KeyExists("LastLogTime.Login.UserLevel_Level2.42"));
		}

		[Fact]
		public void OnlyListedNoah4ErrorsAreSent() {
			EQATECLog.Noah4ErrorLog(50003);
			EQATECLog.Noah4ErrorLog(50004);
			Assert.Equal(new[] { "Feature Noah4Error.50003" }, Tracked());
		}

		[Fact]
		public void ServerFeaturesWaitForTheLicenceType() {
			EQATECLog.GenericServerLog(DataCollectorFeatureLog.OpenECG);
			// Server features are held until the licence type is known. LicenseLog then sends
			// them.
			Assert.Empty(Tracked());
			EQATECLog.LicenseLog(7, 1234);
			Assert.Equal(new[] { "Feature OpenECG" }, Tracked());
			Assert.Contains("installation 1234", File.ReadAllText(Path.Combine(SentDir, "ServerLicense.log")));
		}

		[Fact]
		public void QuarterlyLicenceLogSendsThePeakOnceTheDateHasPassed() {
			Set(@"EQATEC\WSIMaxConcurrentUsers", 9);
			Set(@"EQATEC\WSIMaxNextLogDate", DateTime.Now.AddDays(-1));
			EQATECLog.WSILicenseLog(555);
			Assert.Empty(Tracked("ServerLicense")); // licence number not known yet
			EQATECLog.LicenseLog(7, 1234);
			Assert.Equal(new[] { "Feature 555.9" }, Tracked("ServerLicense"));

			// The peak is kept: after 3, 17 and 5 it is 17. Nothing more is sent, because the
			// first send moved the next log date ahead.
			EQATECLog.SetConcurrentUsers(7, 3);
			EQATECLog.SetConcurrentUsers(7, 17);
			EQATECLog.SetConcurrentUsers(7, 5);
			Assert.Equal(17, Settings()[@"EQATEC\WSIMaxConcurrentUsers"]);
			Assert.Single(Tracked("ServerLicense"));

			Set(@"EQATEC\WSIMaxNextLogDate", DateTime.Now.AddDays(-1));
			EQATECLog.WSILicenseLog(555);
			Assert.Equal(new[] { "Feature 555.9", "Feature 555.17" }, Tracked("ServerLicense"));
			// A send resets the peak to 0 and sets a next log date in the future.
			Assert.Equal(0, Settings()[@"EQATEC\WSIMaxConcurrentUsers"]);
			Assert.True((DateTime) Settings()[@"EQATEC\WSIMaxNextLogDate"] > DateTime.Now);
		}

		[Fact]
		public void ExceptionSystemInfoAndInstanceCallsAreSent() {
			EQATECLog.ExceptionLogEx(new InvalidOperationException("Disk full"), "Saving {0}", 3);
			EQATECLog.SystemInfLog(7);
			using ( EQATECLog log = new EQATECLog(DataCollectorType.Generic, null, null) ) {
				log.FeatureValueLog(DataCollectorFeatureLog.OpenECG, 42);
				log.FeatureLogStart(DataCollectorFeatureLog.ActionTestGo);
				log.FeatureLogStop(DataCollectorFeatureLog.ActionTestGo);
				log.ExceptionLog(new Exception("Boom"));
			}
			Assert.Equal(new[] { "Exception System.InvalidOperationException: Disk full (Saving 3)", "FeatureValue OpenECG = 42",
				"FeatureStart ActionTestGo", "FeatureStop ActionTestGo", "Exception System.Exception: Boom" }, Tracked());
			// There is one start line for each static call and one for the instance: 2 + 1 = 3.
			Assert.Equal(3, File.ReadLines(Path.Combine(SentDir, "Generic.log")).Count(line => line.Contains("\tStart\t")));
		}

		[Fact]
		public void DisabledLoggingTakesEffectInTheNextProcess() {
			EQATECLog.EnableLogging(false);
			// The switch does not change this process.
			Assert.True(EQATECLog.LegalToLog(7));
			// A fresh AppDomain loads EQATECLog's static state again, so it stands for the next
			// process. CreateDomain needs .NET Framework or Mono.
			AppDomain next = AppDomain.CreateDomain("next", null, AppDomain.CurrentDomain.SetupInformation);
			try {
				// DoCallBack takes a static method, so the result comes back through SetData.
				next.DoCallBack(LogInThisDomain);
				Assert.False((bool) next.GetData("legal"));
			} finally {
				AppDomain.Unload(next);
			}
			// Neither domain sent anything.
			Assert.Empty(Tracked());
		}

		static void LogInThisDomain() {
			EQATECLog.NoahGUILog(DataCollectorFeatureLog.OpenECG);
			AppDomain.CurrentDomain.SetData("legal", EQATECLog.LegalToLog(7));
		}

		[Fact]
		public void LogsWaitMoreThanThirtyDays() {
			// 29.9 and 30.1 days fall on either side of the 30-day wait, so only user 2 is sent.
			Set("LastLogTime.Login.UserLevel_Level1.1", DateTime.Now.AddDays(-29.9));
			Set("LastLogTime.Login.UserLevel_Level1.2", DateTime.Now.AddDays(-30.1));
			EQATECLog.NoahGUILog(DataCollectorFeatureLog.UserLevel_Level1, 1);
			EQATECLog.NoahGUILog(DataCollectorFeatureLog.UserLevel_Level1, 2);

			EQATECLog.LicenseLog(7, 1234);
			Set(@"EQATEC\OpenECGLastDateTime", DateTime.Now.AddDays(-29.9));
			Set(@"EQATEC\OpenAgePaceLastDateTime", DateTime.Now.AddDays(-30.1));
			EQATECLog.GenericServerLog(DataCollectorFeatureLog.OpenECG);
			EQATECLog.GenericServerLog(DataCollectorFeatureLog.OpenAgePace);
			// One period for the whole LogService group.
			EQATECLog.GenericServerLog(DataCollectorFeatureLog.LogService_GetPatients);
			EQATECLog.GenericServerLog(DataCollectorFeatureLog.LogService_SavePatient);
			Assert.Equal(new[] { "Feature Login.UserLevel_Level1.2", "Feature OpenAgePace", "Feature LogService.GetPatients" }, Tracked());
		}

		[Theory]
		[InlineData("2024-03-31", "2024-04-01")]
		[InlineData("2024-04-01", "2024-07-01")]
		[InlineData("2024-09-30", "2024-10-01")]
		[InlineData("2024-12-31", "2025-01-01")]
		public void NextLogDateIsTheNextQuarterStart(string day, string next) {
			MethodInfo m = typeof(EQATECLog).GetMethod("GetNextLogDate", BindingFlags.NonPublic | BindingFlags.Static);
			// AddHours(13) shows that the time of day is dropped. A quarter's first day maps to
			// the next quarter: 2024-04-01 gives 2024-07-01.
			Assert.Equal(DateTime.Parse(next), m.Invoke(null, new object[] { DateTime.Parse(day).AddHours(13) }));
		}

		[Theory]
		[InlineData(1, false)]
		[InlineData(2, true)]
		public void SettingsFileIsMigratedFromOlderVersions(int version, bool oldKeyStays) {
			// Version 1 files lose WSILicenseNo and version 2 files keep it. Both end at version
			// 3, and the old ServerLicense folder is removed.
			Set(@"EQATEC\Version", version);
			Set(@"EQATEC\WSILicenseNo", 55);
			Directory.CreateDirectory(Path.Combine(LoggingDir, "ServerLicense"));
			EQATECLog.EnableLogging(true);
			Assert.Equal(3, Settings()[@"EQATEC\Version"]);
			Assert.Equal(oldKeyStays, Settings().KeyExists(@"EQATEC\WSILicenseNo"));
			Assert.False(Directory.Exists(Path.Combine(LoggingDir, "ServerLicense")));
		}

		[Fact]
		public void LicenceTypesTenAndTwelveAreNeverLogged() {
			foreach ( long type in new long[] { 10, 12 } ) {
				Assert.False(EQATECLog.LegalToLog(type));
				EQATECLog.LicenseLog(type, 1234);
				EQATECLog.Noah4ErrorLog(type, 50003);
				EQATECLog.SystemInfLog(type);
			}
			// For these types nothing is sent, so the folder is never created.
			Assert.False(Directory.Exists(SentDir));
		}
	}
}
