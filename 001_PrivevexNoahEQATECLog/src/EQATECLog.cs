/*
 * Records product usage through an EQATEC analytics monitor. It records features, timed features,
 * numeric values and exceptions, plus rate-limited login, server-feature and license-usage
 * records. Instance methods forward to one monitor built for a DataCollectorType. Static helpers
 * take a machine-wide named mutex for up to ten seconds, build a short-lived EQATECLog, log
 * through it and dispose it. Persistent state lives in a shared XML settings file that is migrated
 * to RepositoryVersion every time it is opened: the installation GUID, last-log timestamps, the
 * quarterly peak of concurrent users and the logging switch. In-process license state is guarded
 * by LicenseLocker, and server features and the quarterly WSI record wait until LicenseLog
 * supplies the license number and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EQATEC.Analytics.Monitor;
using log4net;
using Privevex.Utility;
using PRIVEVEX.Noah.CommonUtil;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Privevex.Noah.EQATECLog {
	//Types of data collectors
	public enum DataCollectorType {
		/// <summary>
		/// The member name is passed to the monitor storage as its name, so each collector type
		/// keeps separate storage under the shared Eqatec folder. ServerLicense also switches to
		/// LicenseProductKey and uses the caller's installation ID. The static helpers here use
		/// only Generic and ServerLicense.
		/// </summary>
		Generic,
		ServerLicense,
		Server,
		BusinessGUI,
		PatientGUI,
	};

	/// <summary>
	/// Namnet på enum  DataCollectorFeatureLog får inte ändras - Ta inte bort noder från enumat - sätt bara DEPRICATED efter
	/// Lägg till nya noder på slutet av enum med nummer som inte finns. 
	/// I övrigt får inte numret på en node ändras och de får inte användas igen. 
	/// 
	/// Namnet på ett interface i enumat ska varar följt av understräck   _<interfacekod>    en siffra i eqatec betyder version r som underliggande<number>  ersatta med  _  
	/// </summary>
	public enum DataCollectorFeatureLog { //Observera olika behörighet på metoder
		/// <summary>
		/// Names reach the monitor with every underscore turned into a dot, so OpenAerosol_3
		/// becomes OpenAerosol.3. MakeKey cuts a name at its first underscore, so the text before
		/// an underscore matters for rate limiting.
		/// </summary>
		CreateNewPatient = 0,												
		ChangePatient = 1,
		UpdateTouchedPatients = 2,
		OpenSpirometryTest = 3,
		OpenSpirometryReport = 4,
		OpenFysmareTest = 5,
		OpenFysmareReport = 6,
		OpenOstControl = 7,
		OpenOstMeasure = 8,
		OpenOstReport = 9,
		OpenFORCTest = 10,
		OpenFORCReport = 11,
		OpenStress = 12,
		OpenBicycle = 13,
		OpenWorkLoad = 14,
		OpenCalibration = 15,
		OpenECG = 16,
		OpenAgePace = 17,
		OpenWalkTest = 18,
		OpenTestMedAhc = 19,
		OpenTestMedOxygen = 20,
		OpenSpirometryOrder = 21,
		OpenWalkTestOrder = 22,
		OpenErgospirometry = 23,
		OpenErgospirometryReport = 24,
		OpenErgospirometryReportFull = 25,
		OpenErgoECG = 26,
		AlterUser = 27,
		AlterCalibrationLevel = 28,
		OpenGetPatient = 29,
		SetAdvancedInfo = 30,
		ActionCollection = 31,
		ActionStop = 32,
		ActionStart = 33,
		ActionMaxStop = 34,
		ActionMaxStart = 35,
		ActionMaxMore = 36,
		ActionAbort = 37,
		ActionSetMax = 38,
		ActionQualityCheck = 39,
		ActionLactateChange = 40,
		ActionSaveResult = 41,
		ActionPredictMax = 42,
		ActionReRun = 43,
		ActionReRunUpdate = 44,
		ActionSetDevice = 45,
		ActionResetParameters = 46,
		ActionSetParameters = 47,
		ActionSetWarmUp = 48,
		ActionSetGraphs = 49,
		ActionNextPage = 50,
		ActionBackToECG = 51,
		ActionTestGo = 52,
		ActionToLower = 53,
		ActionToRaise = 54,
		ActionSetLevel = 55,
		ActionGeneratePerformanceReport = 56,
		ActionGenerateModifiedEchaReport = 57,
		OpenMedRoom = 58,
		OpenOxygenDesat = 59,
		RecallStress = 60,
		OpenAerosol_3 = 61,
		OpenCuffPressure = 62,
		CuffSession = 63,
		TimeOutChange = 64,

		// Varje logservice-access ska loggas (för räkning av webbservice-användning)
		LogService_SetWSILicenseToUse = 65,
		LogService_Login              = 66,
		LogService_GetPatients        = 67,
		LogService_SavePatient        = 68,
		LogService_GetTestReports     = 69,
		LogService_SaveTestSession    = 70,
		LogService_GetSettings        = 71,
		LogService_SaveSettings       = 72,
		LogService_GetLicenseEx       = 73,
		LogService_GetLicense         = 74,
		LogService_GetMaxLicenseNo    = 75,
		LogService_GetCredit          = 76,
		LogService_UpdateCredit       = 77,
		LogService_GetManufacturers   = 78,
		LogService_GetEquipment       = 79,
		LogService_SaveEquipment      = 80,
		LogService_NotifyGetVisitor   = 81,
		LogService_CreateVisitor      = 82,
		LogService_GetVisitor         = 83,
		LogService_GetVisitors        = 84,
		LogService_GetCalibration     = 85,

		OpenOstTest = 86,

		/// <summary>
		/// Loggas när login görs i Noah
		/// </summary>
		UserLevel_Administrator = 1001,
		/// <summary>
		/// Implicit numbering continues from 1001, giving Level1 the value 1002 and Level2 the
		/// value 1003. The members after them set explicit values again, so numbering resumes at 87
		/// without a collision.
		/// </summary>
		UserLevel_Level1,
		UserLevel_Level2,

		OpenSubMaxTest = 87,
		OpenSubMaxReport = 88,
		OpenTreadmill = 89,

		OpenAerosol_1 = 90,
		OpenAerosolCalibration = 91,

		OpenRoutine = 92,
		OpenMedCall = 93,

		LogService_GetAes = 94,
		LogService_GetAllAes = 95,
		LogService_SaveAe = 96,
		LogService_SaveAes = 97,

		LogService_GetAllSetups = 98,
		LogService_GetSetup = 99,
		LogService_SaveSetup = 100,

		OpenArcInst = 101,

		LogService_GetUpdater = 102,
		OpenGas = 103,
		OpenGasCalibration = 104,

		OpenFORCSmart = 105,
		OpenQRSmart = 106,

		OpenTestMedLowOxygen = 107,

		OpenAerosol = 108,
		OpenStimulation = 109,
		OpenIntBreathing = 110,
		OpenAerosolReport = 111,

		/// <summary>
		/// Logged by Noah4ErrorLog with the error number appended, for example Noah4Error.50003.
		/// </summary>
		Noah4Error = 112,

		LogService_GetLicenseEx2 = 113,

		OpenAE5 = 114,
		OpenCE5 = 115,

		LogService_LoginEx = 116,

		OpenNab = 117,
		OpenSelect = 118,
		OpenPerfectFlowSetup = 119,
	}

	/// <summary>
	/// An instance owns one started monitor from construction until Dispose. The static members
	/// share process-wide state and wrap that instance lifecycle for one-shot logging.
	/// </summary>
	public class EQATECLog : IDisposable {
		/// <summary>
		/// Minimum age in days of a stored timestamp before logging again. UpdateLogTime refuses at
		/// exactly 30 days while FeatureServerLog accepts, because one tests &lt;= and the other
		/// &gt;=.
		/// </summary>
		const int DaysBetweenLogs = 30;
		/// <summary>
		/// The Global\ prefix puts the mutex in the machine-wide namespace, so processes in
		/// different sessions serialize on it. Every static helper that creates a monitor waits on
		/// it.
		/// </summary>
		static readonly string MutexName = @"Global\PRIVEVEX_NOAH_EQATEC_GlobalLock";

		static readonly string ProductKey = "YOUR_EQATEC_PRODUCT_KEY";
		static readonly string LicenseProductKey = "YOUR_EQATEC_LICENSE_PRODUCT_KEY"; // DataCollectorType.ServerLicense

		/// <summary>
		/// Under common application data, so all users and processes on the machine read and write
		/// the same settings file.
		/// </summary>
		static readonly string SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"PRIVEVEX\Noah\ConfigFiles");
		static readonly string SettingsFilePath = Path.Combine(SettingsPath, @"LoggingSettings.xml");
		/// <summary>
		/// Handed to SettingsCollection. It is distinct from MutexName, so settings access and
		/// monitor logging are serialized separately.
		/// </summary>
		static readonly string SettingsMutexName = @"Global\PRIVEVEX_NOAH_EQATECStorage_GlobalLock";

		/// <summary>
		/// Current layout version of the settings file; UpdateRepositoryVersionNo migrates older
		/// files up to it.
		/// </summary>
		static int RepositoryVersion = 3;
		static readonly string Repository = "EQATEC";
		static readonly string VersionKey = Repository + @"\Version";
		static readonly string GUIDKey = Repository + @"\GUID";
		/// <summary>
		/// Same string as WSIMaxConcurrentUsersKeyOldVer1, so the version 1 migration step also
		/// clears this value.
		/// </summary>
		static readonly string WSIMaxConcurrentUsersKey = Repository + @"\WSIMaxConcurrentUsers";
		static readonly string WSINextLogDateKey = Repository + @"\WSIMaxNextLogDate";

		static readonly string LoggingEnabledKey = Repository + @"\LoggingEnabled";

		/// <summary>
		/// Layout version 1 keys, referenced only so the migration can delete them.
		/// </summary>
		static readonly string WSILastLogDateTimeKeyOldVer1 = Repository + @"\WSILastLogDateTime";
		static readonly string WSIMaxConcurrentUsersKeyOldVer1 = Repository + @"\WSIMaxConcurrentUsers";
		static readonly string WSILicenseNoKeyOldVer1 = Repository + @"\WSILicenseNo";

		/// <summary>
		/// Null when construction failed or after Dispose. Instance logging methods then fail
		/// inside their try and only write an error.
		/// </summary>
		IAnalyticsMonitor Monitor;
		/// <summary>
		/// Either the caller's value for ServerLicense, or the persisted GUID from
		/// GetInstallationID.
		/// </summary>
		string InstalationID = null;

		/// <summary>
		/// Read once by the static constructor. EnableLogging only writes the file, so a change
		/// takes effect when a later process or AppDomain runs the static constructor again.
		/// </summary>
		static bool LoggingEnabled = true;

		/// <summary>
		/// Set by LicenseLog. While it is 0, WSILicenseLog defers the quarterly record.
		/// </summary>
		static int NoahLicenseNo = 0; 
		/// <summary>
		/// 0 means the license type is not known yet, which makes GenericServerLog queue features
		/// instead of logging them.
		/// </summary>
		static long NoahLicenseType = 0; // Not yet set
		
		/// <summary>
		/// Set under LicenseLocker when a quarterly WSI record is due but NoahLicenseNo is still 0.
		/// LicenseLog writes that record and clears the flag.
		/// </summary>
		static Boolean MustCallLogWSILog = false; // När WSILogg skulle skrivas men inte livensnumret var känt

		/// <summary>
		/// Guards NoahLicenseNo, NoahLicenseType, MustCallLogWSILog and ServerFeatureLogs within
		/// this process; the named mutex covers other processes.
		/// </summary>
		static object LicenseLocker = new object();
		/// <summary>
		/// Features from GenericServerLog held until LicenseLog sets the type. Duplicates are kept,
		/// but each still passes the 30-day check in FeatureServerLog, so repeats inside that
		/// window log once.
		/// </summary>
		static List<DataCollectorFeatureLog> ServerFeatureLogs = new List<DataCollectorFeatureLog>();

		/// <summary>
		/// License type used by NoahGUILog and the one-argument Noah4ErrorLog; it passes
		/// LegalToLog.
		/// </summary>
		static readonly long NoahSystemLicence = 7;

		// Håller kvar värden för server-licenstypen under körning
		static int WSILicenseNo = 0;
		/// <summary>
		/// WSILicenseNo stays 0 until WSILicenseLog(int) runs, which blocks SetConcurrentUsers.
		/// WSIMaxConcurrentUsers is the peak this quarter, mirrored in WSIMaxConcurrentUsersKey and
		/// reset to 0 after each quarterly record.
		/// </summary>
		static int WSIMaxConcurrentUsers = 0;
		/// <summary>
		/// Left at DateTime.MinValue until WSILicenseLog(int) loads it, so TimeToMakeWSILog returns
		/// true before then.
		/// </summary>
		static DateTime WSINextLogDate;

		// använda av loginlogg
		static string[] LoginLogXMLPrefixKeys = { MakeLoginLogXMLKey(DataCollectorFeatureLog.UserLevel_Level1, null),
												  MakeLoginLogXMLKey(DataCollectorFeatureLog.UserLevel_Level2, null),
												  MakeLoginLogXMLKey(DataCollectorFeatureLog.UserLevel_Administrator, null) };

		/// <summary>
		/// Noah4ErrorLog forwards only these numbers; any other error number is dropped without a
		/// message.
		/// </summary>
		static readonly int[] Noah4ErrorsToLog = { 
													50003,
													50006,
													50126,
													50138,
													50140,
													50166,
													50175
												 };

		/// <summary>
		/// Static field initializers, including LoginLogXMLPrefixKeys, run before this body.
		/// Opening the collection here also runs the file migration once per process. If reading
		/// fails, the flag keeps its true default and the error is only logged.
		/// </summary>
		static EQATECLog() {
			#region Version handling

			try { 
				// A missing key is written as true and saved, so a fresh settings file starts with
				// logging on.
				LoggingEnabled = (bool) GetSetting(GetSettingsCollection(), LoggingEnabledKey, true);
			} catch ( Exception ) {
				l.log.ErrorFormat("EQATECLog.EQATECLog: Failed to retrieve key {0}", LoggingEnabledKey);
			}

			#endregion
		}

#region Settings file handling

		/// <summary>
		/// Changes only the in-memory collection; UpdateRepositoryVersionNo saves afterwards when a
		/// step ran.
		/// </summary>
		private static void RemoveKey(SettingsCollection sc, string Key) {
			if ( sc.KeyExists(Key) ) {
				sc.Remove(Key); 
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.RemoveKey: Key {0} removed", Key);
			} else { 
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.RemoveKey: Key {0} didn't exist (this is not an error)", Key);
			}
		}

		/// <summary>
		/// Deletes the folder under PRIVEVEX\Noah\Logging recursively. Failures are logged and
		/// swallowed, so one locked folder does not stop the remaining deletions.
		/// </summary>
		private static void RemoveDir(string Dir) {
			try { 
				string MyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format(@"PRIVEVEX{0}Noah{0}Logging{0}{1}", Path.DirectorySeparatorChar, Dir));

				if ( Directory.Exists(MyPath) ) { Directory.Delete(MyPath, true); if ( l.log.IsInfoEnabled ) l.log.InfoFormat("EQATECLog.RemoveDir: Directory {0} removed", MyPath); }
			} catch ( Exception e ) {
				l.log.ErrorFormat("EQATECLog.RemoveDir: Exception caught: {0}", e);
			}
		}

		/// <summary>
		/// The do-while runs each step from the stored version up to RepositoryVersion - 1. For a
		/// stored 1, case 1 deletes the old keys and Version becomes 2. Case 2 then deletes the old
		/// per-type folders, Version becomes 3, the loop ends and 3 is saved. A file without the
		/// key gets RepositoryVersion written by GetSetting, runs case 3 once and saves nothing
		/// more.
		/// </summary>
		private static void UpdateRepositoryVersionNo(SettingsCollection sc) {
			bool save = false;

			int Version = (int) GetSetting(sc, VersionKey, RepositoryVersion);

			do {
				switch (Version) {
				case 1:
					RemoveKey(sc, WSILastLogDateTimeKeyOldVer1);
					RemoveKey(sc, WSIMaxConcurrentUsersKeyOldVer1);
					RemoveKey(sc, WSILicenseNoKeyOldVer1);
					if ( l.log.IsInfoEnabled ) l.log.InfoFormat("EQATECLog.UpdateRepositoryVersionNo: Updated from version 1 to 2");
					save = true;
					break;
				case 2:
					RemoveDir("ServerLicense");
					RemoveDir("Server");
					RemoveDir("BusinessGUI");
					RemoveDir("PatientGUI");
					RemoveDir("Generic");
					if ( l.log.IsInfoEnabled ) l.log.InfoFormat("EQATECLog.UpdateRepositoryVersionNo: Updated from version 2 to 3");
					save = true;
					break;
				case 3:
					break;
				default:
					// A stored version above RepositoryVersion runs the loop once, ends here and
					// leaves the file unchanged.
					l.log.ErrorFormat("EQATECLog.UpdateRepositoryVersionNo: Internal error Version {0} is greater than RepositoryVersion {1}", Version, RepositoryVersion);
					break;
				}
				Version++;
			} while ( Version < RepositoryVersion );

			if ( save ) {
				// Written only after a migration step actually ran.
				sc[VersionKey] = RepositoryVersion;
				sc.Save(); 
			}
		}

		/// <summary>
		/// Each caller gets a freshly loaded collection with migration applied; nothing is cached
		/// between calls.
		/// </summary>
		private static SettingsCollection GetSettingsCollection() {
			SettingsCollection sc = new SettingsCollection(SettingsFilePath, SettingsMutexName);

			UpdateRepositoryVersionNo(sc);

			return sc;
		}


		/// <summary>
		/// Om inte Key finns skrivs DefaultValue till detta och returneras om inget Exception
		/// </summary>
		private static Object GetSetting(SettingsCollection sc, string Key, Object DefaultValue) {
			try {
				// A missing key is set and saved at once, so the default becomes persistent. Any
				// failure is logged and rethrown to the caller.
				if ( !sc.KeyExists(Key) ) SetSetting(sc, Key, DefaultValue, true);
				return sc[Key];
			} catch ( Exception ) {
				l.log.ErrorFormat("EQATECLog.GetSetting: Failed to get key {0}", Key);
				throw;
			}
		}

		/// <summary>
		/// With Save false the change stays in memory until someone calls Save.
		/// </summary>
		private static void SetSetting(SettingsCollection Settings, string Key, Object o, bool Save) {
			try {
				Settings[Key] = o;
				if ( Save ) Settings.Save();
			} catch ( Exception ) {
				l.log.ErrorFormat("EQATECLog.SetSetting: Failed to set key {0}, to value {1}", Key, o);
				throw;
			}
		}

		/// <summary>
		/// Returns the machine's persistent GUID, creating and saving a new one on first use. A
		/// null sc makes it open the settings file itself.
		/// </summary>
		private string GetInstallationID(SettingsCollection sc) {
			string Key = GUIDKey;

			if ( sc == null ) sc = GetSettingsCollection();
			if ( !sc.KeyExists(Key) ) 
				return (string) GetSetting(sc, GUIDKey, Guid.NewGuid().ToString() );  
			else
				return (string) sc[Key];
		}
			
#endregion

		/// <summary>
		/// Builds and starts a monitor without letting any exception escape. On failure the object
		/// still exists with Monitor null, and Dispose skips Stop.
		/// </summary>
		public EQATECLog(DataCollectorType dct, string installationID, SettingsCollection sc) {
			try { 
				string path = "";
				string ProductKey2;
				
				try { 
					if ( dct == DataCollectorType.ServerLicense ) {
						ProductKey2 = LicenseProductKey;
						// The caller's value, a license number string from the static helpers,
						// replaces the machine GUID. The settings file is not read on this path,
						// so sc may be null.
						InstalationID = installationID;
					} else {
						ProductKey2 = ProductKey;
						InstalationID = GetInstallationID(sc);	
					}
				} catch ( Exception e ) {
					l.log.ErrorFormat("EQATECLog.CTOR: Exception caucght: {0}", e);
					return;
				}

				// Skaffa version
				int Major, Minor, Revision, Build;
				string VersionStatus;

				Util.GetNoahVersion(out Major, out Minor, out Revision, out Build, out VersionStatus);

				IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(ProductKey2);

				// All collector types share this folder; the type name passed to CreateStorage
				// keeps their storage apart.
				path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format(@"PRIVEVEX{0}Noah{0}Logging{0}Eqatec", Path.DirectorySeparatorChar));
				settings.StorageInterface = AnalyticsMonitorFactory.CreateStorage(path, dct.ToString());
				
				// The reported version is built from the four numeric parts returned by
				// GetNoahVersion.
				settings.Version = new Version(Major, Minor, Revision, Build);

				Monitor = AnalyticsMonitorFactory.Create(settings);
				Monitor.SetInstallationInfo(InstalationID);

				// From here the monitor runs until Dispose calls Stop.
				Monitor.Start();
				if ( l.log.IsDebugEnabled ) { 
					string CookieId = Monitor.Status.CookieId;
					if ( CookieId == null || CookieId == "" ) CookieId = "<Cookie not set>";
					l.log.DebugFormat("EQATECLog.EQATECLog: Monitor started as {0} this generate one usage, InstallationID {1}, Cookie {2}", dct, InstalationID, CookieId);
				}

			} catch ( Exception e ) { 
				l.log.ErrorFormat("DataCollector.CTOR: Exception caught: {0}", e);
			}
		}

		/// <summary>
		/// Replaces every underscore, so LogService_GetLicenseEx2 becomes LogService.GetLicenseEx2.
		/// </summary>
		private string FeatureLogToString(DataCollectorFeatureLog fl) {
			return fl.ToString().Replace("_", ".");
		}

		/// <summary>
		/// Returns Logging\&lt;Dir&gt;\&lt;Dir&gt;.bin under common application data, creating the
		/// folder if needed.
		/// </summary>
		private string MakePath(string Dir) {
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format(@"PRIVEVEX{0}Noah{0}Logging{0}{1}", Path.DirectorySeparatorChar, Dir));
			if ( !Directory.Exists(path) ) Directory.CreateDirectory(path);
			return Path.Combine(path, Dir + @".bin");
		}

		public static Boolean IsLoginLog(DataCollectorFeatureLog fl) {
			if ( fl == DataCollectorFeatureLog.UserLevel_Administrator
				 || fl == DataCollectorFeatureLog.UserLevel_Level1
				 || fl == DataCollectorFeatureLog.UserLevel_Level2 )
				return true;
			else
				return false;
		}

		/// <summary>
		/// Like every instance logging method, this returns at once when logging is disabled and
		/// only logs a failure instead of throwing.
		/// </summary>
		public void FeatureLog(DataCollectorFeatureLog fl) {
			if ( !LoggingEnabled ) return;
			try {
				Monitor.TrackFeature(FeatureLogToString(fl));
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.FeatureLog: fl {0} logged", fl);
			} catch ( Exception e ) {
				l.log.ErrorFormat("DataCollector.FeatureLog: Exception caught: {0}", e);
			}
		}

		public void FeatureNumberLog(DataCollectorFeatureLog fl, long No) {
			if ( !LoggingEnabled ) return;
			try {
				// For example, Noah4Error with No 50003 gives Noah4Error.50003.
				string FeatureLog = FeatureLogToString(fl) + "." + No.ToString();
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.FeatureNumberLog: fl {0}, No {1}, FeatureLog {2}", fl, No, FeatureLog);
				Monitor.TrackFeature(FeatureLog);
			} catch ( Exception e ) {
				l.log.ErrorFormat("DataCollector.FeatureLog: Exception caught: {0}", e);
			}
		}

		/// <summary>
		/// Log is tracked exactly as given, without underscore conversion. LogText is only
		/// bracketed for the debug message and is not sent.
		/// </summary>
		public void FeatureStringLog(string Log, string LogText) {
			if ( !LoggingEnabled ) return;
			try {
				if ( LogText != null && LogText != "" ) LogText = "(" + LogText + ")";
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.FeatureStringLog: Log {0}, LogText {1}", Log, LogText?? "(null)");
				Monitor.TrackFeature(Log);
			} catch ( Exception e ) {
				l.log.ErrorFormat("DataCollector.FeatureLog: Exception caught: {0}", e);
			}
		}

		public void FeatureValueLog(DataCollectorFeatureLog fl, long Value) {
			if ( !LoggingEnabled ) return;
			try {
				Monitor.TrackFeatureValue(FeatureLogToString(fl), Value);
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.FeatureValueLog: fl {0}, Value {1}", fl, Value);
			} catch ( Exception e ) {
				l.log.ErrorFormat("DataCollector.FeatureLog: Exception caught: {0}", e);
			}
		}

		public void FeatureLogStart(DataCollectorFeatureLog fl) {
			if ( !LoggingEnabled ) return;
			try {
				Monitor.TrackFeatureStart(FeatureLogToString(fl));
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.FeatureLogStart: fl {0} logged", fl);
			} catch ( Exception e ) {
				l.log.ErrorFormat("DataCollector.FeatureLogStart: Exception caught: {0}", e);
			}
		}

		public void FeatureLogStop(DataCollectorFeatureLog fl) {
			if ( !LoggingEnabled ) return;
			try {
				Monitor.TrackFeatureStop(FeatureLogToString(fl));
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.FeatureLogStop: fl {0} logged", fl);
			} catch ( Exception e ) {
				l.log.ErrorFormat("DataCollector.FeatureLogStop: Exception caught: {0}", e);
			}
		}

		public void ExceptionLog(Exception e) {
			if ( !LoggingEnabled ) return;

			try {
				Monitor.TrackException(e);
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.ExceptionLog (1): Exception logged: {0}", e);
			} catch ( Exception e2 ) {
				l.log.ErrorFormat("DataCollector.ExceptionLog (1): Exception caught: {0}", e2);
			}
		}

		public void ExceptionLog(Exception e, string contextMessage) {
			if ( !LoggingEnabled ) return;

			try {
				Monitor.TrackException(e, contextMessage);
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.ExceptionLog (2): Exception logged: {0}, contextMessage {1}", e, contextMessage ?? "(null)");
			} catch ( Exception e2 ) {
				l.log.ErrorFormat("DataCollector.ExceptionLog (2): Exception caught: {0}", e2);
			}
		}

		public void ExceptionLog(Exception e, string contextMessage, params object[] args) {
			if ( !LoggingEnabled ) return;

			try {
				Monitor.TrackException(e, contextMessage, args);
				if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.ExceptionLog (3): Exception logged: {0}, contextMessage {1}", e, contextMessage ?? "(null)");
			} catch ( Exception e2 ) {
				l.log.ErrorFormat("DataCollector.ExceptionLog (3): Exception caught: {0}", e2);
			}
		}

		/// <summary>
		/// Grants full control to the world SID, so processes under any account can open and wait
		/// on the same named mutex. InitialOwned false means callers must call WaitOne themselves.
		/// </summary>
		public static Mutex MutexSessionIndepend(Boolean InitialOwned, string MutexName, out Boolean CreatedNew)
		{
			MutexSecurity Ms = new MutexSecurity();
			MutexAccessRule Mar = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
			Ms.AddAccessRule(Mar);
			return new Mutex(InitialOwned, MutexName, out CreatedNew, Ms);
		}

		/// <summary>
		/// Checks only LoggingEnabled, not a license type. If the mutex is not obtained within 10
		/// s, the exception is dropped without any message.
		/// </summary>
		public static void ExceptionLogEx(Exception e, string contextMessage, params object[] args) {
			// Lås mutex, vänta maks 10 sekunder
			// Skapa EQATECLog objekt, skriv loggningen och disposa

			if ( !LoggingEnabled ) return;

			Boolean LogItOk = false;
			Boolean OK;

			Mutex M = MutexSessionIndepend(false, MutexName, out OK);
			try { 
				if ( M.WaitOne(10000 /* 10 sek */) ) {
					LogItOk = true;
					EQATECLog EQCLog = new EQATECLog(DataCollectorType.Generic, null, null);
					EQCLog.ExceptionLog(e, contextMessage, args);
					EQCLog.Dispose();
				}
			} catch ( Exception e2 ) { 
				l.log.ErrorFormat("DataCollector.ExceptionLogEx: Exception caught: {0}", e2); 
			} finally {
				// ReleaseMutex runs only when WaitOne succeeded, because releasing an unowned
				// mutex throws. Close always runs.
				if ( LogItOk ) M.ReleaseMutex();
				M.Close();
			}
		}

		/// <summary>
		/// Only creates and disposes a Generic monitor under the mutex; no feature is tracked, so
		/// the record is whatever starting the monitor reports.
		/// </summary>
		public static void SystemInfLog(long LicenseType) {

			if ( !LegalToLog(LicenseType) ) return;

			Boolean OK;
			Boolean LogItOk = false;
			Mutex M = MutexSessionIndepend(false, MutexName, out OK);
			EQATECLog EQCLog = null;

			try { 
				if ( M.WaitOne(10000 /* 10 sek */) ) {
					LogItOk = true;
					EQCLog = new EQATECLog(DataCollectorType.Generic, null, null);
				}
			} catch ( Exception e ) { 
				l.log.ErrorFormat("DataCollector.SystemInfLog: Exception caught: {0}", e); 
			} finally {
				// Dispose runs before the release, so the monitor is stopped while the mutex is
				// still held.
				if ( EQCLog != null ) EQCLog.Dispose();
				if ( LogItOk ) M.ReleaseMutex();
				M.Close();
			}
		}


		/// <summary>
		/// Called when the local license becomes known. Under the mutex it writes any deferred WSI
		/// record and stores the license number and type. After the mutex is released it sends the
		/// queued server features.
		/// </summary>
		public static void LicenseLog(long licenseType, int licenseNo) {

			if ( !LegalToLog(licenseType) ) return;

			Boolean OK;
			Boolean LogItOk = false;
			Mutex M = MutexSessionIndepend(false, MutexName, out OK);
			EQATECLog EQCLog = null;
			
			bool Lock1Taken, Lock2Taken;
			
			try { 
				if ( M.WaitOne(10000 /* 10 sek */) ) {
					LogItOk = true;

					EQCLog = new EQATECLog(DataCollectorType.ServerLicense, licenseNo.ToString(), null);

					Lock1Taken = false;
					try { 
						System.Threading.Monitor.Enter(LicenseLocker, ref Lock1Taken); 
						
						// The deferred quarterly record uses this ServerLicense monitor together
						// with the WSILicenseNo and peak value held in memory.
						if ( MustCallLogWSILog ) WSILicenseLog(EQCLog, null);
						MustCallLogWSILog = false;

						// Licenslogging för "lokala" licenstyper
						NoahLicenseNo = licenseNo;
						NoahLicenseType = licenseType;

					} finally { 
						if ( Lock1Taken ) System.Threading.Monitor.Exit(LicenseLocker); 
					}
				}
			} catch ( Exception e ) { 
				l.log.ErrorFormat("DataCollector.LicenseLog: Exception caught: {0}", e); 
			} finally {
				if ( EQCLog != null ) EQCLog.Dispose();
				if ( LogItOk ) M.ReleaseMutex();
				M.Close();
			}

			// Logga serversidan av Featurer för lokal licens om det finns
			Lock2Taken = false;
			List<DataCollectorFeatureLog> QueuedLogs = null;
			// Queued server features are sent after the global mutex is released. Each
			// FeatureServerLog call takes that mutex itself, so the queue is taken under
			// LicenseLocker and sent after it is released, as GenericServerLog does.
			try { 
				System.Threading.Monitor.Enter(LicenseLocker, ref Lock2Taken);

				if ( ServerFeatureLogs != null && ServerFeatureLogs.Count > 0 ) {

					QueuedLogs = ServerFeatureLogs;

					ServerFeatureLogs = new List<DataCollectorFeatureLog>();
				}
			} finally {
				if ( Lock2Taken ) System.Threading.Monitor.Exit(LicenseLocker);
			}

			if ( QueuedLogs != null )
				foreach ( DataCollectorFeatureLog fl in QueuedLogs )
					FeatureServerLog(NoahLicenseType, fl);
		}

		/// <summary>
		/// No selects the dotted-number form: OpenGas with No 3 tracks OpenGas.3, and without No it
		/// tracks OpenGas.
		/// </summary>
		public static void GenericLog(long licenseType, DataCollectorFeatureLog fl, long? No = null) {

			if ( !LegalToLog(licenseType) ) return;

			Boolean OK;
			Boolean LogItOk = false;
			Mutex M = MutexSessionIndepend(false, MutexName, out OK);
			EQATECLog EQCLog = null;

			try { 
				if ( M.WaitOne(10000 /* 10 sek */) ) {
					LogItOk = true;
					EQCLog = new EQATECLog(DataCollectorType.Generic, null, null);
					if ( No == null ) 
						EQCLog.FeatureLog(fl);
					else
						EQCLog.FeatureNumberLog(fl, No.Value);
				}
			} catch ( Exception e ) { 
				l.log.ErrorFormat("EQATECLog.GenericLog: Exception caught: {0}", e); 
			} finally {
				if ( EQCLog != null ) EQCLog.Dispose();
				if ( LogItOk ) M.ReleaseMutex();
				M.Close();
			}
		}

		/// <summary>
		/// UserID null gives the prefix form kept in LoginLogXMLPrefixKeys, such as
		/// Login.UserLevel_Level1. With 17 it gives Login.UserLevel_Level1.17. The enum name keeps
		/// its underscore here.
		/// </summary>
		public static string MakeLoginLogXMLKey(DataCollectorFeatureLog fl, int ? UserID) {

			if ( !IsLoginLog(fl) ) {
				l.log.ErrorFormat("EQATECLog.MakeLoginLogXMLKey: Illegal value fl {0}", fl);
				throw new ArgumentException(string.Format("Illegal value fl {0}", fl));
			}

			return string.Format("Login.{0}{1}", fl, UserID == null ? "" : "." + UserID);
		}

		/// <summary>
		/// Timestamp key for MonthlyLog, for example LastLogTime.Login.UserLevel_Level1.17.
		/// </summary>
		static string MakeKeyFromString(string Log) {
			return "LastLogTime." + Log;
		}

		/// <summary>
		/// Plain substring test against the three level prefixes; true means LogMsg is a login
		/// record.
		/// </summary>
		static Boolean LogMsgContainsLoginLogXMLKey(string LogMsg) {

			for ( int i = 0; i < LoginLogXMLPrefixKeys.Length; i++ ) {
				if ( LogMsg.Contains(LoginLogXMLPrefixKeys[i]) ) return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true and saves the current time when LogMsg may be sent. A stored timestamp up
		/// to 30 days old returns false and changes nothing. A first login record for a user also
		/// deletes that user's timestamp for any other level.
		/// </summary>
		static Boolean UpdateLogTime(SettingsCollection sc, string LogMsg) {

			string Key = MakeKeyFromString(LogMsg);
			string Key2 = null;
			DateTime LastLogDateTime;

			if ( sc.KeyExists(Key) ) { 
				LastLogDateTime = (DateTime) sc[Key];

				if ( DateTime.Now.Subtract(LastLogDateTime).TotalDays <= DaysBetweenLogs ) 
					return false; // Not a legal time to log yet

			} else {
				
				// Leta i LogMsg efter behörighetsnummer, detta ska finnas i dom senare
				// substringen i den oskrivbara nodnamnet. Finns ingen sådan nod ska ingen makulering göras
				if ( LogMsgContainsLoginLogXMLKey(LogMsg) ) {
					// The key LastLogTime.Login.UserLevel_Level1.17 splits into four parts. The
					// search then looks for a stored key that starts with LastLogTime.Login. and
					// ends with .17, which is the same user at any level.
					string[] parts = Key.Split('.');

					if ( parts.Length != 4 ) {
						l.log.ErrorFormat("EQATECLog.UpdateLogTime: LogMsg {0} has the wrong format", LogMsg);
						return false;
					}

					string LookKey = parts[0] + "." + parts[1] + ".";
					string LookKey2 = "." + parts[3];

					// Leta i XML efter behörighetsnummer, detta ska finnas i dom senare
					// substringen i din oskrivbara nod och i noden där du letar.
					// Finns ingen sådan nod ska ingen makulering göras

					Dictionary<string, object> KeyValuePairs = sc.EnumerateKeys("\\");

					foreach ( KeyValuePair<string, object> KeyValuePair in KeyValuePairs ) {
						if ( KeyValuePair.Key.StartsWith(LookKey) && KeyValuePair.Key.EndsWith(LookKey2) ) {
							Key2 = KeyValuePair.Key;
							break;
						}
					}
				}
			}

			// With the other level's timestamp removed, a user who changes level is logged at
			// once, and changing back logs again because that key is gone too.
			if ( Key2 != null ) sc.Remove(Key2);

			sc[Key] = DateTime.Now;
			sc.Save();
			return true;
		}

		/// <summary>
		/// Ger en log som uppdateras med full datum en gång per månad
		/// </summary>
		public static void MonthlyLog(long licenseType, string LogMsg, EQATECLog ELog = null) {

			// Sends LogMsg at most once per 30 days, using the timestamp kept by UpdateLogTime
			// inside the settings file.
			if ( !LegalToLog(licenseType) ) return;

			Boolean LogGoOn = false;
			Boolean OK;
			Boolean LogItOk = false;
			// A caller-supplied ELog is used but never disposed here; only one created here is
			// disposed.
			Boolean TempDisposeOfEQATECLog = ELog == null;

			Mutex M = MutexSessionIndepend(false, MutexName, out OK);
		
			try { 
				if ( M.WaitOne(10000 /* 10 sek */) ) {
					LogItOk = true;
					SettingsCollection sc = GetSettingsCollection();

					// The timestamp is saved before the feature is tracked, so a tracking failure
					// still counts as logged for the next 30 days.
					if ( LogGoOn = UpdateLogTime(sc, LogMsg) == true ) { 
						if ( TempDisposeOfEQATECLog ) 
							ELog = new EQATECLog(DataCollectorType.Generic, null, sc);

						ELog.FeatureStringLog(LogMsg, null);
					}
				}
			} catch ( Exception e ) { 
				l.log.ErrorFormat("DataCollector.GenericLog: Exception caught: {0}", e); 
			} finally {
				if ( TempDisposeOfEQATECLog && ELog != null ) ELog.Dispose();
				if ( LogItOk ) M.ReleaseMutex();
				M.Close();
			}

		}

		// Metoden ger en Nyckel till en nod för den angivna fl
		private static string MakeKey(DataCollectorFeatureLog fl) {

			// Names with an underscore keep only the part before it and get no Repository prefix.
			// LogService_Login gives LogServiceLastDateTime, shared by every LogService_ member.
			// OpenGas gives EQATEC\OpenGasLastDateTime.
			string Key = fl.ToString();
			int i = Key.IndexOf("_");
			
			if ( i != -1 ) {
				return Key.Remove(i) + "LastDateTime";
			} else {
				return Repository + @"\" + Key + @"LastDateTime";
			}
		}

		/// <summary>
		/// Tracks fl at most once per 30 days per MakeKey key, using a stored timestamp.
		/// </summary>
		private static void FeatureServerLog(long LicenseType, DataCollectorFeatureLog fl) {

			if ( !LegalToLog(LicenseType) ) return;

			string Key = MakeKey(fl);

			DateTime LastLogDateTime;
			Boolean OK;
			Boolean LogItOk = false;

			Mutex M = MutexSessionIndepend(false, MutexName, out OK);
			EQATECLog EQCLog = null;

			try { 
				if ( M.WaitOne(10000 /* 10 sek */) ) {
					LogItOk = true;
					SettingsCollection sc = GetSettingsCollection();
					// A missing key is stored as DateTime.MinValue, so the first call for a key
					// always logs.
					LastLogDateTime = (DateTime) GetSetting(sc, Key, DateTime.MinValue);
				
					if ( DateTime.Now.Subtract(LastLogDateTime).TotalDays >= DaysBetweenLogs ) {
						EQCLog = new EQATECLog(DataCollectorType.Generic, null, sc);
						EQCLog.FeatureLog(fl);
						// The timestamp is written only after tracking, while the mutex is still
						// held.
						SetSetting(sc, Key, DateTime.Now, true);
					}
				}
			} catch ( Exception e ) { 
				l.log.ErrorFormat("DataCollector.FeatureServerLog: Exception caught: {0}", e); 
			} finally {
				if ( EQCLog != null ) EQCLog.Dispose();
				if ( LogItOk ) M.ReleaseMutex();
				M.Close();
			}
		}

		/// <summary>
		/// Queues fl while the license type is unknown; otherwise logs it through FeatureServerLog
		/// with the known type.
		/// </summary>
		public static void GenericServerLog(DataCollectorFeatureLog fl) {
			if ( !LoggingEnabled ) return;

			bool lockTaken = false;
			try {
				System.Threading.Monitor.Enter(LicenseLocker, ref lockTaken);
				
				// Om inte vi vet det aktuella lokala licenstypsnumret ska detta lagras till dess loggningen ska göras
				if ( NoahLicenseType == 0 ) { 
					ServerFeatureLogs.Add(fl);
					return; 
				}
			
			} finally {
				if ( lockTaken ) System.Threading.Monitor.Exit(LicenseLocker);
			}

			// Called after LicenseLocker is released, because FeatureServerLog waits on the global
			// mutex.
			FeatureServerLog(NoahLicenseType, fl);
		}

		/// <summary>
		/// Returns midnight on the first day of the next calendar quarter. Month 2 gives month 4 of
		/// the same year, and month 11 gives month 1 of the following year.
		/// </summary>
		private static  DateTime GetNextLogDate(DateTime dt) {

			int StartMonth;
			if ( dt.Month >= 1 && dt.Month <= 3 ) StartMonth = 4; else if ( dt.Month >= 4 && dt.Month <= 6 ) StartMonth = 7; else if ( dt.Month >= 7 && dt.Month <= 9 ) StartMonth = 10; else StartMonth = 1;

			int StartYear = StartMonth == 1 ? dt.Year + 1  : dt.Year;

			return new DateTime(StartYear, StartMonth, 1, 0, 0, 0, 0);
		}

		/// <summary>
		/// Callers hold both the mutex and LicenseLocker. A null sc is opened here.
		/// </summary>
		private static void WSILicenseLog(EQATECLog dc, SettingsCollection sc) {
			// Skriver WSILicenseNo.WSIMaxConcurrentUsers till log

			if ( sc == null ) sc = GetSettingsCollection();

			// License 42 with a peak of 5 tracks 42.5.
			dc.FeatureStringLog(WSILicenseNo.ToString() + "." + WSIMaxConcurrentUsers.ToString(), "WSILicenseLog");

			// The next due date moves to the start of the next quarter and the peak restarts at 0;
			// both are saved.
			sc[WSINextLogDateKey] = WSINextLogDate = GetNextLogDate(DateTime.Now);
			sc[WSIMaxConcurrentUsersKey] = WSIMaxConcurrentUsers = 0;
			sc.Save();
		}

		/// <summary>
		/// Strictly after, so at exactly the stored moment the record is not yet due.
		/// </summary>
		private static Boolean TimeToMakeWSILog() {
			
			return DateTime.Now > WSINextLogDate;
		}

		/// <summary>
		/// Writes the quarterly WSI record when due. If NoahLicenseNo is unknown it sets
		/// MustCallLogWSILog so LicenseLog writes the record later.
		/// </summary>
		private static void WSILicenseLog(SettingsCollection sc) {
			Boolean OK;
			Boolean LogItOk = false;
			Mutex M = MutexSessionIndepend(false, MutexName, out OK);
			EQATECLog EQCLog = null;
			bool lockTaken = false;

			try { 
				if ( M.WaitOne(10000 /* 10 sek */) ) {
					LogItOk = true;
					
					try { 
						System.Threading.Monitor.Enter(LicenseLocker, ref lockTaken);

						// Om inte vi vet det aktuella lokala licenstypsnumret ska logningen senareläggas av WSIMaxConcurrentUsers endast uppdateras med högreantal
						if ( TimeToMakeWSILog() ) { 
							if ( NoahLicenseNo != 0 ) {
								
								// Make the WSI log
								EQCLog = new EQATECLog(DataCollectorType.ServerLicense, NoahLicenseNo.ToString(), sc);
								// sc is null when SetConcurrentUsers saw no new peak, so the file
								// is opened only here.
								if ( sc == null ) sc = GetSettingsCollection();
								WSILicenseLog(EQCLog, sc);

							} else {
								MustCallLogWSILog = true; // Da ska logningen göras när NoahLicenseNo vet det
							}
						}
					} finally {  
						if ( lockTaken ) System.Threading.Monitor.Exit(LicenseLocker);
					}
				}
			} catch ( Exception e ) { 
				// Clearing the number makes SetConcurrentUsers return early until
				// WSILicenseLog(int) supplies a number again.
				WSILicenseNo = 0;
				l.log.ErrorFormat("EQATECLog.WSILicenseLog: Exception caught: {0}", e);
			} finally {
				if ( EQCLog != null ) EQCLog.Dispose();
				if ( LogItOk ) M.ReleaseMutex();
				M.Close();
			}
		}

		// Metoden ska anropas varje gång ett nytt licensnr anges från ServerKomm som ett globalt statiskt
		
		public static void WSILicenseLog(int WSILicenseNumber) {

			if ( !LoggingEnabled ) return;

			if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.WSILicenseLog: WSILicenseNumber {0}", WSILicenseNumber);

			// Stored without the mutex or LicenseLocker, before the settings are read.
			WSILicenseNo = WSILicenseNumber;

			// Läs settingsfilen

			SettingsCollection sc = GetSettingsCollection();

			// Om den inte finns ska loggning inte göras innan ny låddag är passerad
			Boolean NextLogKeyExists = sc.KeyExists(WSINextLogDateKey);

            // The key's existence was captured first because GetSetting writes missing defaults.
            // On the first call the next quarter start is stored and no record is made until a
            // later call after that date.
            WSIMaxConcurrentUsers = (int)GetSetting( sc, WSIMaxConcurrentUsersKey, 0 );
            WSINextLogDate = (DateTime)GetSetting(sc, WSINextLogDateKey, GetNextLogDate(DateTime.Now));

			// Skriv evt ut loggning av WSILicenseNumber om tid för 3-månadersgräns passerats
			if ( NextLogKeyExists && TimeToMakeWSILog() ) WSILicenseLog(sc);
		}

		// Metoden ska anropas varje gång AllowNewUser anropas i LogTime
		// NoahConcurrentUsers är antalet samtidiga aktiva sessioner som det ska ske eventuell uppdatering med

		public static void SetConcurrentUsers(long NoahLicenseType, int NoahConcurrentUsers) {

			// The parameter NoahLicenseType hides the static field of the same name; only the
			// argument is checked.
			if ( !LoggingEnabled ) return;

			// Finns inget licensnr vet vi inte vad vi ska skriva
			// Har vi inte rätt licensnr vill vi inte logga något

			if ( WSILicenseNo <= 0 || !LegalToLog(NoahLicenseType) ) return;

			if ( l.log.IsDebugEnabled ) l.log.DebugFormat("EQATECLog.SetConcurrentUsers: NoahConcurrentUsers {0}, WSIMaxConcurrentUsers {1}", NoahConcurrentUsers, WSIMaxConcurrentUsers);

			SettingsCollection sc = null;

			// Spara i filen om det blev ökning
			if ( NoahConcurrentUsers > WSIMaxConcurrentUsers ) {
				// Only a new peak is saved. With a stored peak of 3, a call with 5 saves 5, and a
				// later call with 4 saves nothing.
				sc = GetSettingsCollection();
				sc[WSIMaxConcurrentUsersKey] = WSIMaxConcurrentUsers = NoahConcurrentUsers;
				sc.Save();
			}

			// Skriv evt ut loggning av WSILicenseNumber om tid för 3-månadersgräns passerats
			if ( TimeToMakeWSILog() ) WSILicenseLog(sc);
		}

		// Vissa licenstyper ska ej loggas

		public static Boolean LegalToLog(long LicenseType) {

			// Types 10 and 12 are never logged, whatever the switch says.
			return LoggingEnabled
				   && LicenseType != 10
				   && LicenseType != 12;
		}

		/// <summary>
		/// Writes and saves the switch. The in-memory flag is not changed.
		/// </summary>
		public static void EnableLogging(bool Enable) {
			SetSetting(GetSettingsCollection(), LoggingEnabledKey, Enable, true);
		}

		// Loggning direkt från NoahGUI

		public static void NoahGUILog(DataCollectorFeatureLog fl, int? UserID = null) {

			// Login levels need a UserID and go through MonthlyLog; every other feature goes
			// through GenericLog.
			if ( IsLoginLog(fl) ) {

				if ( UserID == null ) {
					l.log.ErrorFormat("EQATECLog.NoahGUILog: No logging, UserID is null ");
					return;
				}

				string Log = MakeLoginLogXMLKey(fl, UserID);

				int i = Log.LastIndexOf('.');
				if ( i == -1 ) {
					l.log.ErrorFormat("EQATECLog.NoahGUILog: XML key {0}", Log);
					return;
				}

				// Each user and level is reported at most once per 30 days, and immediately after
				// a level change.
				MonthlyLog(NoahSystemLicence, Log);

			} else {

				// Tracked on every call, with no rate limit.
				GenericLog(NoahSystemLicence, fl);
			}
		}

		// Specielln datacollector för fel som genereras av Noah 4

		public static void Noah4ErrorLog(int Noah4ErrorNo) {
			Noah4ErrorLog(NoahSystemLicence, Noah4ErrorNo);
		}

		public static void Noah4ErrorLog(long LicenseType, int Noah4ErrorNo) {
			// Forwards only listed numbers as Noah4Error.<number>, and only if LicenseType passes
			// LegalToLog.
			if ( Noah4ErrorsToLog.Contains(Noah4ErrorNo) )
				GenericLog(LicenseType, DataCollectorFeatureLog.Noah4Error, Noah4ErrorNo);
		}

		#region IDisposable Members
		/// <summary>
		/// Set in Dispose's finally block, so Stop is attempted at most once.
		/// </summary>
		bool Disposed = false;

		/// <summary>
		/// Finalizer path for instances that were never disposed; it stops the monitor the same
		/// way.
		/// </summary>
		~EQATECLog() {
			Dispose();
		}

		/// <summary>
		/// Stops the monitor on the first call; later calls only suppress finalization. Monitor is
		/// set to null in finally even when Stop throws.
		/// </summary>
		public void Dispose() {
			try { 
				if ( !Disposed ) { 
					if ( Monitor != null ) {
						Monitor.Stop();
					}
				}
				GC.SuppressFinalize(this); 
			} catch ( Exception e ) { 
				l.log.ErrorFormat("DataCollector.Dispose: Exception caught: {0}", e); 
			} finally {
				Disposed = true;
				Monitor = null;
			}
		}

		#endregion
	}
}
