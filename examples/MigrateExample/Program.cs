using System;
using System.Globalization;
using System.Reflection;
using NoahDatabaseCommon;
using NoahSystemCS_SharedLib;
using ObvevelLib;
using ObvevelLib.Miscellaneous;

namespace MigrateExample
{
	// Migrates one old patient given on the command line and prints the Noah 4 patient:
	//   MigrateExample <LCID> <company id> [Property=value ...]
	// e.g. MigrateExample 1033 7 FirstName=Ann LastName=Lee City=Bern Zip=30011234567
	// Property is a ClientMigrate property; BirthDate takes a date such as 1950-04-30.
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: MigrateExample <LCID> <company id> [Property=value ...]");
				return 2;
			}
			Noah3Settings.Country = int.Parse(args[0]);
			Singleton<FiveTier>.Singleton.Core.Client_CompanyID = int.Parse(args[1]);

			ClientFieldMappingConvertersConverterField[] fields = Singleton<ClientFields>.Singleton.GetStrings(Noah3Settings.Country);
			ClientMigrate client = new ClientMigrate(fields);
			// An old patient record has no null fields: a mapped text field not given is empty.
			foreach (ClientFieldMappingConvertersConverterField field in fields ?? new ClientFieldMappingConvertersConverterField[0])
			{
				PropertyInfo info = typeof(ClientMigrate).GetProperty(field.Source);
				if (info.GetValue(client, null) == null)
				{
					info.SetValue(client, "", null);
				}
			}
			for (int i = 2; i < args.Length; i++)
			{
				string[] pair = args[i].Split(new char[] { '=' }, 2);
				PropertyInfo info = typeof(ClientMigrate).GetProperty(pair[0]);
				info.SetValue(client, Convert.ChangeType(pair[1], info.PropertyType, CultureInfo.InvariantCulture), null);
			}

			Noah4Patient patient = ((IPatientMigrate)client).GetMigratedPatient();
			if (patient == null)
			{
				Console.WriteLine("No field mapping for country " + Noah3Settings.Country + ": no patient.");
				return 1;
			}
			Console.WriteLine("RecType=" + patient.RecType + " CompanyID=" + patient.CompanyID + " PatientID=" + patient.PatientID);
			foreach (string property in patient.Properties.Values)
			{
				Console.WriteLine(property);
			}
			return 0;
		}
	}
}
