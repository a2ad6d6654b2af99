// Stand-in for the external Noah server's data objects (namespace NoahDataObjects), written from
// their callers in 003_Privevex.
using System;

namespace NoahDataObjects
{
	/// <summary>One module's setup stored for one patient (the older public form).</summary>
	public class PatientSetup
	{
		public int ID { get; set; }
		public DateTime CreateDate { get; set; }
		public int PatientId { get; set; }
		public int ModuleId { get; set; }
		public byte[] Setup { get; set; }
	}
}
