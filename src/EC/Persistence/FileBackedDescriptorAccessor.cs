/*
 * Binds the generic named-value accessor to FileBackedDescriptor for both type arguments and adds
 * no members.
 */
using RENRALIO.Collections;

namespace RENRALIO.EC.Persistence
{
    public class FileBackedDescriptorAccessor : NamedValueAccessor<FileBackedDescriptor, FileBackedDescriptor>
    {
    }
}
