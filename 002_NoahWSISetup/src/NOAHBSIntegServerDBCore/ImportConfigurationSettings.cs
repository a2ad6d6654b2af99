using System;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// Settings of the import group (WebServiceImportSettings.xml).
	/// </summary>
	[Serializable]
	public class ImportConfigurationSettings
	{
	}
}
