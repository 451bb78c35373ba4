using RENRALIO.Collections;
using RENRALIO.EC.Persistence;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Typed implementation of NamedValueAccessor with an 'instance change event manager' datatype.
    /// </summary>
    /// <remarks>Useful as a Name Value Pair that must be released to the Owner during-dispose.</remarks>
    internal class InstanceChangeEventManagerAccessor : NamedValueAccessor<InstanceChangeEventManager, InstanceChangeEventManager>
    {
    }
}
