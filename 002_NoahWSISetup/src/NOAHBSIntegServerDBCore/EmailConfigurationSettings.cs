using System;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// Settings of the e-mail group (WebServiceEmailSettings.xml).
	/// </summary>
	[Serializable]
	public class EmailConfigurationSettings
	{
	}
}
