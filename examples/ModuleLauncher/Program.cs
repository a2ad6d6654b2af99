using System;
using System.IO;

namespace ModuleLauncher {
	/// <summary>
	/// Stand-in for the host's shared launcher of version 3 and 4 modules, for a try of
	/// ModuleAPI's launches: it starts nothing and prints the arguments it was given, each in
	/// brackets, also to the file NOAH_EXAMPLE_LOG names (a launched program's output is lost
	/// under a test run).
	/// </summary>
	static class Program {
		static void Main(string[] args) {
			Print("ModuleLauncher args:");
			foreach ( string arg in args )
				Print("  [" + arg + "]");
		}

		static void Print(string line) {
			Console.WriteLine(line);
			string log = Environment.GetEnvironmentVariable("NOAH_EXAMPLE_LOG");
			if ( !string.IsNullOrEmpty(log) )
				File.AppendAllText(log, line + Environment.NewLine);
		}
	}
}
