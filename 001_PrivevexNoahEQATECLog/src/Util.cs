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
	}
}
