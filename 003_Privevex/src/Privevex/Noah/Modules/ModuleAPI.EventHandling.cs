/*
 * Routes one incoming event through the module's state and returns whether any stage handled it. A
 * switch on the event type logs each known event at debug level and, for some types, clears or
 * refreshes the current user or patient, reloads module data, updates server state or sets the
 * shutdown flag. Events the switch does not recognise go to moduleEventHandler, and if still
 * unhandled, to the current patient, through DispatchEvent. A handled event is then forwarded to
 * eventSink, but only when a client connection and a sink both exist.
 */
using System;
using System.Runtime.CompilerServices;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary> NOAH API class.  </summary>
    public sealed partial class ModuleAPI
        : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// The attribute stops the JIT from inlining this method into its callers, so it stays a
        /// separate frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool HandleEvent(INCEventArgs args)
        {
            // Starts as true so that every recognised case counts as handled, even when it only
            // logs. Only the default branch clears it, and that is what lets the later dispatch
            // steps run.
            bool isComplete = true;
            // The type is read once and used both as the switch key and as the first format
            // argument of most debug messages below.
            NCEventType noahEvent = GetEventType(args);
            switch (noahEvent)
            {
                case NCEventType.NoahStarted:
                    // Each debug message sits behind IsDebugEnabled. When debug logging is off,
                    // the resource string and the event parameters are never fetched.
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24704), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ModuleRegistered:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(26900), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ModuleUnregistered:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24068), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ModuleUpdated:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25552), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.UserLoggedOff:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25128), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    // Dropping the cached user also affects later events: UserUpdated and
                    // UserLoggedOn refresh only a non-null CurrentUser, so after this they only
                    // log until a user is set again.
                    this.CurrentUser = null;
                    break;
                case NCEventType.UserDeleted:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25446), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    this.CurrentUser = null;
                    break;
                case NCEventType.UserUpdated:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25234), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    // An update refreshes the cached user with null as the new data. A logon,
                    // below, passes freshly built user data instead.
                    if (this.CurrentUser != null)
                    {
                        RefreshUser(this.CurrentUser, null, true);
                    }
                    break;
                case NCEventType.UserLoggedOn:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25340), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    if (this.CurrentUser != null)
                    {
                        // The new user data is built from the server's host and context plus the
                        // session token. GetServer and GetServerContext are called again for each
                        // argument rather than being read once.
                        RefreshUser(this.CurrentUser, CreateUserData(GetUserKey(GetServerHost(GetServer()), GetServerContext(GetServer())), GetServerContext(GetServer()), GetSessionToken()), true);
                    }
                    break;
                case NCEventType.PatientClosed:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(23318), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    // With a patient open, the closed patient's id is logged. Without one, a
                    // message with no arguments is logged. In both branches the patient is cleared
                    // after the if/else.
                    if (this.CurrentPatient != null)
                    {
                        if (IsDebugEnabled(log))
                        {
                            LogDebugFormat(log, StringResources.Get(23424), GetPatientId(this.CurrentPatient));
                        }
                    }
                    else
                    {
                        this.CurrentPatient = null;
                        if (IsDebugEnabled(log))
                        {
                            LogDebugFormatArgs(log, StringResources.Get(23478), new object[0]);
                        }
                    }
                    // Runs whichever branch was taken above, so CurrentPatient is always null once
                    // PatientClosed has been handled.
                    this.CurrentPatient = null;
                    break;
                case NCEventType.PatientDeleted:
                    if (IsDebugEnabled(log))
                    {
                        // This message takes the event data rather than the two event parameters
                        // used by the other cases.
                        LogDebugFormat(log, StringResources.Get(26714), noahEvent, GetEventData(args));
                    }
                    this.CurrentPatient = null;
                    break;
                case NCEventType.ActionAdded:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24174), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    // Any change to actions reloads module data from GetModuleData. ActionDeleted,
                    // ActionUpdated and ActionsReloaded do the same.
                    ReloadModuleData(GetModuleData());
                    break;
                case NCEventType.ActionDeleted:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24492), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    ReloadModuleData(GetModuleData());
                    break;
                case NCEventType.ActionUpdated:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24280), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    ReloadModuleData(GetModuleData());
                    break;
                case NCEventType.SessionAdded:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24810), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.UserLocked:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24916), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    // A locked user is dropped just as on log-off or deletion, so later user
                    // refreshes are skipped until a user is set again.
                    this.CurrentUser = null;
                    break;
                case NCEventType.SessionDeleted:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(23962), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ActionsReloaded:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25022), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    ReloadModuleData(GetModuleData());
                    break;
                case NCEventType.AppointmentAdded:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24386), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.AppointmentDeleted:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(24598), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.AppointmentUpdated:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(27006), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ReminderAdded:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(27112), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ReminderDeleted:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(27218), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ReminderUpdated:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25764), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.SettingsChanged:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25976), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.LicenseChanged:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(26082), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.LanguageChanged:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(26188), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ServerReconnected:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25658), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    // A reconnect passes the current server to UpdateServerState with false.
                    // Session, appointment, reminder, settings, licence, language, backup and
                    // restore events only log.
                    UpdateServerState(GetServer(), false);
                    break;
                case NCEventType.BackupStarted:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(25870), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.BackupCompleted:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(23856), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.DatabaseRestored:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(23538), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.DatabaseChanged:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(26294), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    // LogMessage is not behind IsDebugEnabled, so this message is written at every
                    // log level. The cached patient is then dropped.
                    LogMessage(log, StringResources.Get(26400));
                    this.CurrentPatient = null;
                    break;
                case NCEventType.PatientSelected:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(26608), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    if (this.CurrentPatient != null)
                    {
                        // Mirrors the logon case for users. New patient data is built from the
                        // server's host, context and session token, but only when a patient is
                        // already cached.
                        RefreshPatient(this.CurrentPatient, CreatePatientData(GetPatientKey(GetServerHost(GetServer()), GetServerContext(GetServer())), GetServerContext(GetServer()), GetSessionToken()), true);
                    }
                    break;
                case NCEventType.PatientUpdated:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(26502), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    if (this.CurrentPatient != null)
                    {
                        // Refreshes the cached patient with null as the new data, matching how
                        // UserUpdated refreshes the user.
                        RefreshPatient(this.CurrentPatient, null, true);
                    }
                    break;
                case NCEventType.NoahShutdown:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(23644), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    // This method only sets the shutdown flag; nothing here reads it or resets it.
                    noahShuttingDown = true;
                    break;
                case NCEventType.ModuleStarted:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(23750), noahEvent, GetEventParam1(args), GetEventParam2(args));
                    }
                    break;
                case NCEventType.ModuleActivated:
                    if (IsDebugEnabled(log))
                    {
                        // Activation and deactivation messages take only the event type, without
                        // the two event parameters.
                        LogDebugFormat(log, StringResources.Get(26796), noahEvent);
                    }
                    break;
                case NCEventType.ModuleDeactivated:
                    if (IsDebugEnabled(log))
                    {
                        LogDebugFormat(log, StringResources.Get(26848), noahEvent);
                    }
                    break;
                default:
                    // An unrecognised type is marked unhandled, which sends it to the dispatch
                    // chain below.
                    isComplete = false;
                    break;
            }
            if (!isComplete)
            {
                // moduleEventHandler gets the first chance at an event the switch did not
                // recognise. Its result becomes the handled flag.
                isComplete = DispatchEvent(moduleEventHandler, args);
            }
            // The current patient gets the event only when the module handler left it unhandled
            // and a patient is cached. With no patient, the event stays unhandled.
            if (!isComplete && this.CurrentPatient != null)
            {
                isComplete = DispatchEvent(this.CurrentPatient, args);
            }
            // Only handled events are forwarded, and only when clientConnection and eventSink are
            // both non-null. An event that no stage handled is never forwarded.
            if (isComplete && clientConnection != null && eventSink != null)
            {
                ForwardEvent(eventSink, args);
            }
            // True if the switch recognised the event or either dispatch handled it; false
            // otherwise.
            return isComplete;
        }
    }
}
