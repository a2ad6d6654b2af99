namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// A settings group. Its integer value is the number of the preference slot that holds the group
	/// in the database.
	/// </summary>
	public enum ConfigurationType
	{
		WSServerConfiguration,
		WSEmailConfiguration,
		WSServerExportRelatedSettings,
		WSServerImportRelatedSettings,
		WSDBConfiguration,
		PatientRecord,
		NoahServerRelatedSettings,
		UndefinedConfigurationType
	}
}
