using System;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// Settings of the export group (WebServiceExportSettings.xml).
	/// </summary>
	[Serializable]
	public class ExportConfigurationSettings
	{
	}
}
