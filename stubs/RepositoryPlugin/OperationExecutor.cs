// Part of the stand-in repository plug-in: runs persistence operations and change sets on a repository.
using System;
using System.Collections.Generic;
using System.IO;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;

namespace StandInRepository
{
    /// <summary>
    /// Runs operation sequences on instances of a repository, one instance after the other, and
    /// reports the result of each instance to the batch execution controller: the instance as
    /// the sequence left it, or the error of the operation that failed, which ends the sequence
    /// for that instance. The repository is written back after every operation. Before each
    /// instance the controller is asked whether the batch may go on. A change set is committed
    /// the same way, its new, changed and deleted elements each running the pre-commit
    /// operations, its write and the post-commit operations. Each write raises the instance change
    /// events the connection's options ask for; the changed event of a batch comes at its end.
    /// </summary>
    internal class OperationExecutor
    {
        #region Fields

        private readonly RepositoryConnection m_connection;
        private readonly RepositoryConnection m_sourceConnection;
        private readonly RepositoryStore m_store;
        private readonly string m_user;
        private readonly LoadModifiers m_loadModifiers;
        private readonly WriteModifiers m_writeModifiers;
        private readonly BatchExecutionController<ICCLInstance> m_controller;
        private ChangeSet m_changeSet;
        private readonly List<ICCLRelationshipInstance> m_deferredRelationships = new List<ICCLRelationshipInstance>();
        private readonly InstanceChangeEventManager m_events;
        private readonly Dictionary<string, ICCLInstance> m_originals = new Dictionary<string, ICCLInstance>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the executor for a connection's repository. Backing files are read from the
        /// working directory of the source connection that the extended parameters name, or else
        /// of this connection.
        /// </summary>
        internal OperationExecutor(RepositoryConnection connection, RepositoryStore store, LoadModifiers loadModifiers,
            WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> controller, IExtendedParameters extendedParameters)
        {
            m_connection = connection;
            if (!NamedValueAccessor<SourceRepositoryConnectionAccessor, RepositoryConnection>.TryGetFrom(extendedParameters, out m_sourceConnection))
            {
                m_sourceConnection = connection;
            }
            m_store = store;
            m_user = ConnectionUserAccessor.GetFrom(connection);
            m_loadModifiers = loadModifiers;
            m_writeModifiers = writeModifiers;
            m_controller = controller;
            m_events = new InstanceChangeEventManager(connection);
        }

        #endregion

        #region Batches

        /// <summary>
        /// Runs the operation sequence on each instance, then raises the changed event of what
        /// was written.
        /// </summary>
        internal void Execute(IEnumerable<ICCLInstance> instances, IList<ECOperation> operationSequence)
        {
            try
            {
                foreach (ICCLInstance instance in new List<ICCLInstance>(instances))
                {
                    Run(instance, operationSequence);
                }
            }
            finally
            {
                m_events.TriggerInstanceChangedEvent(ChangeClassification.Do);
            }
        }

        /// <summary>
        /// Commits the new, changed and deleted elements of the change set: first the instances
        /// and then the relationships that are new, then the changed ones, then the deleted
        /// relationships and instances. A changed instance writes the properties the change set
        /// recorded as changed, or all its values when it recorded none. A relationship a new
        /// instance holds is written with the instance at its other end; one whose other end the
        /// repository does not hold after the commit is reported as failed. Then the changed event
        /// of what was written is raised.
        /// </summary>
        internal void Commit(ChangeSet changeSet, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence)
        {
            m_changeSet = changeSet;
            List<ICCLInstance>[] groups = new List<ICCLInstance>[6];
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i] = new List<ICCLInstance>();
            }
            foreach (ICCLInstance instance in changeSet.GetEnumerable(ChangeSetEnumeratorFlags.ExcludeExistingElements))
            {
                int relationship = instance is ICCLRelationshipInstance ? 1 : 0;
                switch (changeSet.GetState(instance))
                {
                    case ChangeSetElementState.New:
                        groups[relationship].Add(instance);
                        break;
                    case ChangeSetElementState.Modified:
                        groups[2 + relationship].Add(instance);
                        break;
                    case ChangeSetElementState.Deleted:
                        groups[5 - relationship].Add(instance);
                        break;
                }
            }

