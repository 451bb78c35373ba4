// Part of the stand-in repository plug-in: the descriptors the load modifiers ask for, and the folder hierarchy they name.
using System.Collections.Generic;
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.ECSystem.Repository;

namespace StandInRepository
{
    /// <summary>
    /// Attaches to an instance read from a repository the descriptors its load modifiers ask
    /// for. The backing file of a document and the backing folder of a folder are placed in the
    /// working directory as the folder hierarchy lays them out: a folder at the path of the names
    /// of its parent folders and its own name, a document in the folder of its parent under its
    /// file name.
    /// </summary>
    internal static class InstanceDescriptors
    {
        /// <summary>
        /// Attaches the descriptors the load modifiers ask for: file and folder backing, lock,
        /// tracked change and permanent moniker.
        /// </summary>
        internal static void Set(RepositoryConnection connection, RepositoryStore store, StoredInstance stored, ICCLInstance target, LoadModifiers loadModifiers)
        {
            if ((loadModifiers & LoadModifiers.IncludeFileBackedDescriptor) != 0 && stored.FilePath != null)
            {
                FileBackedDescriptorAccessor.SetIn(target,
                    new FileBackedDescriptor(StandInPlugin.ID, GetDocumentPath(connection, store, stored), store.GetFileTime(stored)));
            }
            if ((loadModifiers & LoadModifiers.IncludeFolderBackedDescriptor) != 0 && IsFolder(connection, stored))
            {
                NamedValueAccessor<FolderBackedDescriptor, FolderBackedDescriptor>.SetIn(target,
                    new FolderBackedDescriptor(GetFolderPath(connection, store, stored)));
            }
            if ((loadModifiers & LoadModifiers.IncludeLockDescriptor) != 0)
            {
                LockDescriptorAccessor.SetIn(target, CreateLockDescriptor(connection, stored));
            }
            if ((loadModifiers & LoadModifiers.IncludeChangeTrackedDescriptor) != 0)
            {
                ChangeTrackedDescriptorAccessor.SetIn(target, new ChangeTrackedDescriptor(stored.ChangeState));
            }
            if ((loadModifiers & LoadModifiers.IncludePermanentMoniker) != 0)
            {
                PermanentMonikerDescriptorAccessor.SetIn(target, new MonikerDescriptor(StandInPlugin.GetPermanentMoniker(stored.Id)));
            }
        }

        /// <summary>
        /// Returns the lock of the instance as seen by the user of the connection.
        /// </summary>
        internal static LockDescriptor CreateLockDescriptor(RepositoryConnection connection, StoredInstance stored)
        {
            List<string> owners = new List<string>();
            if (stored.LockState != LockState.NoLock)
            {
                owners.Add(stored.LockOwner);
            }
            return new LockDescriptor(stored.LockState, false,
                stored.LockState != LockState.NoLock && stored.LockOwner == ConnectionUserAccessor.GetFrom(connection), owners);
        }

        /// <summary>
        /// Tells whether the instance is of the repository's folder class.
        /// </summary>
        internal static bool IsFolder(RepositoryConnection connection, StoredInstance stored)
        {
            ICCLan folderClass = RepositoryStandardClassesHelper.FolderClass(connection);
            return folderClass != null && stored.Instance.ClassDefinition.Is(folderClass);
        }

        /// <summary>
        /// Returns the path of the folder relative to the working directory.
        /// </summary>
        internal static string GetFolderPath(RepositoryConnection connection, RepositoryStore store, StoredInstance folder)
        {
            ICCLRelationshipClass parentClass = RepositoryStandardClassesHelper.FolderParentRelationshipClass(connection);
            List<string> names = new List<string>();
            for (StoredInstance current = folder; current != null && names.Count <= store.Instances.Count; current = GetParent(store, current, parentClass))
            {
                FolderPropertiesDescriptor folderProperties = StandardPropertiesHelper.GetFolderPropertiesDescriptor(current.Instance.ClassDefinition);
                names.Insert(0, GetName(current, folderProperties == null ? null : folderProperties.FolderName) ?? current.Id);
            }
            return Path.Combine(names.ToArray());
        }

        /// <summary>
        /// Returns the path of the document's backing file relative to the working directory.
        /// </summary>
        internal static string GetDocumentPath(RepositoryConnection connection, RepositoryStore store, StoredInstance document)
        {
            FilePropertiesDescriptor fileProperties = StandardPropertiesHelper.GetFilePropertiesDescriptor(document.Instance.ClassDefinition);
            string fileName = GetName(document, fileProperties == null ? null : fileProperties.FileName) ?? Path.GetFileName(document.FilePath);

            StoredInstance folder = GetParent(store, document, RepositoryStandardClassesHelper.DocumentParentRelationshipClass(connection));
            return folder == null ? fileName : Path.Combine(GetFolderPath(connection, store, folder), fileName);
        }

        /// <summary>
        /// Returns the instance the parent relationship leads to from the instance, or null.
        /// </summary>
        internal static StoredInstance GetParent(RepositoryStore store, StoredInstance child, ICCLRelationshipClass parentClass)
        {
            if (parentClass == null)
            {
                return null;
            }
            foreach (StoredRelationship relationship in store.GetRelationshipsOf(child.Id))
            {
                if (relationship.SourceId == child.Id && relationship.Relationship.ClassDefinition.Is(parentClass))
                {
                    return store.FindInstance(relationship.TargetId);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the value of the name property, or null when there is none.
        /// </summary>
        private static string GetName(StoredInstance stored, string nameProperty)
        {
            IECPropertyValue name = nameProperty == null ? null : stored.Instance.GetPropertyValue(nameProperty);
            return (name == null || name.IsNull || name.StringValue.Length == 0) ? null : name.StringValue;
        }
    }
}
