using System;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// Settings of the patient-record transfer group (WebServicePatientRecordSettings.xml).
	/// </summary>
	[Serializable]
	public class PatientRecordTransferSettings
	{
	}
}
