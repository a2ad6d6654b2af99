namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The manufacturers registered on the server.
    /// </summary>
    public class Manufacturers : NoahObjectCollection<Manufacturer>
    {
        internal Manufacturers()
        {
        }
    }
}
