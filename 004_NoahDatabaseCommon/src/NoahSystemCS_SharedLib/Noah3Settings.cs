using System.Globalization;

namespace NoahSystemCS_SharedLib
{
	// Settings of the NOAH 3 installation being migrated.
	public static class Noah3Settings
	{
		private static int m_Country = CultureInfo.CurrentCulture.LCID;

		/// <summary>
		/// The locale id (LCID) whose field mapping the migration uses; the machine's locale until set.
		/// </summary>
		public static int Country { get { return m_Country; } set { m_Country = value; } }
	}
}
