namespace Privevex.Noah.Modules
{
    /// <summary>
    /// A protocol a module speaks, identified by its number.
    /// </summary>
    public class Protocol
    {
        public Protocol()
        {
        }

        public Protocol(Protocol other)
        {
            this.Number = other.Number;
        }

        public int Number { get; set; }
    }
}