            try
            {
                for (int i = 0; i < groups.Length; i++)
                {
                    PersistenceOperation write = i < 2 ? (PersistenceOperation)PersistenceOperation.Insert
                        : i < 4 ? (PersistenceOperation)PersistenceOperation.Update : PersistenceOperation.Delete;
                    List<ECOperation> sequence = new List<ECOperation>();
                    if (preCommitSequence != null)
                    {
                        sequence.AddRange(preCommitSequence);
                    }
                    sequence.Add(write);
                    if (postCommitSequence != null)
                    {
                        sequence.AddRange(postCommitSequence);
                    }
                    foreach (ICCLInstance instance in groups[i])
                    {
                        Run(instance, sequence);
                    }
                }

                foreach (ICCLRelationshipInstance relationship in m_deferredRelationships)
                {
                    m_controller.RaiseExecutionResultAvailable(new ExecutionResult<ICCLInstance>(
                        OperationSequenceHelper.CreateSequence(PersistenceOperation.Insert), relationship,
                        new ExecutionError(0, new RelationshipEndpointNotExistException("The repository holds no instance at an end of the relationship " + relationship + ".")),
                        StandInPlugin.ID));
                }
            }
            finally
            {
                m_events.TriggerInstanceChangedEvent(ChangeClassification.Do);
            }
        }

        /// <summary>
        /// Runs the sequence on one instance and reports its result. A sequence holding a lock
        /// operation that runs only under a held lock fails at once when the user does not hold
        /// the instance's lock. The instance gets the descriptors the load modifiers ask for.
        /// </summary>
        private void Run(ICCLInstance instance, IList<ECOperation> operationSequence)
        {
            string reason;
            if (!m_controller.CanContinue(out reason))
            {
                throw ThrowingPolicy.Apply(new BatchExecutionTerminatedException(reason));
            }

            ExecutionError error = null;
            int index = 0;
            try
            {
                foreach (ECOperation operation in operationSequence)
                {
                    ManageLockOperation manageLock = operation as ManageLockOperation;
                    if (manageLock != null && manageLock.OnlyExecuteIfLockHeld && !HoldsLock(Find(instance)))
                    {
                        throw ThrowingPolicy.Apply(new LockRequiredException("The lock of '" + instance + "' is not held by " + m_user + "."));
                    }
                }
                for (index = 0; index < operationSequence.Count; index++)
                {
                    Execute(operationSequence[index], instance, operationSequence);
                    m_store.Save();
                }

                StoredInstance stored = instance is ICCLRelationshipInstance ? null : m_store.FindInstance(instance.InstanceId);
                if (stored != null)
                {
                    InstanceDescriptors.Set(m_connection, m_store, stored, instance, m_loadModifiers);
                }
            }
            catch (BatchExecutionTerminatedException)
            {
                throw;
            }
            catch (Exception e)
            {
                error = new ExecutionError(index, e);
            }
            m_controller.RaiseExecutionResultAvailable(new ExecutionResult<ICCLInstance>(operationSequence, instance, error, StandInPlugin.ID));
        }

        /// <summary>
        /// Executes one operation on the instance. An operation the repository does not support is
        /// skipped when it may be ignored and fails otherwise.
        /// </summary>
        private void Execute(ECOperation operation, ICCLInstance instance, IList<ECOperation> operationSequence)
        {
            if (operation is InsertOrUpdateOperation)
            {
                if (IsStored(instance))
                {
                    Update(instance, ((InsertOrUpdateOperation)operation).InsertOrUpdateRelatedInstances);
                }
                else
                {
                    Insert(instance);
                }
            }
            else if (operation is InsertOperation)
            {
                Insert(instance);
            }
            else if (operation is UpdateOperation)
            {
                Update(instance, ((UpdateOperation)operation).InsertOrUpdateRelatedInstances);
            }
            else if (operation is ReplaceOperation)
            {
                Replace(instance);
            }
            else if (operation is DeleteOperation)
            {
                Delete(instance);
            }
            else if (operation is RefreshInstanceOperation)
            {
                Refresh(instance);
            }
            else if (operation is ObtainLockOperation)
            {
                ObtainLock(Find(instance));
            }
            else if (operation is ManageLockOperation)
            {
                ManageLock((ManageLockOperation)operation, Find(instance));
            }
            else if (operation is RetrieveBackingFileOperation)
            {
                Retrieve((RetrieveBackingFileOperation)operation, instance, ContainsObtainLock(operationSequence));
            }
            else if (operation is RemoveBackingFileOperation)
            {
                RemoveLocalFile(operation, instance);
            }
            else if (operation is PurgeLocalBackingFileOperation)
            {
                PurgeLocalFile((PurgeLocalBackingFileOperation)operation, instance);
            }
            else if (operation is ExportBackingFileOperation)
            {
                Export((ExportBackingFileOperation)operation, instance);
            }
            else if (operation is SetPropertyValueOperation)
            {
                SetPropertyValue((SetPropertyValueOperation)operation, instance);
            }
            else if (operation is UpdatePropertyValueOperation)
            {
                UpdatePropertyValue((UpdatePropertyValueOperation)operation, instance);
            }
            else if (operation is ClearChangeTrackedOperation)
            {
                Find(instance).ChangeState = ChangeTrackedState.Unchanged;
            }
            else if (operation is SuspendChangeTrackedOperation)
            {
                Find(instance).TrackingSuspended = true;
            }
            else if (operation is ResumeChangeTrackedOperation)
            {
                Find(instance).TrackingSuspended = false;
            }
            else if (!operation.IgnoreIfNotSupported)
            {
                throw ThrowingPolicy.Apply(new NotSupportedException("The stand-in repository does not support the operation " + operation.GetType().Name + "."));
            }
        }

        #endregion

        #region Writing instances

        /// <summary>
        /// Inserts an instance, with a new id when it has none, together with the relationships it
        /// holds that the repository does not hold yet, and its backing file when the write
        /// modifiers include backing files. A relationship is inserted with its ends, which the
        /// repository must hold.
        /// </summary>
        private void Insert(ICCLInstance instance)
        {
            CheckClass(instance.ClassDefinition);
            ICCLRelationshipInstance relationship = instance as ICCLRelationshipInstance;
            if (relationship != null)
            {
                m_deferredRelationships.Remove(relationship);
                StoredRelationship stored = m_store.FindRelationship(relationship.InstanceId);
                if (m_changeSet != null && stored != null && stored.SourceId == relationship.Source.InstanceId && stored.TargetId == relationship.Target.InstanceId)
                {
                    return;
                }
                InsertRelationship(relationship);
                return;
            }

            if (string.IsNullOrEmpty(instance.InstanceId))
            {
                instance.InstanceId = Guid.NewGuid().ToString();
            }
            if (m_store.FindInstance(instance.InstanceId) != null)
            {
                throw ThrowingPolicy.Apply(new DuplicateInstanceException("The repository holds an instance '" + instance.InstanceId + "' already."));
            }
            List<ICCLRelationshipInstance> relationships = GetNewRelationships(instance);

            ICCLInstance values = instance.ClassDefinition.CreateInstance();
            values.InstanceId = instance.InstanceId;
            StoredInstance inserted = new StoredInstance(values);
            inserted.RecordChange(ChangeTrackedState.Created);
            Write(instance, null, ChangeSetElementState.New, delegate
            {
                InstanceValues.CopyAll(instance, values);
                WriteBackingFile(instance, inserted);
                m_store.Add(inserted);
            });

            foreach (ICCLRelationshipInstance newRelationship in relationships)
            {
                InsertRelationship(newRelationship);
            }
            foreach (ICCLRelationshipInstance deferred in m_deferredRelationships.ToArray())
            {
                if (IsStored(deferred.Source) && IsStored(deferred.Target))
                {
                    m_deferredRelationships.Remove(deferred);
                    InsertRelationship(deferred);
                }
            }
            CreateLocalFolder(inserted);
        }

        /// <summary>
        /// Writes the values of an instance over the stored ones: the properties the change set
        /// recorded as changed, or else all the values the instance holds. Inserts the
        /// relationships it holds that the repository does not hold yet and, when asked to,
        /// writes those it holds already. Writes the backing file when the write modifiers include
        /// backing files and the local file differs from the repository's.
        /// </summary>
        private void Update(ICCLInstance instance, bool updateRelationships)
        {
            ICCLRelationshipInstance relationship = instance as ICCLRelationshipInstance;
            if (relationship != null)
            {
                UpdateRelationship(relationship);
                return;
            }

            StoredInstance stored = Find(instance);
            CheckNotLockedByOther(stored);
            List<ICCLRelationshipInstance> relationships = GetNewRelationships(instance);

            Write(instance, stored.Instance, ChangeSetElementState.Modified, delegate
            {
                List<IECPropertyValue> changed = new List<IECPropertyValue>();
                if (m_changeSet != null)
                {
                    IEnumerator<IECPropertyValue> changedProperties = m_changeSet.GetChangedPropertiesEnumerator(instance);
                    while (changedProperties.MoveNext())
                    {
                        changed.Add(changedProperties.Current);
                    }
                }
                if (changed.Count == 0)
                {
                    InstanceValues.CopyAll(instance, stored.Instance);
                }
                foreach (IECPropertyValue value in changed)
                {
                    InstanceValues.SetValue(stored.Instance, value.AccessString, value.IsNull ? null : value.StringValue);
                }
                stored.RecordChange(ChangeTrackedState.Modified);
                WriteBackingFile(instance, stored);
            });

            foreach (ICCLRelationshipInstance newRelationship in relationships)
            {
                InsertRelationship(newRelationship);
            }
            if (updateRelationships)
            {
                foreach (ICCLRelationshipInstance heldRelationship in instance.GetRelationshipInstances())
                {
                    if (!relationships.Contains(heldRelationship))
                    {
                        UpdateRelationship(heldRelationship);
                    }
                }
            }
            CreateLocalFolder(stored);
        }

        /// <summary>
        /// Puts the values of the instance in the place of all the stored ones.
        /// </summary>
        private void Replace(ICCLInstance instance)
        {
            ICCLRelationshipInstance relationship = instance as ICCLRelationshipInstance;
            if (relationship != null)
            {
                InstanceValues.Clear(FindRelationship(relationship).Relationship);
                UpdateRelationship(relationship);
                return;
            }

            StoredInstance stored = Find(instance);
            CheckNotLockedByOther(stored);
            Write(instance, stored.Instance, ChangeSetElementState.Modified, delegate
            {
                InstanceValues.Clear(stored.Instance);
                InstanceValues.CopyAll(instance, stored.Instance);
                stored.RecordChange(ChangeTrackedState.Modified);
            });
        }

        /// <summary>
        /// Deletes an instance with its relationships and its backing file; a folder goes with
        /// everything in it. Deletes a relationship alone.
        /// </summary>
        private void Delete(ICCLInstance instance)
        {
            ICCLRelationshipInstance relationship = instance as ICCLRelationshipInstance;
            if (relationship != null)
            {
                StoredRelationship storedRelationship = FindRelationship(relationship);
                Write(relationship, null, ChangeSetElementState.Deleted, delegate { m_store.Remove(storedRelationship); });
                return;
            }

            List<StoredInstance> deleted = new List<StoredInstance>();
            AddWithContents(new RepositoryHierarchy(m_connection, m_store), Find(instance), deleted);
            foreach (StoredInstance stored in deleted)
            {
                CheckNotLockedByOther(stored);
            }
            foreach (StoredInstance stored in deleted)
            {
                Write(stored.Instance, null, ChangeSetElementState.Deleted, delegate { m_store.Remove(stored); });
            }
        }

        /// <summary>
        /// Adds the instance and, for a folder, the folders and documents under it.
        /// </summary>
        private static void AddWithContents(RepositoryHierarchy hierarchy, StoredInstance stored, List<StoredInstance> instances)
        {
            if (instances.Contains(stored))
            {
                return;
            }
            instances.Add(stored);
            if (hierarchy.IsFolder(stored))
            {
                foreach (StoredInstance child in hierarchy.GetChildren(stored))
                {
                    AddWithContents(hierarchy, child, instances);
                }
            }
        }

        /// <summary>
        /// Puts the stored values in the place of those the instance holds.
        /// </summary>
        private void Refresh(ICCLInstance instance)
        {
            ICCLRelationshipInstance relationship = instance as ICCLRelationshipInstance;
            ICCLInstance stored = relationship != null ? FindRelationship(relationship).Relationship : Find(instance).Instance;
            InstanceValues.Clear(instance);
            InstanceValues.CopyAll(stored, instance);
        }

        /// <summary>
        /// Sets the value of a property of the instance, in the repository and in the instance.
        /// </summary>
        private void SetPropertyValue(SetPropertyValueOperation operation, ICCLInstance instance)
        {
            StoredInstance stored = Find(instance);
            CheckNotLockedByOther(stored);
            IECPropertyValue value = FindValue(stored, operation.PropertyName);
            Write(instance, stored.Instance, ChangeSetElementState.Modified, delegate
            {
                if (operation.Value == null)
                {
                    value.SetToNull();
                }
                else
                {
                    value.NativeValue = operation.Value;
                }
                InstanceValues.SetValue(instance, operation.PropertyName, value.IsNull ? null : value.StringValue);
                stored.RecordChange(ChangeTrackedState.Modified);
            });
        }

        /// <summary>
        /// Applies the operator of the operation to the numeric value of a property, in the
        /// repository and in the instance; a null value stays null.
        /// </summary>
        private void UpdatePropertyValue(UpdatePropertyValueOperation operation, ICCLInstance instance)
        {
            StoredInstance stored = Find(instance);
            CheckNotLockedByOther(stored);
            IECPropertyValue value = FindValue(stored, operation.PropertyName);
            if (value.IsNull)
            {
                return;
            }
            Write(instance, stored.Instance, ChangeSetElementState.Modified, delegate
            {
                value.DoubleValue = operation.Apply(value.DoubleValue);
                InstanceValues.SetValue(instance, operation.PropertyName, value.StringValue);
                stored.RecordChange(ChangeTrackedState.Modified);
            });
        }

        private static IECPropertyValue FindValue(StoredInstance stored, string propertyName)
        {
            IECPropertyValue value = stored.Instance.FindPropertyValue(propertyName, true, false, false);
            if (value == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.PropertyNotFound(propertyName));
            }
            return value;
        }

        #endregion

        #region Writing relationships

        /// <summary>
        /// Returns the relationships the instance holds that the repository does not hold yet,
        /// checking that their other ends are held. A relationship whose id the repository holds
        /// for a relationship between other instances is new, and gets a new id. In a change set,
        /// a relationship whose other end is not held yet is kept back for the insert of that end.
        /// </summary>
        private List<ICCLRelationshipInstance> GetNewRelationships(ICCLInstance instance)
        {
            List<ICCLRelationshipInstance> relationships = new List<ICCLRelationshipInstance>();
            foreach (ICCLRelationshipInstance relationship in instance.GetRelationshipInstances())
            {
                StoredRelationship held = relationship.InstanceId == null ? null : m_store.FindRelationship(relationship.InstanceId);
                if (held != null && held.SourceId == relationship.Source?.InstanceId && held.TargetId == relationship.Target?.InstanceId)
                {
                    continue;
                }
                if (held != null)
                {
                    relationship.InstanceId = Guid.NewGuid().ToString();
                }
                ICCLInstance otherEnd = ReferenceEquals(relationship.Source, instance) ? relationship.Target : relationship.Source;
                if (otherEnd == null || otherEnd.InstanceId == null || m_store.FindInstance(otherEnd.InstanceId) == null)
                {
                    if (m_changeSet != null)
                    {
                        if (!m_deferredRelationships.Contains(relationship))
                        {
                            m_deferredRelationships.Add(relationship);
                        }
                        continue;
                    }
                    throw ThrowingPolicy.Apply(new RelationshipEndpointNotExistException("The repository holds no instance at the other end of the relationship " + relationship + "."));
                }
                CheckClass(relationship.ClassDefinition);
                relationships.Add(relationship);
            }
            return relationships;
        }

        /// <summary>
        /// Inserts a relationship, with a new id when it has none. Its ends must be held, and each
        /// end may not get more relationships of the class than the cardinality of the other end
        /// allows.
        /// </summary>
        private void InsertRelationship(ICCLRelationshipInstance relationship)
        {
            if (string.IsNullOrEmpty(relationship.InstanceId))
            {
                relationship.InstanceId = Guid.NewGuid().ToString();
            }
            if (m_store.FindRelationship(relationship.InstanceId) != null)
            {
                throw ThrowingPolicy.Apply(new DuplicateInstanceException("The repository holds a relationship '" + relationship.InstanceId + "' already."));
            }
            string sourceId = FindEnd(relationship.Source).Id;
            string targetId = FindEnd(relationship.Target).Id;
            CheckCardinality((ICCLRelationshipClass)relationship.ClassDefinition, sourceId, targetId, null);

            ICCLRelationshipInstance values = (ICCLRelationshipInstance)relationship.ClassDefinition.CreateInstance();
            values.InstanceId = relationship.InstanceId;
            Write(relationship, null, ChangeSetElementState.New, delegate
            {
                InstanceValues.CopyAll(relationship, values);
                m_store.Add(new StoredRelationship(values, sourceId, targetId));
            });
        }

        /// <summary>
        /// Writes the ends and the values of a relationship over the stored ones.
        /// </summary>
        private void UpdateRelationship(ICCLRelationshipInstance relationship)
        {
            StoredRelationship stored = FindRelationship(relationship);
            string sourceId = FindEnd(relationship.Source).Id;
            string targetId = FindEnd(relationship.Target).Id;
            CheckCardinality((ICCLRelationshipClass)stored.Relationship.ClassDefinition, sourceId, targetId, stored);
            stored.SourceId = sourceId;
            stored.TargetId = targetId;
            InstanceValues.CopyAll(relationship, stored.Relationship);
        }

        /// <summary>
        /// Checks that a relationship of the class between the ends, other than the one being
        /// written, leaves each end within the cardinality of the other end.
        /// </summary>
        private void CheckCardinality(ICCLRelationshipClass relationshipClass, string sourceId, string targetId, StoredRelationship written)
        {
            int targets = 0;
            int sources = 0;
            foreach (StoredRelationship stored in m_store.Relationships)
            {
                if (stored != written && stored.Relationship.ClassDefinition.Is(relationshipClass))
                {
                    targets += stored.SourceId == sourceId ? 1 : 0;
                    sources += stored.TargetId == targetId ? 1 : 0;
                }
            }
            if (targets >= relationshipClass.Target.Cardinality.UpperLimit || sources >= relationshipClass.Source.Cardinality.UpperLimit)
            {
                throw ThrowingPolicy.Apply(new OperationFailedException("A relationship " + relationshipClass.Name + " from '" + sourceId + "' to '" + targetId
                    + "' exceeds the cardinality of the relationship class."));
            }
        }

        private StoredInstance FindEnd(ICCLInstance end)
        {
            StoredInstance stored = end == null || end.InstanceId == null ? null : m_store.FindInstance(end.InstanceId);
            if (stored == null)
            {
                throw ThrowingPolicy.Apply(new RelationshipEndpointNotExistException("The repository holds no instance '" + (end == null ? null : end.InstanceId) + "'."));
            }
            return stored;
        }

        #endregion

        #region Locks

        /// <summary>
        /// Locks the instance for the user; an instance another user locked cannot be locked.
        /// </summary>
        private void ObtainLock(StoredInstance stored)
        {
            CheckNotLockedByOther(stored);
            stored.LockOwner = m_user;
            stored.LockState = LockState.ExclusiveLock;
        }

        /// <summary>
        /// Releases the user's lock of the instance, or keeps the instance locked for the user.
        /// </summary>
        private void ManageLock(ManageLockOperation operation, StoredInstance stored)
        {
            if (!operation.ReleaseLock)
            {
                ObtainLock(stored);
                return;
            }
            CheckNotLockedByOther(stored);
            stored.LockOwner = null;
            stored.LockState = LockState.NoLock;
        }

        private bool HoldsLock(StoredInstance stored)
        {
            return stored.LockState != LockState.NoLock && stored.LockOwner == m_user;
        }

        /// <summary>
        /// Refuses to change an instance another user has locked.
        /// </summary>
        private void CheckNotLockedByOther(StoredInstance stored)
        {
            if (stored.LockState != LockState.NoLock && stored.LockOwner != m_user)
            {
                throw ThrowingPolicy.Apply(new InstanceAlreadyLockedException("'" + stored.Instance + "' is locked by " + stored.LockOwner + "."));
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Copies the local file of the instance into the repository when the write modifiers
        /// include backing files and the instance has a file descriptor whose file exists and is
        /// not the unchanged local copy of the repository's file. A file of the working directory
        /// is then recorded as synchronized with the repository.
        /// </summary>
        private void WriteBackingFile(ICCLInstance instance, StoredInstance stored)
        {
            FileBackedDescriptor descriptor;
            if ((m_writeModifiers & WriteModifiers.IncludeBackingFiles) == 0 || !FileBackedDescriptorAccessor.TryGetFrom(instance, out descriptor))
            {
                return;
            }

            RepositoryConnection sourceConnection;
            if (!NamedValueAccessor<SourceRepositoryConnectionAccessor, RepositoryConnection>.TryGetFrom(instance, out sourceConnection))
            {
                sourceConnection = m_sourceConnection;
            }
            FileResourceManager manager = new FileResourceManager(sourceConnection);
            string localPath = manager.GetFileLocation(instance);
            if (!File.Exists(localPath))
            {
                if (stored.FilePath == null)
                {
                    throw ThrowingPolicy.Apply(new FileNotFoundException("The file of '" + instance + "' does not exist.", localPath));
                }
                return;
            }
            if (stored.FilePath != null && FileResourceManager.IsManagedFile(localPath) && !FileResourceManager.HasLocalFileChanged(localPath))
            {
                return;
            }

            m_store.StoreFile(stored, localPath, Path.GetFileName(localPath));
            if (sourceConnection == m_connection && !Path.IsPathRooted(descriptor.RelativePath))
            {
                manager.SetAsSynchronizedWithRepository(instance, StandInPlugin.ID, descriptor.RelativePath, m_store.GetFileTime(stored), true);
            }
        }

        /// <summary>
        /// Retrieves the backing file of a document into the working directory.
        /// </summary>
        private void Retrieve(RetrieveBackingFileOperation operation, ICCLInstance instance, bool obtainingLock)
        {
            StoredInstance stored = FindFileBacked(operation, instance);
            if (stored == null)
            {
                return;
            }
            InstanceDescriptors.Set(m_connection, m_store, stored, instance, LoadModifiers.IncludeFileBackedDescriptor | LoadModifiers.IncludeLockDescriptor);
            new StandInFileRetrievalController(instance, new FileResourceManager(m_connection), operation, m_store, stored, obtainingLock).Run();
        }

        /// <summary>
        /// Removes the local copy of a document's file; local changes not in the repository make
        /// it fail.
        /// </summary>
        private void RemoveLocalFile(ECOperation operation, ICCLInstance instance)
        {
            if (FindFileBacked(operation, instance) == null)
            {
                return;
            }
            FileResourceManager manager = new FileResourceManager(m_connection);
            if (manager.ExistsInLocalResourceCache(instance) && manager.HasLocalFileChanged(instance))
            {
                throw ThrowingPolicy.Apply(new OperationFailedException("The local file of '" + instance + "' has changes the repository does not hold."));
            }
            manager.Purge(instance);
        }

        /// <summary>
        /// Removes the local copy of a document's file, backing up local changes and removing the
        /// backups as the operation asks.
        /// </summary>
        private void PurgeLocalFile(PurgeLocalBackingFileOperation operation, ICCLInstance instance)
        {
            if (FindFileBacked(operation, instance) == null)
            {
                return;
            }
            FileResourceManager manager = new FileResourceManager(m_connection);
            if (operation.BackupLocalChanges)
            {
                manager.BackupLocalChanges(instance);
            }
            if (operation.PurgeBackups)
            {
                manager.PurgeBackups(instance);
            }
            manager.Purge(instance);
        }

        /// <summary>
        /// Copies the repository's file of a document into the export folder under the
        /// document's file name.
        /// </summary>
        private void Export(ExportBackingFileOperation operation, ICCLInstance instance)
        {
            StoredInstance stored = FindFileBacked(operation, instance);
            if (stored == null)
            {
                return;
            }
            string fileName = Path.GetFileName(InstanceDescriptors.GetDocumentPath(m_connection, m_store, stored));
            File.Copy(m_store.GetFullFilePath(stored), Path.Combine(operation.ExportPath, fileName), true);
        }

        /// <summary>
        /// Returns the stored document of the instance with its file descriptor set, or null when
        /// it has no backing file and the operation may be skipped then.
        /// </summary>
        private StoredInstance FindFileBacked(ECOperation operation, ICCLInstance instance)
        {
            StoredInstance stored = Find(instance);
            if (stored.FilePath == null)
            {
                RetrieveBackingFileOperation retrieve = operation as RetrieveBackingFileOperation;
                if (operation.IgnoreIfNotSupported || (retrieve != null && retrieve.IgnoreIfNotFileBacked))
                {
                    return null;
                }
                throw ThrowingPolicy.Apply(new FileBackedDescriptorMissingException("'" + instance + "' has no backing file."));
            }
            InstanceDescriptors.Set(m_connection, m_store, stored, instance, LoadModifiers.IncludeFileBackedDescriptor);
            return stored;
        }

        /// <summary>
        /// Creates the local folder of a folder instance when the write modifiers include backing
        /// folders.
        /// </summary>
        private void CreateLocalFolder(StoredInstance stored)
        {
            if ((m_writeModifiers & WriteModifiers.IncludeBackingFolders) != 0 && InstanceDescriptors.IsFolder(m_connection, stored))
            {
                Directory.CreateDirectory(Path.Combine(new FolderResourceManager(m_connection).WorkingDirectory,
                    InstanceDescriptors.GetFolderPath(m_connection, m_store, stored)));
            }
        }

        #endregion

        #region Instance change events

        /// <summary>
        /// Makes one write of an instance or relationship between its instance change events: the
        /// preview and the changing event before it and, after it, its record for the changed
        /// event of the batch. A modified instance is recorded with the differences of the stored
        /// values from those before its first change in the batch, as its last record replaces the
        /// earlier ones. A change a preview listener excludes from change management is written
        /// without a changing event or a record.
        /// </summary>
        /// <param name="instance">The instance or relationship written or deleted.</param>
        /// <param name="stored">The stored instance a modification writes over; null for other changes.</param>
        /// <param name="state">The change.</param>
        /// <param name="write">Writes the change to the repository.</param>
        private void Write(ICCLInstance instance, ICCLInstance stored, ChangeSetElementState state, Action write)
        {
            ICCLRelationshipInstance relationship = instance as ICCLRelationshipInstance;
            InstanceChangePreviewEventArguments preview = relationship != null
                ? m_events.OnRelationshipChangePreview(relationship, state) : m_events.OnInstanceChangePreview(instance, state);
            if (preview != null && preview.ExcludeFromChangeManagementConsideration)
            {
                write();
                return;
            }

            ICCLInstance previous = state == ChangeSetElementState.Deleted ? instance : stored == null ? null : InstanceValues.Copy(stored);
            ICCLInstance changed = state == ChangeSetElementState.Deleted ? null : instance;
            if (relationship != null)
            {
                m_events.OnRelationshipChanging((ICCLRelationshipInstance)previous, (ICCLRelationshipInstance)changed, state);
                write();
                m_events.OnRelationshipChanged(relationship, state);
                return;
            }
            ICCLInstance original = null;
            if (stored != null && !m_originals.TryGetValue(stored.InstanceId, out original))
            {
                original = previous;
                m_originals.Add(stored.InstanceId, original);
            }
            m_events.OnInstanceChanging(previous, changed, state);
            write();
            m_events.OnInstanceChanged(instance, stored == null ? null : GetDifferences(original, stored), state);
        }

        /// <summary>
        /// Returns a difference for each access string whose value the write set, changed or
        /// removed, with the string values before and after.
        /// </summary>
        private static List<PropertyValueDifference> GetDifferences(ICCLInstance previous, ICCLInstance written)
        {
            Dictionary<string, string> before = GetStringValues(previous);
            Dictionary<string, string> after = GetStringValues(written);
            foreach (string accessString in before.Keys)
            {
                if (!after.ContainsKey(accessString))
                {
                    after.Add(accessString, null);
                }
            }
            List<PropertyValueDifference> differences = new List<PropertyValueDifference>();
            foreach (KeyValuePair<string, string> value in after)
            {
                string beforeValue;
                before.TryGetValue(value.Key, out beforeValue);
                if (beforeValue != value.Value)
                {
                    PropertyValueDifference difference = new PropertyValueDifference();
                    difference.AccessString = value.Key;
                    difference.Before = beforeValue;
                    difference.After = value.Value;
                    differences.Add(difference);
                }
            }
            return differences;
        }

        private static Dictionary<string, string> GetStringValues(ICCLInstance instance)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (IECPropertyValue value in InstanceValues.GetPrimitiveValues(instance))
            {
                values[value.AccessString] = value.IsNull ? null : value.StringValue;
            }
            return values;
        }

        #endregion

        #region Private Members

        private static bool ContainsObtainLock(IList<ECOperation> operationSequence)
        {
            foreach (ECOperation operation in operationSequence)
            {
                if (operation is ObtainLockOperation)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsStored(ICCLInstance instance)
        {
            ICCLRelationshipInstance relationship = instance as ICCLRelationshipInstance;
            return relationship != null
                ? relationship.InstanceId != null && m_store.FindRelationship(relationship.InstanceId) != null
                : instance != null && instance.InstanceId != null && m_store.FindInstance(instance.InstanceId) != null;
        }

        /// <summary>
        /// Returns the stored instance of the instance's id.
        /// </summary>
        /// <exception cref="InstanceDoesNotExistException">The repository holds no such instance.</exception>
        private StoredInstance Find(ICCLInstance instance)
        {
            StoredInstance stored = instance.InstanceId == null ? null : m_store.FindInstance(instance.InstanceId);
            if (stored == null)
            {
                throw ThrowingPolicy.Apply(new InstanceDoesNotExistException("The repository holds no instance '" + instance + "'."));
            }
            return stored;
        }

        private StoredRelationship FindRelationship(ICCLRelationshipInstance relationship)
        {
            StoredRelationship stored = relationship.InstanceId == null ? null : m_store.FindRelationship(relationship.InstanceId);
            if (stored == null)
            {
                throw ThrowingPolicy.Apply(new InstanceDoesNotExistException("The repository holds no relationship '" + relationship + "'."));
            }
            return stored;
        }

        /// <summary>
        /// Refuses an instance of a class no schema of the repository holds.
        /// </summary>
        private void CheckClass(ICCLan ccLan)
        {
            if (!m_store.HoldsClass(ccLan))
            {
                throw ThrowingPolicy.Apply(new SchemaNotSupportedException("The repository holds no class '" + ccLan.Name + "'."));
            }
        }

        #endregion
    }
}
