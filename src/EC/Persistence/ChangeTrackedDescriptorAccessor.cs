/*
 * Binds the generic named-value accessor to ChangeTrackedDescriptor for both type arguments and
 * adds no members.
 */
using RENRALIO.Collections;

namespace RENRALIO.EC.Persistence
{
    public class ChangeTrackedDescriptorAccessor : NamedValueAccessor<ChangeTrackedDescriptor, ChangeTrackedDescriptor>
    {
    }
}
