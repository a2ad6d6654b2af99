// Stand-in for the enums of the external Noah server (Privevex.Noah.ClientIF), written from their
// callers in 003_Privevex. Values are this stand-in's own.
namespace Privevex.Noah.ClientIF
{
	public enum NoahAppType
	{
		APPLICATION_CLIENT_LOCAL,
		APPLICATION_CLIENT_REMOTE
	}

	/// <summary>Result of IClientCore.ConnectModule; the default value is success.</summary>
	public enum NCRCode
	{
		NCR_OK = 0,
		NCR_ModuleNotRegistered,
		NCR_ModuleCategoryDoNotExist,
		NCR_NoActionAvailable,
		NCR_ModuleAlreadyRunning
	}

	/// <summary>
	/// Server event types. The client reads them under several families of names; a member of one
	/// family that means the same event as a member of another shares its value, so one event
	/// travels ModuleAPI.HandleEvent, the unbound-action handler, the patient's sessions and
	/// EventPublisher. Every value below 61 is one EventPublisher maps (the unnamed ones to None).
	/// </summary>
	public enum NCEventType
	{
		// The events EventPublisher maps by name.
		NONE = 0,
		ACTIONADDED = 1,
		ACTIONSADDED = 2,
		ACTIONPURGED = 3,
		ACTIONREMOVED = 4,
		ACTIONRESTORED = 5,
		ACTIONUPDATED = 6,
		CANSWITCHPATIENTCANCELED = 7,
		LANGUAGECHANGED = 10,
		MANUFACTURERSETUPCHANGED = 11,
		MODULEDISCONNECT = 12,
		MUSTDISCONNECT = 14,
		PATIENTCHANGED = 15,
		REGIONCHANGED = 16,
		RESUMESUSPENDENDRECOVER = 20,
		RESUMESUSPENDSTARTRECOVER = 21,
		SAFETOCLOSE = 22,
		SESSIONADDED = 26,
		SESSIONREMOVED = 33,
		STATEREESTABLISHED = 36,
		UNBOUNDACTIONADDED = 37,
		UNBOUNDACTIONPURGED = 38,
		UNBOUNDACTIONREMOVED = 39,
		UNBOUNDACTIONRESTORED = 46,
		USERCHANGED = 52,
		// EventPublisher maps 13, 17, 18 to UnboundActionUpdated, 23-25 to UserUpdated and
		// 27, 55, 56 to PatientUpdated.

		// Events a patient's session handles (for its own SessionId); EVENT_TYPE_ACTION_UPDATED adds
		// the actions of ActionIds, EVENT_TYPE_UPDATED re-reads the action of ActionId.
		EVENT_TYPE_ACTION_ADDED = ACTIONADDED,
		EVENT_TYPE_ACTION_UPDATED = ACTIONSADDED,
		EVENT_TYPE_ITEMVALUE_ARRIVED = ACTIONRESTORED,
		EVENT_TYPE_UPDATED = ACTIONUPDATED,
		EVENT_TYPE_ACTION_REMOVED = ACTIONREMOVED,
		EVENT_TYPE_REMOVED = ACTIONPURGED,
		EVENT_TYPE_MASTER_STATUS_CHANGED = 61,
		EVENT_TYPE_MASTER_VIEW_CHANGED = 62,

		// Events the unbound-action handler handles.
		UnboundActionAddRequest = UNBOUNDACTIONADDED,
		UnboundActionCreateRequest = UNBOUNDACTIONRESTORED,
		UnboundActionRemoveRequest = UNBOUNDACTIONREMOVED,
		UnboundActionDeleteRequest = UNBOUNDACTIONPURGED,
		UnboundActionUpdateRequest = 13,
		UnboundActionActivateRequest = 17,
		UnboundActionDeactivateRequest = 18,

		// Events ModuleAPI.HandleEvent handles itself.
		PatientClosed = PATIENTCHANGED,
		PatientUpdated = 27,
		PatientSelected = 55,
		PatientDeleted = 56,
		UserLoggedOff = USERCHANGED,
		UserUpdated = 23,
		UserLoggedOn = 24,
		UserDeleted = 25,
		UserLocked = 19,
		LanguageChanged = LANGUAGECHANGED,
		SettingsChanged = MANUFACTURERSETUPCHANGED,
		ServerReconnected = STATEREESTABLISHED,
		NoahShutdown = MUSTDISCONNECT,
		ModuleDeactivated = MODULEDISCONNECT,
		BackupStarted = RESUMESUSPENDSTARTRECOVER,
		BackupCompleted = RESUMESUSPENDENDRECOVER,
		ActionAdded = 8,
		ActionDeleted = 9,
		ActionUpdated = 31,
		ActionsReloaded = 32,
		NoahStarted = 34,
		LicenseChanged = 35,
		ModuleRegistered = 40,
		ModuleUnregistered = 41,
		ModuleUpdated = 42,
		ModuleStarted = 43,
		ModuleActivated = 44,
		SessionAdded = 45,
		SessionDeleted = 47,
		AppointmentAdded = 48,
		AppointmentDeleted = 49,
		AppointmentUpdated = 50,
		ReminderAdded = 51,
		ReminderDeleted = 59,
		ReminderUpdated = 60,
		DatabaseRestored = 28,
		DatabaseChanged = 29,

		// Raised on INoah.NCEvent when an action changes.
		ACTION_CHANGED = ACTIONUPDATED,
		// Raised while the connection is idle; the client drops it.
		NCET_Timeout = 63
	}
}
