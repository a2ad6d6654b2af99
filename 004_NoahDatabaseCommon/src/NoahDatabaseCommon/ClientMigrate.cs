/*
 * Holds one client record read from an older store and turns it into a Noah4Patient by name
 * mapping. Typed properties fill private fields, with Zip and PhoneFax cut to length and Title
 * parsed to an int. GetMigratedPatient fetches the field mapping for Noah3Settings.Country from
 * the shared ClientFields instance. It then asks GetNoah3Property about each target property name:
 * that method finds the mapping entry whose Destination matches, reads the ClientMigrate property
 * named by its Source through reflection and returns "Destination=value". Properties must be
 * filled before GetMigratedPatient is called, since their values are read only at that point.
 */
using System;
using NoahSystemCS_SharedLib;
using System.Text;
using System.Reflection;

namespace NoahDatabaseCommon
{
	// Patient client entity.
	public class ClientMigrate : INOAH3Patient, IPatientMigrate
	{
		/// <summary>
		/// Mapping entries used by the lookups; the constructor sets them, but GetMigratedPatient
		/// replaces them before doing any lookup.
		/// </summary>
		ClientFieldMappingConvertersConverterField[] m_Strings = null;
		/// <summary>
		/// Backing fields for the properties below; Alpha5 and Alpha6 each keep their text in a
		/// Part1/Part2 pair that is joined on read.
		/// </summary>
		string m_Spare1; string m_Address1; string m_Alpha2; string m_Address2; string m_Alpha3; string m_Address3; string m_Alpha4; string m_Alpha5Part1; string m_Alpha5Part2; string m_Alpha6Part1; string m_Alpha6Part2; string m_EMail; string m_Alpha7; string m_City; string m_Alpha8; string m_Salutation; string m_Alpha9; string m_FirstName; DateTime m_BirthDate; string m_LastName; string m_Zip; string m_State; int m_Title; DateTime m_CreateDate; string m_MiddleName; string m_ClientNo; int m_CountryCode; int m_Spare2; string m_SSNumber; string m_ClientGroup; string m_Alpha15; string m_PhoneHome; string m_PhoneWork; string m_PhoneFax; int m_Spare3; string m_Spare4; string m_Spare5; string m_Alpha13; int m_Alpha13Number = 0; string m_Alpha14; string m_Alpha10; string m_Alpha11; string m_Alpha12;

		public ClientMigrate(ClientFieldMappingConvertersConverterField[] strings)
		{
			m_Strings = strings;
		}

