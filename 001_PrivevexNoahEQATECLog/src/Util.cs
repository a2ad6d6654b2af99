using System.Reflection;

namespace PRIVEVEX.Noah.CommonUtil {
	public static class Util {
		/// <summary>
		/// The product version, Major.Minor.Revision.Build, taken from this library's assembly
		/// version; VersionStatus is the informational version's suffix after '-' ("" for a release).
		/// </summary>
		public static void GetNoahVersion(out int Major, out int Minor, out int Revision, out int Build, out string VersionStatus) {
			Assembly a = typeof(Util).Assembly;
			System.Version v = a.GetName().Version;
			Major = v.Major;
			Minor = v.Minor;
			Revision = v.Build;
			Build = v.Revision;
			AssemblyInformationalVersionAttribute info = a.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
			int i = info == null ? -1 : info.InformationalVersion.IndexOf('-');
			VersionStatus = i == -1 ? "" : info.InformationalVersion.Substring(i + 1);
		}

		/// <summary>
		/// The argument string that starts a module with this command line; CmdLineModuleAPI.GetInstance
		/// reads it back.
		/// </summary>
		public static string MakeCmdLineModuleAPI(CmdLineModuleAPI cmdLine) {
			System.Text.StringBuilder arguments = new System.Text.StringBuilder();
			AppendArgument(arguments, CmdLineModuleAPI.ModuleIDName, cmdLine.ModuleID);
			AppendArgument(arguments, CmdLineModuleAPI.ActionIDName, cmdLine.ActionID);
			AppendArgument(arguments, CmdLineModuleAPI.ArchivedActionIDName, cmdLine.ArchivedActionID);
			AppendArgument(arguments, CmdLineModuleAPI.UnboundActionIDName, cmdLine.UnboundActionID);
			AppendArgument(arguments, CmdLineModuleAPI.ActionGroupName, cmdLine.ActionGroup == null ? null : cmdLine.ActionGroup.Value.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
			AppendArgument(arguments, CmdLineModuleAPI.PrintName, cmdLine.Print);
			return arguments.ToString();
		}

		static void AppendArgument(System.Text.StringBuilder arguments, string name, object value) {
			if (value == null)
				return;
			if (arguments.Length > 0)
				arguments.Append(' ');
			arguments.Append('/').Append(name).Append(':').Append(System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
