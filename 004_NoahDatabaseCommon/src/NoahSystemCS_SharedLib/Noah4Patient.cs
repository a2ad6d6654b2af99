using System.Collections.Generic;

namespace NoahSystemCS_SharedLib
{
	// A patient record in Noah 4 form.
	public class Noah4Patient
	{
		private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>();

		public string RecType { get; set; }
		public int CompanyID { get; set; }
		public int PatientID { get; set; }

		/// <summary>
		/// The properties put so far, by PropTable name; each value reads "Name=value".
		/// </summary>
		public Dictionary<string, string> Properties { get { return m_Properties; } }

		/// <summary>
		/// A null value means the old patient has nothing for this property: it is not kept.
		/// </summary>
		public void PutPatientProperty(string name, string value)
		{
			if (value != null)
			{
				m_Properties[name] = value;
			}
		}
	}
}
