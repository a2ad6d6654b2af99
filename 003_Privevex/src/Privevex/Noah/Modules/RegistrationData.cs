using log4net;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Registration;
using Privevex.Noah.Modules.Extensions;
// ReSharper disable FieldCanBeMadeReadOnly.Local

namespace Privevex.Noah.Modules
{
    #region RegistrationData
    /// <summary>
    /// Holds a module's registration values; Dispose clears the alias, protocol and action lists.
    /// </summary>
    public class RegistrationData : IDisposable
    {
        private int _iManufacturerId;
        private int _iManufacturerModuleId;
        private string _strModuleName;
        private string _strVersion;
        private readonly string _Coupons;
        private readonly string _strPrintPath;
        private string _strIMCServer;
        private string _strUninstallCmd;

        /// <summary>
        /// 로깅을 위한 오브젝트
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Dispose
        public void Dispose()
        {
            try
            {
                // The start message uses the runtime type name set in the constructor.
                if (_log.IsDebugEnabled)  _log.Debug(_Coupons + ".Dispose() Starting...");

                //Call Dispose
                Dispose(true);
                // Tells the runtime not to run a finalizer for this object once Dispose has
                // completed.
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // A bare throw rethrows after logging and keeps the original stack trace.
                throw;
            }
            finally
            {
                if (_log.IsDebugEnabled)  _log.Debug(_Coupons + ".Dispose() Stopping...");
            }
        }

        /// <summary>
        /// Dispose
        /// managed resource dispose code
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the lists are touched; strings and numbers keep their values after disposal.
            if (disposing)
            {
                // An empty list is skipped, so it stays assigned rather than becoming null. Only a
                // non-empty list is cleared and then set to null.
                if (!ActionMake.IsNullOrEmpty())
                {
                    ActionMake.Clear();
                    ActionMake = null;
                }

                if (!ActionShow.IsNullOrEmpty())
                {
                    ActionShow.Clear();
                    ActionShow = null;
                }

                if (!Protocols.IsNullOrEmpty())
                {
                    Protocols.Clear();
                    Protocols = null;
                }

                if (!ModuleAlias.IsNullOrEmpty())
                {
                    ModuleAlias.Clear();
                    ModuleAlias = null;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public RegistrationData()
        {
            // Uses the runtime type, so a derived class logs under its own name.
            _Coupons = this.GetType().Name;

            _strPrintPath = "";
        }

        #endregion

        #region Process_Path
        /// <summary>
        /// IMC server
        /// </summary>
        public string IMCServer
        {
            get { return _strIMCServer; }
            set { _strIMCServer = value; }
        }

        /// <summary>
        /// Module Alias from Json
        /// </summary>
        public List<ModuleAlias> ModuleAlias { get; set; }

        /// <summary>
        /// Protocols from XML
        /// </summary>
        public List<Protocol> Protocols { get; set; }

        /// <summary>
        /// Show from Json
        /// </summary>
        public List<DataType> ActionShow { get; set; }

        /// <summary>
        /// Make from Json
        /// </summary>
        public List<DataType> ActionMake { get; set; }

        /// <summary>
        /// Show from Xml
        /// </summary>
        public bool Show { get; set; }

        /// <summary>
        /// Print handler file name.
        /// </summary>
        public string PrintHandler { get; set; }

        /// <summary>
        /// Help file path
        /// </summary>
        public string HelpPath { get; set; }

        /// <summary>
        /// Button DLL file path
        /// </summary>
        public string ButtonDLLPath { get; set; }

        /// <summary>
        /// .exe file path
        /// </summary>
        public string ExePath { get; set; }
        /// <summary>
        /// Uninstall command
        /// </summary>
        public string UninstallCmd
        {
            get { return _strUninstallCmd; }
            set { _strUninstallCmd = value; }
        }
        #endregion

        #region Module_Info
        /// <summary>
        /// Module Category from Xml
        /// </summary>
        public int ModuleCategory { get; set; }

        /// <summary>
        /// Module Name from Xml
        /// </summary>
        public string ModuleName
        {
            get { return _strModuleName; }
            set { _strModuleName = value; }
        }

        /// <summary>
        /// Version from Xml
        /// </summary>
        public string Version
        {
            get { return _strVersion; }
            set
            {
                // Null is accepted. A 21-character string throws, and the previous version is kept
                // because the field is assigned only after the check.
                if (value != null && value.Length > 20)
                    throw new ArgumentException("Invalid length of Version");
                _strVersion = value;
            }
        }

        /// <summary>
        /// ManuModule Id from Xml
        /// </summary>
        public int ManufacturerModuleId
        {
            get { return _iManufacturerModuleId; }
            set { _iManufacturerModuleId = value; }
        }

        /// <summary>
        /// Manu Id from Xml
        /// </summary>
        public int ManufacturerId
        {
            get { return _iManufacturerId; }
            set { _iManufacturerId = value; }
        }

        #endregion
    }
    #endregion
}
