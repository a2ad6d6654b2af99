using System;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The publisher a module subscribes to for server notifications (ModuleAPI.EventPublisher).
    /// The EventArgs of Notify is a NotifyEventArgs.
    /// </summary>
    public interface IEventPublisher
    {
        event EventHandler Notify;
    }
}
