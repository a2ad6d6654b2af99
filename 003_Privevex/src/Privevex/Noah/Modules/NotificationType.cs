namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The kind of a notification raised by EventPublisher.Notify (NotifyEventArgs.Notification).
    /// None is never published.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// As the first member, None is default(NotificationType), so an unset field never equals a
        /// published notification.
        /// </summary>
        None,
        ActionAdded,
        ActionsAdded,
        ActionPurged,
        ActionRemoved,
        ActionRestored,
        ActionUpdated,
        CanSwitchPatientCanceled,
        LanguageChanged,
        ManufacturerSetupChanged,
        ModuleDisconnect,
        MustDisconnect,
        PatientChanged,
        PatientUpdated,
        RegionChanged,
        ResumeSuspendEndRecover,
        ResumeSuspendStartRecover,
        SafeToClose,
        SessionAdded,
        SessionRemoved,
        StateReestablished,
        UnboundActionAdded,
        UnboundActionRemoved,
        UnboundActionRestored,
        UnboundActionUpdated,
        UserChanged,
        UserUpdated
    }
}
