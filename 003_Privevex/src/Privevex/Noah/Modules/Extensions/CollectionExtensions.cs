using System.Collections;


namespace Privevex.Noah.Modules.Extensions
{
    /// <summary>
    /// Collection helpers
    /// </summary>
    internal static class CollectionExtensions
    {
        /// <summary>
        /// True when the object is null or a collection without elements
        /// </summary>
        public static bool IsNullOrEmpty(this object aObj)
        {
            // The null check short-circuits, so GetCount is never called with null.
            return aObj == null || GetCount(aObj) == 0;
        }

        /// <summary>
        /// Number of elements of a collection
        /// </summary>
        internal static int GetCount(object aObj)
        {
            // Any value that is not an ICollection throws InvalidCastException here, so only
            // collections can be passed.
            return ((ICollection)aObj).Count;
        }
    }
    
}
