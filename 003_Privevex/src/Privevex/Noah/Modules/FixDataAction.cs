/*
 * Builds an object that, when constructed, takes an instance id derived from its runtime type's
 * hash code.
 */
using System.Runtime.CompilerServices;

namespace Privevex.Noah.Modules
{
    class FixDataAction : IInternalInterface    
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FixDataAction()
        {
            InstanceId = GetNewInstance((uint)GetType().GetHashCode());
        }
    }

}
