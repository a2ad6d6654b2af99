namespace Privevex.Noah.Modules.Internal
{
    /// <summary>
    /// The event sink ModuleAPI creates with its EventPublisher: the dispatcher that hands each
    /// forwarded server event to the publisher on its own worker thread.
    /// </summary>
    internal sealed class Subscriber : FENRATEC.EventDispatcher
    {
        internal Subscriber(EventPublisher publisher)
            : base(publisher)
        {
        }
    }
}
