namespace Privevex.Noah.Modules.Resources
{
    /// <summary>
    /// Log messages of EventPublisher.
    /// </summary>
    internal static class Logging
    {
        /// <summary>Written when a handler is added to or removed from Notify's handler list.</summary>
        internal const string EventHandlerListIsNull = "EventPublisher: Notify handler list changed.";

        /// <summary>Arguments: notification, action id, session id.</summary>
        internal const string NotificationTypeInfoFormat = "EventPublisher: notification {0}, action {1}, session {2}.";

        /// <summary>Written when a Notify subscriber threw; the exception is not rethrown.</summary>
        internal const string EventPublisherNoahEventFatal = "EventPublisher.NoahEvent: a Notify subscriber failed.";

        /// <summary>Argument: the event type that has no notification mapping.</summary>
        internal const string EM_25 = "EventPublisher: unrecognized event type {0}.";
    }
}
