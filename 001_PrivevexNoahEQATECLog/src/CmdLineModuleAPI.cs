using System;
using System.Globalization;

namespace PRIVEVEX.Noah.CommonUtil {
	/// <summary>
	/// The command line a module is started with: its module id and, when it is started for one,
	/// the action, archived action or unbound action, the action group and the print switch.
	/// Util.MakeCmdLineModuleAPI writes it as "/Name:value" arguments and GetInstance reads it back;
	/// a value that is null is left out.
	/// </summary>
	public class CmdLineModuleAPI {
		internal const string ModuleIDName = "ModuleID";
		internal const string ActionIDName = "ActionID";
		internal const string ArchivedActionIDName = "ArchivedActionID";
		internal const string UnboundActionIDName = "UnboundActionID";
		internal const string ActionGroupName = "ActionGroup";
		internal const string PrintName = "Print";

		public CmdLineModuleAPI(int? moduleId, int? unboundActionId, int? actionId, int? archivedActionId, DateTime? actionGroup, bool? print) {
			ModuleID = moduleId;
			UnboundActionID = unboundActionId;
			ActionID = actionId;
			ArchivedActionID = archivedActionId;
			ActionGroup = actionGroup;
			Print = print;
		}

		public int? ModuleID { get; private set; }
		public int? ActionID { get; private set; }
		public int? ArchivedActionID { get; private set; }
		public int? UnboundActionID { get; private set; }
		public DateTime? ActionGroup { get; private set; }
		public bool? Print { get; private set; }

		/// <summary>
		/// Reads the arguments (as Environment.GetCommandLineArgs gives them; others, such as the
		/// program path, are skipped). A value that does not parse throws FormatException.
		/// </summary>
		public static CmdLineModuleAPI GetInstance(string[] args) {
			CmdLineModuleAPI cmdLine = new CmdLineModuleAPI(null, null, null, null, null, null);
			foreach (string arg in args) {
				int colon = arg.IndexOf(':');
				if (!arg.StartsWith("/") || colon < 0)
					continue;
				string name = arg.Substring(1, colon - 1);
				string value = arg.Substring(colon + 1);
				if (IsName(name, ModuleIDName))
					cmdLine.ModuleID = int.Parse(value, CultureInfo.InvariantCulture);
				else if (IsName(name, ActionIDName))
					cmdLine.ActionID = int.Parse(value, CultureInfo.InvariantCulture);
				else if (IsName(name, ArchivedActionIDName))
					cmdLine.ArchivedActionID = int.Parse(value, CultureInfo.InvariantCulture);
				else if (IsName(name, UnboundActionIDName))
					cmdLine.UnboundActionID = int.Parse(value, CultureInfo.InvariantCulture);
				else if (IsName(name, ActionGroupName))
					cmdLine.ActionGroup = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				else if (IsName(name, PrintName))
					cmdLine.Print = bool.Parse(value);
			}
			return cmdLine;
		}

		static bool IsName(string name, string expected) {
			return string.Equals(name, expected, StringComparison.OrdinalIgnoreCase);
		}
	}
}
