/*
 * Enumerates feature and setting identifiers, grouped by an underscore prefix such as Help, Print,
 * Search_Advanced, Import, Export, View, BackupSettings, UserLevel and Database.
 */
namespace Privevex.Noah.EQATECLog
{
    /// <summary>
    /// Members carry no explicit values, so each takes its position counting from zero:
    /// Help_NoahHelp is 0 and Help_OnlineSupport is 1, and inserting a member anywhere renumbers
    /// every member after it.
    /// </summary>
    public enum DataCollectorFeatureLog
    {
        // Help.
        Help_NoahHelp,
        Help_OnlineSupport,
        Help_AboutNoah,
        Help_CheckForUpdates,
        // Print.
        Print_SingleGraph,
        Print_LeftAndRightGraph,
        Print_SpeechGraphTable,
        // Search_Advanced_personalizado
        Search_Advanced_PersonalData,
        Search_Advanced_AddressData,
        Search_Advanced_UserActivity,
        Search_Advanced_PatientActivity,
        Search_Advanced_Devices,
        Search_Advanced_HearingLoss,
        Search_Advanced_Multiple,
        // Import.
        Import_nhax,
        Import_nha,
        Import_csv,
        Import_xml,
        // Export.
        Export_nhax,
        Export_nha,
        Export_csv,
        Export_xml,
        // Patient_Advanced
        Patient_Advanced,
        Patient_Advanced_Configure,
        // View,
        View_Mixed,
        View_List,
        View_Detail,
        // Restart Client/Services
        RestartServices_ClientService,
        // Numero Paciente Automatico
        PatientNumber_Manual,
        PatientNumber_Automatic,
        // Software Update.
        Softwareupdate_Enabled,
        Softwareupdate_Disabled,
        // HIPAA log.
        HIPAALog_Enabled,
        HIPAALog_Disabled,
        // BackupSettings.
        BackupSettings_Disabled,
        BackupSettings_EnabledDaily,
        BackupSettings_EnabledWeekly,
        BackupSettings_EnabledTimeUndefined,
        // Activa User level (Authentication MODE.)
        UserLevel_Administrator,
        UserLevel_Level1,
        UserLevel_Level2,
        // Modules.
        Modules,
        // Database.
        Database_MSSQLServer,
        Database_MSSQLCE,
        // Busqueda avanzada de itinerarios, test box, eartips... etc.
        Search_Advanced_Journals,
        // Noah error
        Noah4Error,
    }
}
