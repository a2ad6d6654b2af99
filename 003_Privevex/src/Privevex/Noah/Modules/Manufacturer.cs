namespace Privevex.Noah.Modules
{
    /// <summary>
    /// A manufacturer registered on the server. Its id is the upper 16 bits of the ids of its
    /// modules.
    /// </summary>
    public class Manufacturer : NoahObjectBase
    {
        internal Manufacturer(int id, int code)
        {
            this.Id = id;
            this.Code = code;
        }

        public int ID
        {
            get { return this.Id; }
        }

        /// <summary>The manufacturer code the server identifies patients' external ids by.</summary>
        public int Code { get; private set; }
    }
}
