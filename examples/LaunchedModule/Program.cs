using System;
using System.IO;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules;

namespace LaunchedModule {
	/// <summary>
	/// A module as another module launches it (ModuleAPI's version 5 launch: the module's program
	/// with "/ModuleID:n /ActionID:n ..."): prints its arguments and the launch info ModuleAPI reads
	/// from them, also to the file NOAH_EXAMPLE_LOG names. The server stand-in runs in-process, so
	/// this program starts its own from SampleData.xml beside it.
	/// </summary>
	static class Program {
		sealed class Callback : ICallbackHandler { }

		static int Main(string[] args) {
			Print("LaunchedModule args: " + string.Join(" ", args));
			NoahServerStandIn.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleData.xml"));
			try {
				using ( ModuleAPI api = new ModuleAPI() ) {
					LaunchInfo info = api.GetLaunchInfo();
					Print(string.Format("ModuleId={0} ActionGroup={1:o} Print={2}", info.ModuleId, info.ActionGroup, info.Print));
					ConnectRes res = api.Connect(info.ModuleId ?? 65537, new Callback(), info.Print, false);
					Print("Connect: " + res);
					Print(string.Format("Action={0} UnboundAction={1}", info.Action?.ActionId, info.UnboundAction?.ActionId));
					return res == ConnectRes.Ok ? 0 : 1;
				}
			} finally {
				NoahServerStandIn.Stop();
			}
		}

		static void Print(string line) {
			Console.WriteLine(line);
			string log = Environment.GetEnvironmentVariable("NOAH_EXAMPLE_LOG");
			if ( !string.IsNullOrEmpty(log) )
				File.AppendAllText(log, line + Environment.NewLine);
		}
	}
}
