using System;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// Settings of the web-service server group (WebServiceSettings.xml).
	/// </summary>
	[Serializable]
	public class ConfigurationSettings
	{
		public string NoahSiteIdentification { get; set; }

		public string Name { get; set; }

		public string BackEndWebServiceName { get; set; }

		public string NoahWebServiceId { get; set; }
	}
}
