using System;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// Settings of the web-integration database group (WebServiceDBSettings.xml).
	/// </summary>
	[Serializable]
	public class NoahWebIntrDbConfigurationSettings
	{
	}
}
