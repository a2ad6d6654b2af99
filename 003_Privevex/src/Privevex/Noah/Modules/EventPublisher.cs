/*
 * Turns incoming ClientIF event arguments into NotifyEventArgs and raises the public Notify event
 * with them. NoahEvent is the entry point. It calls GetNotificationEventArgs to copy the ids and
 * map the NCEventType to a NotificationType. Unless the mapping gives None, it then reads the
 * combined subscriber delegate from the EventHandlerList and invokes it. Subscribing,
 * unsubscribing and that read all take one lock object, so handlers can be added or removed on
 * other threads while events arrive.
 */
namespace Privevex.Noah.Modules
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using ClientIF;
    using log4net;

    public class EventPublisher : IEventPublisher
    {
        /// <summary>
        /// Shared by all instances and named after the declaring type, which the static constructor
        /// finds through reflection.
        /// </summary>
        private static readonly ILog Logger;
        /// <summary>
        /// Lock guarding _eventHandlerList. The add and remove accessors and the delegate read in
        /// NoahEvent all take it.
        /// </summary>
        private readonly object                       _sync;
        /// <summary>
        /// Stores Notify's subscribers under _NotifyEventKey. AddHandler combines delegates, so a
        /// handler added twice runs twice, and RemoveHandler drops one occurrence.
        /// </summary>
        private readonly EventHandlerList             _eventHandlerList;
        /// <summary>
        /// The list compares keys by reference, so only this exact object retrieves the Notify
        /// delegate.
        /// </summary>
        private readonly object                       _NotifyEventKey;

        static EventPublisher()
        {
            Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        public EventPublisher()
        {
            _sync             = new object();
            _eventHandlerList = new EventHandlerList();
            _NotifyEventKey   = new object();
        }

        /// <summary>
        /// Custom accessors keep subscribers in the handler list rather than in a delegate field.
        /// </summary>
        public event EventHandler Notify
        {
            add
            {
                lock (_sync)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(Resources.Logging.EventHandlerListIsNull);
                    _eventHandlerList.AddHandler(_NotifyEventKey, value);
                }
            }
            remove
            {
                lock (_sync)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug(Resources.Logging.EventHandlerListIsNull);
                    // Removing a handler that was never added leaves the stored delegate
                    // unchanged.
                    _eventHandlerList.RemoveHandler(_NotifyEventKey, value);
                }
            }
        }

        /// <summary>
        /// The mapping runs before the try block. An unrecognized event type therefore throws
        /// ArgumentOutOfRangeException to this method's caller. Exceptions raised inside the try,
        /// from logging or subscribers, are logged as fatal and swallowed.
        /// </summary>
        internal void NoahEvent(INCEventArgs e)
        {
            NotifyEventArgs eventArgs = GetNotificationEventArgs(e);
            try
            {
                // None comes from NCEventType.NONE and from the numeric event types listed near
                // the end of the switch. Those events are logged but reach no subscriber.
                if (eventArgs.Notification != NotificationType.None)
                {
                    if (Logger.IsInfoEnabled)
                        Logger.InfoFormat(
                            Resources.Logging.NotificationTypeInfoFormat,
                            eventArgs.Notification,
                            eventArgs.ActionId,
                            eventArgs.SessionId);
                    // EventHandlerList returns null when nothing has subscribed under this key.
                    // It is read once, under the lock that subscribing takes. The combined
                    // delegate calls subscribers in subscription order, and an exception from one
                    // stops the rest from running.
                    EventHandler handler;
                    lock (_sync)
                        handler = (EventHandler)_eventHandlerList[_NotifyEventKey];
                    if (handler != null)
                        handler(this, eventArgs);
                }
                else
                    if (Logger.IsInfoEnabled)
                    Logger.InfoFormat(
                        Resources.Logging.NotificationTypeInfoFormat,
                        eventArgs.Notification,
                        eventArgs.ActionId,
                        eventArgs.SessionId);
            }
            catch (Exception x)
            {
                // Not rethrown, so the caller never sees an exception thrown by a subscriber.
                Logger.Fatal(Resources.Logging.EventPublisherNoahEventFatal, x);
            }
        }

        /// <summary>
        /// Casts o to INCEventArgs on each read, so an argument of another type throws
        /// InvalidCastException. The ids are copied unchanged, and Notification starts as None
        /// until the switch sets it.
        /// </summary>
        private static NotifyEventArgs GetNotificationEventArgs(object o)
        {
            NotifyEventArgs result = new NotifyEventArgs();
            NCEventType     eventType;

            result.ActionId       = ((INCEventArgs)o).ActionId;
            result.SessionId      = ((INCEventArgs)o).SessionId;
            result.ModuleId       = ((INCEventArgs)o).ModuleId;
            result.ManufacturerId = ((INCEventArgs)o).ManufacturerID;
            result.Notification   = NotificationType.None;
            eventType             = ((INCEventArgs)o).EventType;

            // Named members map one to one, except UNBOUNDACTIONPURGED, which shares
            // UnboundActionRemoved with UNBOUNDACTIONREMOVED. Values written only as casts are
            // grouped by the notification they produce.
            switch (eventType)
            {
            case NCEventType.NONE:
                result.Notification = NotificationType.None;

                break;

            case NCEventType.ACTIONADDED:
                result.Notification = NotificationType.ActionAdded;

                break;

            case NCEventType.ACTIONSADDED:
                result.Notification = NotificationType.ActionsAdded;

                break;

            case NCEventType.ACTIONPURGED:
                result.Notification = NotificationType.ActionPurged;

                break;

            case NCEventType.ACTIONREMOVED:
                result.Notification = NotificationType.ActionRemoved;

                break;

            case NCEventType.ACTIONRESTORED:
                result.Notification = NotificationType.ActionRestored;

                break;

            case NCEventType.ACTIONUPDATED:
                result.Notification = NotificationType.ActionUpdated;

                break;

            case NCEventType.CANSWITCHPATIENTCANCELED:
                result.Notification = NotificationType.CanSwitchPatientCanceled;

                break;

            case NCEventType.LANGUAGECHANGED:
                result.Notification = NotificationType.LanguageChanged;

                break;

            case NCEventType.MANUFACTURERSETUPCHANGED:
                result.Notification = NotificationType.ManufacturerSetupChanged;

                break;

            case NCEventType.MODULEDISCONNECT:
                result.Notification = NotificationType.ModuleDisconnect;

                break;

            case NCEventType.MUSTDISCONNECT:
                result.Notification = NotificationType.MustDisconnect;

                break;

            case NCEventType.PATIENTCHANGED:
                result.Notification = NotificationType.PatientChanged;

                break;

            // Three raw values share one notification: an event whose value is 55 yields
            // PatientUpdated.
            case (NCEventType)27:
            case (NCEventType)55:
            case (NCEventType)56:
                result.Notification = NotificationType.PatientUpdated;

                break;

            case NCEventType.REGIONCHANGED:
                result.Notification = NotificationType.RegionChanged;

                break;

            case NCEventType.RESUMESUSPENDENDRECOVER:
                result.Notification = NotificationType.ResumeSuspendEndRecover;

                break;

            case NCEventType.RESUMESUSPENDSTARTRECOVER:
                result.Notification = NotificationType.ResumeSuspendStartRecover;

                break;

            case NCEventType.SAFETOCLOSE:
                result.Notification = NotificationType.SafeToClose;

                break;

            case NCEventType.SESSIONADDED:
                result.Notification = NotificationType.SessionAdded;

                break;

            case NCEventType.SESSIONREMOVED:
                result.Notification = NotificationType.SessionRemoved;

                break;

            case NCEventType.STATEREESTABLISHED:
                result.Notification = NotificationType.StateReestablished;

                break;

            case NCEventType.UNBOUNDACTIONADDED:
                result.Notification = NotificationType.UnboundActionAdded;

                break;

            case NCEventType.UNBOUNDACTIONPURGED:
            case NCEventType.UNBOUNDACTIONREMOVED:
                result.Notification = NotificationType.UnboundActionRemoved;

                break;

            case NCEventType.UNBOUNDACTIONRESTORED:
                result.Notification = NotificationType.UnboundActionRestored;

                break;

            // Like the group above, these three values all collapse into UnboundActionUpdated.
            case (NCEventType)13:
            case (NCEventType)17:
            case (NCEventType)18:
                result.Notification = NotificationType.UnboundActionUpdated;

                break;

            case NCEventType.USERCHANGED:
                result.Notification = NotificationType.UserChanged;

                break;

            // These three values all yield UserUpdated.
            case (NCEventType)23:
            case (NCEventType)24:
            case (NCEventType)25:
                result.Notification = NotificationType.UserUpdated;

                break;

            // These values are accepted but leave Notification at None. For example, value 8
            // passes the switch without error, and NoahEvent then only logs it and notifies
            // nobody.
            case (NCEventType)8:
            case (NCEventType)9:
            case (NCEventType)19:
            case (NCEventType)28:
            case (NCEventType)29:
            case (NCEventType)30:
            case (NCEventType)31:
            case (NCEventType)32:
            case (NCEventType)34:
            case (NCEventType)35:
            case (NCEventType)40:
            case (NCEventType)41:
            case (NCEventType)42:
            case (NCEventType)43:
            case (NCEventType)44:
            case (NCEventType)45:
            case (NCEventType)47:
            case (NCEventType)48:
            case (NCEventType)49:
            case (NCEventType)50:
            case (NCEventType)51:
            case (NCEventType)59:
            case (NCEventType)60:
                break;

            // Any value not listed, named or numeric, is logged at debug level and rejected with
            // an exception that names parameter o.
            default:
                if (Logger.IsDebugEnabled)
                    Logger.DebugFormat(Resources.Logging.EM_25, eventType);
                throw new ArgumentOutOfRangeException(nameof(o), string.Format("EventPublisher.GetNotificationEventArgs, unrecognized event type: {0}", eventType));
            }

            // Reached only for recognized types, including those left at None.
            if (Logger.IsDebugEnabled)
                Logger.DebugFormat("EventPublisher.GetNotificationEventArgs, event type {0} mapped to {1}", eventType, result.Notification);

            return result;
        }
    }
}
