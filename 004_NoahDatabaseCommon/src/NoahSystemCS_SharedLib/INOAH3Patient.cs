namespace NoahSystemCS_SharedLib
{
	// A patient as the NOAH 3 database holds it (ClientMigrate); nothing is called through it.
	public interface INOAH3Patient
	{
	}
}
