namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Base of every object the module API hands out: each one carries the id that the server
    /// gave it, which the collections use to find and remove it.
    /// </summary>
    public abstract class NoahObjectBase
    {
        protected NoahObjectBase()
        {
        }

        public int Id { get; protected internal set; }
    }
}
