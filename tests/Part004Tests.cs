using NoahDatabaseCommon;
using NoahSystemCS_SharedLib;
using ObvevelLib;
using ObvevelLib.Miscellaneous;
using Xunit;

namespace Tests.Part004
{
	public class Part004Tests
	{
		/// <summary>
		/// Resets the static country and company ID on every call, because other tests change them
		/// and that state is shared between tests.
		/// </summary>
		static ClientMigrate OldPatient()
		{
			Noah3Settings.Country = 1033;
			Singleton<FiveTier>.Singleton.Core.Client_CompanyID = 7;
			return new ClientMigrate(null)
			{
				FirstName = "Ann", LastName = "Lee", MiddleName = "", Address1 = "Main St 1", Address2 = "", Address3 = "",
				City = "Bern", State = "", Zip = "3001", EMail = "", ClientNo = "", SSNumber = "", ClientGroup = "",
				PhoneHome = "", PhoneWork = "", PhoneFax = "",
			};
		}

		[Fact]
		public void GetStringsGivesTheLocalesFieldsAndNullWithoutMapping()
		{
			ClientFieldMappingConvertersConverterField[] fields = new ClientFields().GetStrings(1033);
			Assert.Contains(fields, f => f.Source == "ClientNo" && f.Destination == "AccountNo");
			// Expects null, not an empty array, for a locale with no mapping.
			Assert.Null(new ClientFields().GetStrings(1031));
		}

		[Fact]
		public void MigratedPatientCarriesEachMappedProperty()
		{
			Noah4Patient p = OldPatient().GetMigratedPatient();
			Assert.Equal("Patient", p.RecType);
			Assert.Equal(7, p.CompanyID);
			Assert.Equal("FirstName=Ann", p.Properties["FirstName"]);
			Assert.Equal("Addr1=Main St 1", p.Properties["Addr1"]);
		}

		[Fact]
		public void UnsetAndTextualFieldsDoNotStopTheMigration()
		{
			ClientMigrate c = OldPatient();
			c.Address2 = null;
			c.Title = "Dr";
			Noah4Patient p = c.GetMigratedPatient();
			Assert.Equal("Addr2=", p.Properties["Addr2"]);
			Assert.Equal("Title=0", p.Properties["Title"]);
		}

		[Fact]
		public void AlphaFieldsKeepTheirOwnText()
		{
			ClientMigrate c = OldPatient();
			c.ClientNo = "K-1";
			c.Alpha2 = "Gate 2";
			c.Alpha10 = "Ten";
			c.Alpha11 = "Eleven";
			c.Alpha12 = "Twelve";
			c.Alpha13 = "Blue";
			Assert.Equal(new[] { "Gate 2", "Ten", "Eleven", "Twelve", "Blue" }, new[] { c.Alpha2, c.Alpha10, c.Alpha11, c.Alpha12, c.Alpha13 });
			Assert.Equal(new[] { "Main St 1", "Ann", "3001", "", "K-1", "" }, new[] { c.Address1, c.FirstName, c.Zip, c.State, c.ClientNo, c.SSNumber });
		}

		[Fact]
		public void ValueOfOneIsPassedOver()
		{
			ClientMigrate c = OldPatient();
			c.City = "1";
			// A field whose value is exactly "1" is expected to be left out entirely.
			Assert.False(c.GetMigratedPatient().Properties.ContainsKey("City"));
		}

		[Fact]
		public void ZipAndPhoneFaxAreCut()
		{
			ClientMigrate c = OldPatient();
			c.Zip = "30011234567";
			c.PhoneFax = "+41-31-123-45-67-89";
			Noah4Patient p = c.GetMigratedPatient();
			// The 11-character zip is expected to be cut to its first 10 characters.
			Assert.Equal("Zip=3001123456", p.Properties["Zip"]);
			// The 19-character fax number is expected to be cut to its first 15 characters.
			Assert.Equal("FaxPhone=+41-31-123-45-6", p.Properties["FaxPhone"]);
		}

		[Fact]
		public void UnmappedCountryGivesNoPatient()
		{
			ClientMigrate c = OldPatient();
			// The country is changed after construction, so the mapping is expected to be looked
			// up when migrating.
			Noah3Settings.Country = 1031;
			Assert.Null(c.GetMigratedPatient());
		}
	}
}