		public string			Alpha1 			{get {return m_MiddleName;}set {m_MiddleName=value;}}
		/// <summary>
		/// Each alpha field keeps its own text: it reads back as written, and the named fields
		/// (Address1, City, FirstName, Zip and the others) are left as they are.
		/// </summary>
		public string			Alpha2 			{get {return m_Alpha2;}set {m_Alpha2=value;}}
		public string			Alpha3 			{get {return m_Alpha3;}set {m_Alpha3=value;}}
		public string			Alpha4 			{get {return m_Alpha4;}set {m_Alpha4=value;}}
		/// <summary>
		/// Setting stores the whole value in Part1 and clears Part2, so the getter returns it
		/// unchanged; Concat treats null as empty, so an unset Alpha5 reads as "" rather than null.
		/// </summary>
		public string			Alpha5 			{get {return Concat(m_Alpha5Part1, m_Alpha5Part2);}set {m_Alpha5Part1=value;m_Alpha5Part2=null;}}
		public string			Alpha6 			{get {return Concat(m_Alpha6Part1, m_Alpha6Part2);}set {m_Alpha6Part1=value;m_Alpha6Part2=null;}}
		public string			Alpha7 			{get {return m_Alpha7;}set {m_Alpha7=value;}}
		public string			Alpha8 			{get {return m_Alpha8;}set {m_Alpha8=value;}}
		public string			Alpha9 			{get {return m_Alpha9;}set {m_Alpha9=value;}}
		public string			Alpha10 		{get {return m_Alpha10;}set {m_Alpha10=value;}}
		public string			Alpha11 		{get {return m_Alpha11;}set {m_Alpha11=value;}}
		public string			Alpha12 		{get {return m_Alpha12;}set {m_Alpha12=value;}}
		public string			Alpha13 		{get {return m_Alpha13;}set {m_Alpha13=value;}}
		public string			Alpha14 		{get {return m_Alpha14;}set {m_Alpha14=value;}}
		public string			Alpha15 		{get {return m_Alpha15;}set {m_Alpha15=value;}}
		public string			Address1 		{get {return m_Address1;}set {m_Address1=value;}}
		public string			Address2 		{get {return m_Address2;}set {m_Address2=value;}}
		public string			Address3 		{get {return m_Address3;}set {m_Address3=value;}}
		public string			EMail 			{get {return m_EMail;}set {m_EMail=value;}}
		public string			City 			{get {return m_City;}set {m_City=value;}}
		public string			Salutation		{get {return m_Salutation;}set {m_Salutation=value;}}
		/// <summary>
		/// Always reads 0 and drops writes, so a mapping entry whose Source is Sex migrates "0".
		/// </summary>
		public int				Sex				{get {return 0;}set {}}
		public string			FirstName		{get {return m_FirstName;}set {m_FirstName=value;}}
		public string			LastName		{get {return m_LastName;}set {m_LastName=value;}}
		/// <summary>
		/// Title is stored as an int; an empty or textual value is stored as 0.
		/// </summary>
		public string			Title			{get {return m_Title.ToString();}set {int.TryParse(value, out m_Title);}}
		public string			State			{get {return m_State;}set {m_State=value;}}
		/// <summary>
		/// Longer input is cut to its first 10 characters, e.g. "12345-67890X" becomes
		/// "12345-6789"; null is stored as null.
		/// </summary>
		public string			Zip				{get {return m_Zip;}set {m_Zip=Truncate(value, 10);}}
		/// <summary>
		/// Writes are dropped and m_CountryCode is never assigned in this class, so this reads 0.
		/// </summary>
		public int				CountryCode		{get {return m_CountryCode;}set {}}
		public string			MiddleName		{get {return m_MiddleName;}set {m_MiddleName=value;}}
		public string			ClientNo		{get {return m_ClientNo;}set {m_ClientNo=value;}}
		public string			SSNumber		{get {return m_SSNumber;}set {m_SSNumber=value;}}
		public DateTime			BirthDate		{get {return m_BirthDate;}set {m_BirthDate=value;}}
		/// <summary>
		/// LanguageCode, ID and UserID, like Sex, always read 0 and discard what is written.
		/// </summary>
		public int				LanguageCode	{get {return 0;}set{}}
		public int				ID				{get {return 0;}set {}}
		/// <summary>
		/// m_CreateDate is never assigned here, so this reads default(DateTime), which is
		/// DateTime.MinValue.
		/// </summary>
		public DateTime			CreateDate		{get {return m_CreateDate;}set {}}
		public int				UserID			{get {return 0;}set {}}
		public string			ClientGroup		{get {return m_ClientGroup;}set {m_ClientGroup=value;}}
		public string			PhoneHome		{get {return m_PhoneHome;}set {m_PhoneHome=value;}}
		public string			PhoneWork		{get {return m_PhoneWork;}set {m_PhoneWork=value;}}
		/// <summary>
		/// Works like Zip, with a limit of 15 characters.
		/// </summary>
		public string			PhoneFax		{get {return m_PhoneFax;}set {m_PhoneFax=Truncate(value, 15);}}

		/// <summary>
		/// Returns s unchanged when it is null or at most toLenght characters long, and otherwise
		/// returns its first toLenght characters.
		/// </summary>
		private string Truncate(string s, int toLenght)
		{
			if (s != null && s.Length > toLenght)
			{
				return s.Substring(0, toLenght);
			}
			return s;
		}


