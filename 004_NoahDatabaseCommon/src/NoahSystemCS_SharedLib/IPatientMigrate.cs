namespace NoahSystemCS_SharedLib
{
	// An old patient that can be carried over to Noah 4.
	public interface IPatientMigrate
	{
		Noah4Patient GetMigratedPatient();
	}
}
