/*
 * Maps instances that carry a FolderBackedDescriptor to folder locations under the inherited
 * working directory, and declares folder resources unhashable. GetDescriptor is the shared guard
 * that rejects null instances and instances lacking the descriptor before any path is built.
 */
using System;
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.Persistence.FileSystemResource
{
    /// <summary>
    /// This resource manager handles instances backed by file system folders.
    /// </summary>
    public class FolderResourceManager : CachedResourceManager
    {
        public FolderResourceManager(RepositoryConnection connection)
            : base(connection)
        { }

        #region Utility Methods
        /// <summary>
        /// Throws rather than returning null, so callers can use the descriptor without checking
        /// it.
        /// </summary>
        private static FolderBackedDescriptor GetDescriptor(ICCLInstance instance)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            FolderBackedDescriptor descriptor;
            if (!NamedValueAccessor<FolderBackedDescriptor, FolderBackedDescriptor>.TryGetFrom(instance, out descriptor))
            {
                throw ThrowingPolicy.Apply(new FolderBackedDescriptorMissingException("The folder resource manager can only act on instances with FolderBackedDescriptors"));
            }
            return descriptor;
        }

        /// <summary>
        /// Gets the location associated with the given instance.
        /// </summary>
        public string GetFolderLocation(ICCLInstance instance)
        {
            FolderBackedDescriptor descriptor = GetDescriptor(instance);

            // Path.Combine returns the second argument unchanged when it is rooted, so a
            // descriptor holding an absolute path ignores WorkingDirectory.
            return Path.Combine(this.WorkingDirectory, descriptor.RelativePath);
        }
       
        public override bool IsHashable()
        {
            //Folder resources can not be hashed.
            return false;
        }
        /// <summary>
        /// A null instance gets ArgumentNullException; every other instance gets
        /// HashNotSupportedException, so this never returns.
        /// </summary>
        public override string GetHash(ICCLInstance instance)
        {
            // Check the input variables.
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            throw ThrowingPolicy.Apply(new HashNotSupportedException("Folder resources are not hashable."));
        }
        #endregion
    }
}
