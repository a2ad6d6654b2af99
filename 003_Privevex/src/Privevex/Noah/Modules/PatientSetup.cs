 using System;
 using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Plain data holder with no validation; Setup may be null and CreateDate is never checked.
    /// </summary>
    public class PatientSetup : IPatientSetup
    {
        #region Properties
        /// <summary>
        /// Holds the setup id
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Holds the setup data buffer.
        /// </summary>
        public byte[] Setup { get; set; }
        /// <summary>
        /// Holds the module id
        /// </summary>
        public int ModuleId { get; set; }
        /// <summary>
        /// Holds the patient id
        /// </summary>
        public int PatientId { get; set; }
        /// <summary>
        /// Holds the created date
        /// </summary>
        public DateTime CreateDate { get; set; }
        #endregion
    }   

}
