using System;
using System.IO;
using System.Linq;
using Privevex.Noah.EQATECLog;

namespace AnalyticsExample {
	/// <summary>
	/// Makes the EQATECLog calls given on the command line, in order and in one process, each as
	/// name:arg:arg (see Usage). What the monitor would send lands in the stand-in's files under
	/// CommonApplicationData\PRIVEVEX\Noah\Logging\Eqatec, the settings in LoggingSettings.xml.
	/// </summary>
	static class Program {
		const string Usage = @"usage: AnalyticsExample.exe call [call ...], each call one of
  gui:<feature>                   NoahGUILog(feature)
  login:<UserLevel_x>[:<userId>]  NoahGUILog(level, userId)
  error:<errorNo>[:<licenceType>] Noah4ErrorLog
  server:<feature>                GenericServerLog
  licence:<licenceType>:<licenceNo> LicenseLog
  wsi:<licenceNo>                 WSILicenseLog
  users:<licenceType>:<count>     SetConcurrentUsers
  exception:<message>[:<context>[:<arg>...]] ExceptionLogEx
  sysinfo:<licenceType>           SystemInfLog
  enable:<true|false>             EnableLogging
  legal:<licenceType>             prints LegalToLog
  value:<feature>:<value>  start:<feature>  stop:<feature>  instance-exception:<message>
                                  instance calls on one EQATECLog(Generic) of this run";

		static EQATECLog Instance;

		static int Main(string[] args) {
			// Gives log4net a console appender, so the library's own log lines show.
			log4net.Config.BasicConfigurator.Configure();
			if ( args.Length == 0 ) { Console.Error.WriteLine(Usage); return 1; }
			foreach ( string arg in args ) {
				// Splits on every colon, so exception:a:b gives message a and context b.
				string[] a = arg.Split(':');
				// A missing part, a bad number or an unknown enum name ends the run with exit code
				// 1. Calls made before it have already gone out.
				try {
					if ( !Call(a) ) { Console.Error.WriteLine("unknown call {0}\n{1}", arg, Usage); return 1; }
				} catch ( Exception e ) when ( e is IndexOutOfRangeException || e is FormatException || e is ArgumentException ) {
					Console.Error.WriteLine("bad call {0}: {1}\n{2}", arg, e.Message, Usage);
					return 1;
				}
			}
			// An instance exists only if an instance call made one. It is disposed after all
			// calls, so those calls share it.
			if ( Instance != null ) Instance.Dispose();

			string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			Console.WriteLine("Stand-in monitor output: {0}", Path.Combine(common, "PRIVEVEX", "Noah", "Logging", "Eqatec"));
			Console.WriteLine("Settings file: {0}", Path.Combine(common, "PRIVEVEX", "Noah", "ConfigFiles", "LoggingSettings.xml"));
			return 0;
		}

		static bool Call(string[] a) {
			switch ( a[0] ) {
			case "gui": EQATECLog.NoahGUILog(Feature(a[1])); break;
			// Without a user id, null is passed, not 0.
			case "login": EQATECLog.NoahGUILog(Feature(a[1]), a.Length > 2 ? int.Parse(a[2]) : (int?) null); break;
			case "error":
				// The argument order flips: error:5:2 calls Noah4ErrorLog(2, 5), with the licence
				// type first.
				if ( a.Length > 2 ) EQATECLog.Noah4ErrorLog(long.Parse(a[2]), int.Parse(a[1])); else EQATECLog.Noah4ErrorLog(int.Parse(a[1]));
				break;
			case "server": EQATECLog.GenericServerLog(Feature(a[1])); break;
			case "licence": EQATECLog.LicenseLog(long.Parse(a[1]), int.Parse(a[2])); break;
			case "wsi": EQATECLog.WSILicenseLog(int.Parse(a[1])); break;
			case "users": EQATECLog.SetConcurrentUsers(long.Parse(a[1]), int.Parse(a[2])); break;
			// exception:boom:at {0}:x passes context "at {0}" and args ["x"]. With no context,
			// null and an empty array are passed.
			case "exception": EQATECLog.ExceptionLogEx(new Exception(a[1]), a.Length > 2 ? a[2] : null, Rest(a, 3)); break;
			case "sysinfo": EQATECLog.SystemInfLog(long.Parse(a[1])); break;
			case "enable": EQATECLog.EnableLogging(bool.Parse(a[1])); break;
			case "legal": Console.WriteLine("LegalToLog({0}) = {1}", a[1], EQATECLog.LegalToLog(long.Parse(a[1]))); break;
			case "value": GetInstance().FeatureValueLog(Feature(a[1]), long.Parse(a[2])); break;
			case "start": GetInstance().FeatureLogStart(Feature(a[1])); break;
			case "stop": GetInstance().FeatureLogStop(Feature(a[1])); break;
			case "instance-exception": GetInstance().ExceptionLog(new Exception(a[1])); break;
			default: return false;
			}
			return true;
		}

		static DataCollectorFeatureLog Feature(string name) {
			// Case-sensitive. The name must match a DataCollectorFeatureLog member exactly, though
			// a number string also parses.
			return (DataCollectorFeatureLog) Enum.Parse(typeof(DataCollectorFeatureLog), name);
		}

		static object[] Rest(string[] a, int from) {
			return a.Skip(from).ToArray<object>();
		}

		static EQATECLog GetInstance() {
			// Created on the first instance call and reused for the rest of the run.
			return Instance ?? (Instance = new EQATECLog(DataCollectorType.Generic, null, null));
		}
	}
}