		private void PutNoah4PatientProperty(string name, string value)
		{
			string name_noah3 = null;
			foreach(ClientFieldMappingConvertersConverterField field in m_Strings) 
			{
				if (field.Destination == name)
				{
					name_noah3 = field.Source;
				}
			}
			if (name_noah3 == null)
			{
				return;
			}

			typeof(ClientMigrate).GetProperty(name_noah3).SetValue(this, value.ToString(), null);
		}
		/// <summary>
		/// Returns "Destination=value" for the first usable mapping entry whose Destination equals
		/// name, or null when no entry matches or every match is skipped. Only public properties of
		/// ClientMigrate are read, found by their exact Source name.
		/// </summary>
		private string GetNoah3Property(string name)
		{
			string properyValue;

			// Entries are tried in file order, so a later entry with the same Destination is
			// reached only when an earlier one is skipped or names no property.
			foreach(ClientFieldMappingConvertersConverterField field in m_Strings) 
			{
				if (field.Destination == name)
				{
					foreach(PropertyInfo info in typeof(ClientMigrate).GetProperties()) 
					{
						if (info.Name == field.Source)
						{
							// A null property value, such as an unset address string, gives an
							// empty value.
							properyValue = Convert.ToString(info.GetValue(this, null));
							// A value of exactly "1" is not migrated from this entry, and the
							// search moves on to further entries for the same Destination. For
							// example, Title set from "1" yields nothing through a Title mapping
							// unless another entry for that Destination follows.
							if (properyValue == "1")
							{
								continue;
							}
							// For example, Destination "Zip" with Source "Zip" holding "12345"
							// gives "Zip=12345"; an int or DateTime source is formatted by
							// Convert.ToString using the current culture.
							return field.Destination + @"=" + properyValue;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// StringBuilder.Append ignores null, so null parts act as empty strings and the result is
		/// never null.
		/// </summary>
		private string Concat(string s1, string s2)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(s1);
			sb.Append(s2);
			return sb.ToString();
		}

		/// <summary>
		/// Builds the migrated patient, or returns null when the mapping file has no converter
		/// whose LCID equals Noah3Settings.Country, because ClientFields then returns its default,
		/// which is null.
		/// </summary>
		public Noah4Patient GetMigratedPatient()
		{
			Noah4Patient p = new Noah4Patient();
			// ClientFields parses each converter's LCID with int.Parse, so a non-numeric LCID in
			// the mapping file throws here.
			m_Strings = ObvevelLib.Miscellaneous.Singleton<ClientFields>.Singleton.GetStrings(Noah3Settings.Country);

			if (m_Strings == null)
			{
				return null;
			}
			p.RecType = "Patient";
			p.CompanyID = ObvevelLib.Miscellaneous.Singleton<ObvevelLib.FiveTier>.Singleton.Core.Client_CompanyID;
			// ID always returns 0, so every patient migrated by this class gets PatientID 0.
			p.PatientID = ID;
			//Alpha1
			p.PutPatientProperty(PropTable.Phone1.ToString(), GetNoah3Property(PropTable.Phone1.ToString()));
			//Alpha2
			p.PutPatientProperty(PropTable.Phone2.ToString(), GetNoah3Property(PropTable.Phone2.ToString()));
			//Alpha3
			p.PutPatientProperty(PropTable.Phone3.ToString(), GetNoah3Property(PropTable.Phone3.ToString()));
			//Alpha4
			p.PutPatientProperty(PropTable.Phone4.ToString(), GetNoah3Property(PropTable.Phone4.ToString()));
			//Alpha5
			p.PutPatientProperty(PropTable.Phone5.ToString(), GetNoah3Property(PropTable.Phone5.ToString()));
			//Alpha6
			p.PutPatientProperty(PropTable.Phone6.ToString(), GetNoah3Property(PropTable.Phone6.ToString()));
			//Alpha7
			p.PutPatientProperty(PropTable.Phone7.ToString(), GetNoah3Property(PropTable.Phone7.ToString()));
			//Alpha8
			p.PutPatientProperty(PropTable.Phone8.ToString(), GetNoah3Property(PropTable.Phone8.ToString()));
			//Alpha9
			p.PutPatientProperty(PropTable.Phone9.ToString(), GetNoah3Property(PropTable.Phone9.ToString()));
			//Alpha10
			p.PutPatientProperty(PropTable.Phone10.ToString(), GetNoah3Property(PropTable.Phone10.ToString()));
			//Alpha11
			p.PutPatientProperty(PropTable.BilTo.ToString(), GetNoah3Property(PropTable.BilTo.ToString()));
			//Alpha12
			p.PutPatientProperty(PropTable.Ins.ToString(), GetNoah3Property(PropTable.Ins.ToString()));
			//Alpha13
			p.PutPatientProperty(PropTable.InvQry.ToString(), GetNoah3Property(PropTable.InvQry.ToString()));
			//Alpha14
			p.PutPatientProperty(PropTable.PtID.ToString(), GetNoah3Property(PropTable.PtID.ToString()));
			//Alpha15
			p.PutPatientProperty(PropTable.AcctClass.ToString(), GetNoah3Property(PropTable.AcctClass.ToString()));
			//Address1
			p.PutPatientProperty(PropTable.Addr1.ToString(), GetNoah3Property(PropTable.Addr1.ToString()));
			//Address2
			p.PutPatientProperty(PropTable.Addr2.ToString(), GetNoah3Property(PropTable.Addr2.ToString()));
			//Address3
			p.PutPatientProperty(PropTable.Addr3.ToString(), GetNoah3Property(PropTable.Addr3.ToString()));
			//EMail
			p.PutPatientProperty(PropTable.EMail.ToString(), GetNoah3Property(PropTable.EMail.ToString()));
			//City
			p.PutPatientProperty(PropTable.City.ToString(), GetNoah3Property(PropTable.City.ToString()));
			//Date1
			p.PutPatientProperty(PropTable.Date1.ToString(), GetNoah3Property(PropTable.Date1.ToString()));
			//Date2
			p.PutPatientProperty(PropTable.Date2.ToString(), GetNoah3Property(PropTable.Date2.ToString()));
			//FirstName
			p.PutPatientProperty(PropTable.FirstName.ToString(), GetNoah3Property(PropTable.FirstName.ToString()));
			//LastName
			p.PutPatientProperty(PropTable.LastName.ToString(), GetNoah3Property(PropTable.LastName.ToString()));
			//Title
			p.PutPatientProperty(PropTable.Title.ToString(), GetNoah3Property(PropTable.Title.ToString()));
			//State
			p.PutPatientProperty(PropTable.State.ToString(), GetNoah3Property(PropTable.State.ToString()));
			//Zip
			p.PutPatientProperty(PropTable.Zip.ToString(), GetNoah3Property(PropTable.Zip.ToString()));
			//MiddleName
			p.PutPatientProperty(PropTable.MiddleName.ToString(), GetNoah3Property(PropTable.MiddleName.ToString()));
			//ClientNo
			p.PutPatientProperty(PropTable.AccountNo.ToString(), GetNoah3Property(PropTable.AccountNo.ToString()));
			//SSNumber
			p.PutPatientProperty(PropTable.SSN.ToString(), GetNoah3Property(PropTable.SSN.ToString()));
			//BirthDate
			p.PutPatientProperty(PropTable.DOB.ToString(), GetNoah3Property(PropTable.DOB.ToString()));
			//ClientGroup
			p.PutPatientProperty(PropTable.Alt.ToString(), GetNoah3Property(PropTable.Alt.ToString()));
			//PhoneHome
			p.PutPatientProperty(PropTable.HomePhone.ToString(), GetNoah3Property(PropTable.HomePhone.ToString()));
			//PhoneWork
			p.PutPatientProperty(PropTable.BusinessPhone.ToString(), GetNoah3Property(PropTable.BusinessPhone.ToString()));
			//PhoneFax
			p.PutPatientProperty(PropTable.FaxPhone.ToString(), GetNoah3Property(PropTable.FaxPhone.ToString()));
			// The calls above run in a fixed order, one per target property name, and each passes
			// GetNoah3Property's result for that name, which is null where the mapping has no
			// usable entry.
			return p;
		}
	}
}
