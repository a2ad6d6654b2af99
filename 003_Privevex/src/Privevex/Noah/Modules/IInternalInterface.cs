using System.Threading;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// Base of the library's internal objects: each one takes an instance id at construction.
    /// </summary>
    internal abstract class IInternalInterface
    {
        private static int created;

        internal uint InstanceId { get; set; }

        /// <summary>
        /// A new instance id from the seed: every call gives a different id, also for one seed.
        /// </summary>
        protected static uint GetNewInstance(uint seed)
        {
            return unchecked(seed + (uint)Interlocked.Increment(ref created));
        }
    }
}
