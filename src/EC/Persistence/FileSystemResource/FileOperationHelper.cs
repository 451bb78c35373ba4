/*
 * Gives callers one-call file operations on file-backed repository instances: retrieve, lock,
 * insert, export, copy, move, delete, update, lock release and local purge. Public overloads take
 * a moniker, a typed key or an instance. Monikers become single-moniker queries after
 * CheckIfSupportsMoniker, keys become queries through ConstructQueryFromKey, and instances are
 * wrapped in a one-item PageableContainer. These paths meet in private helpers that build a list
 * of ECOperation objects and pass it to ExecuteOperationSequence. That method runs the list
 * through the shared static s_persistenceService and keeps the item from the last successful
 * result event, rethrowing the inner exception of a failed one.
 */
using System;
using System.IO;
using System.Collections.Generic;

using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Collections;
using RENRALIO.CCLObj.Standards;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.EC.Persistence.Query;

namespace RENRALIO.EC.Persistence.FileSystemResource
{
    /// <summary>
    /// Holds no state of its own beyond s_persistenceService. Many operations come as a pair: a
    /// short overload that fills in defaults (GenerateError conflict handling, null extended
    /// parameters) and a full overload that validates arguments before building a query or
    /// container.
    /// </summary>
    public static class FileOperationHelper
    {
        /// <summary>
        /// Shortest retrieve form: uses ResourceConflictHandling.GenerateError and no extended
        /// parameters. It returns the local file location resolved after the backing file is
        /// retrieved, or null when the batch reports no successful instance.
        /// </summary>
        public static string Retrieve(RepositoryConnection connection, string moniker)
        {
            return Retrieve(connection, moniker, ResourceConflictHandling.GenerateError, null);
        }

        /// <summary>
        /// Rejects a null connection and a null or empty moniker, then requires moniker support.
        /// The moniker is wrapped in a one-element MonikerExpression query for the private
        /// Retrieve, which runs a RetrieveBackingFileOperation and resolves the location through
        /// FileResourceManager.
        /// </summary>
        public static string Retrieve(RepositoryConnection connection, string moniker, ResourceConflictHandling conflictHandling, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                // Every error in this class is passed through ThrowingPolicy.Apply, and the
                // exception it returns is what gets thrown, so argument errors follow the same
                // throwing policy as the repository errors raised further down.
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            // With throwException true, this throws a ProgrammerException naming the connection's
            // DisplayLabel when the repository policy reports monikers as unsupported, so no
            // moniker query is sent to such a repository.
            CheckIfSupportsMoniker(connection, true);

            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            return Retrieve(connection, query, conflictHandling, extendedParameters);
        }

        public static string Retrieve(RepositoryConnection connection, ECTypedKey key)
        {
            return Retrieve(connection, key, ResourceConflictHandling.GenerateError, null);
        }

        /// <summary>
        /// Has no local null checks. ConstructQueryFromKey rejects a null connection or key and any
        /// key with an empty schema name, class name or instance id; the "Retrieve" text only
        /// labels its error messages.
        /// </summary>
        public static string Retrieve(RepositoryConnection connection, ECTypedKey key, ResourceConflictHandling conflictHandling, IExtendedParameters extendedParameters)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "Retrieve");
            return Retrieve(connection, query, conflictHandling, extendedParameters);
        }

        /// <summary>
        /// Instance form with GenerateError conflict handling and no extended parameters, returning
        /// the resolved local file location or null.
        /// </summary>
        public static string Retrieve(RepositoryConnection connection, ICCLInstance instance)
        {
            return Retrieve(connection, instance, ResourceConflictHandling.GenerateError, null);
        }

        /// <summary>
        /// The caller's instance is used as given, not re-read. It is placed in a one-item list and
        /// exposed through a PageableContainer, so the same private Retrieve can run the operation
        /// sequence against it instead of against a query.
        /// </summary>
        public static string Retrieve(RepositoryConnection connection, ICCLInstance instance, ResourceConflictHandling conflictHandling, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesToRetrieve = new List<ICCLInstance>();
            instancesToRetrieve.Add(instance);

            // The using block disposes the container once the delegated call returns or throws;
            // the string it returns is computed before disposal.
            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToRetrieve)))
            {
                return Retrieve(connection, container, conflictHandling, extendedParameters);
            }
        }

        /// <summary>
        /// Returns the LockDescriptor read from the instance after an ObtainLockOperation, or null
        /// when the batch yields no successful instance. Extended parameters default to null.
        /// </summary>
        public static LockDescriptor Lock(RepositoryConnection connection, ECTypedKey key, string comments, bool allowSharedLock, bool ignoreIfNotSupported)
        {
            return Lock(connection, key, comments, allowSharedLock, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Key form: ConstructQueryFromKey does the argument checks, labelling errors with "Lock",
        /// and the private Lock runs the lock sequence on the resulting query.
        /// </summary>
        public static LockDescriptor Lock(RepositoryConnection connection, ECTypedKey key, string comments, bool allowSharedLock, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "Lock");
            return Lock(connection, query, comments, allowSharedLock, ignoreIfNotSupported, extendedParameters);
        }

        public static LockDescriptor Lock(RepositoryConnection connection, string moniker, string comments, bool allowSharedLock, bool ignoreIfNotSupported)
        {
            return Lock(connection, moniker, comments, allowSharedLock, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// allowSharedLock and ignoreIfNotSupported are passed unchanged into the
        /// ObtainLockOperation built by the private Lock, and comments travel with the operation
        /// sequence to the persistence service.
        /// </summary>
        public static LockDescriptor Lock(RepositoryConnection connection, string moniker, string comments, bool allowSharedLock, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);

            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            return Lock(connection, query, comments, allowSharedLock, ignoreIfNotSupported, extendedParameters);
        }

        public static LockDescriptor Lock(RepositoryConnection connection, ICCLInstance instance, string comments, bool allowSharedLock, bool ignoreIfNotSupported)
        {
            return Lock(connection, instance, comments, allowSharedLock, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Like the other instance overloads, the lock runs against the caller's object wrapped in
        /// a one-item container, not against a fresh query result.
        /// </summary>
        public static LockDescriptor Lock(RepositoryConnection connection, ICCLInstance instance, string comments, bool allowSharedLock, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesToLock = new List<ICCLInstance>();
            instancesToLock.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToLock)))
            {
                return Lock(connection, container, comments, allowSharedLock, ignoreIfNotSupported, extendedParameters);
            }
        }

        /// <summary>
        /// Obtains a lock and then retrieves the backing file in one sequence. The lock comes back
        /// through lockDescriptor and the resolved local file location is the return value; both
        /// are null when nothing succeeds. Defaults are GenerateError conflict handling and no
        /// extended parameters.
        /// </summary>
        public static string LockAndRetrieve(RepositoryConnection connection, ECTypedKey key, string comments, bool allowSharedLock, bool ignoreIfNotSupported, out LockDescriptor lockDescriptor)
        {
            return LockAndRetrieve(connection, key, comments, allowSharedLock, ignoreIfNotSupported, out lockDescriptor, ResourceConflictHandling.GenerateError, null);
        }

        /// <summary>
        /// Key form of LockAndRetrieve; the key becomes a query, and any validation error is
        /// labelled "LockAndRetrieve".
        /// </summary>
        public static string LockAndRetrieve(RepositoryConnection connection, ECTypedKey key, string comments, bool allowSharedLock, bool ignoreIfNotSupported, out LockDescriptor lockDescriptor, ResourceConflictHandling conflictHandling, IExtendedParameters extendedParameters)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "LockAndRetrieve");
            return LockAndRetrieve(connection, query, comments, allowSharedLock, ignoreIfNotSupported, out lockDescriptor, conflictHandling, extendedParameters);
        }

        public static string LockAndRetrieve(RepositoryConnection connection, string moniker, string comments, bool allowSharedLock, bool ignoreIfNotSupported, out LockDescriptor lockDescriptor)
        {
            return LockAndRetrieve(connection, moniker, comments, allowSharedLock, ignoreIfNotSupported, out lockDescriptor, ResourceConflictHandling.GenerateError, null);
        }

        /// <summary>
        /// Moniker form: validates connection and moniker, requires moniker support, and passes a
        /// one-moniker query to the private LockAndRetrieve.
        /// </summary>
        public static string LockAndRetrieve(RepositoryConnection connection, string moniker, string comments, bool allowSharedLock, bool ignoreIfNotSupported, out LockDescriptor lockDescriptor, ResourceConflictHandling conflictHandling, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);


            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            return LockAndRetrieve(connection, query, comments, allowSharedLock, ignoreIfNotSupported, out lockDescriptor, conflictHandling, extendedParameters);
        }

        public static string LockAndRetrieve(RepositoryConnection connection, ICCLInstance instance, string comments, bool allowSharedLock, bool ignoreIfNotSupported, out LockDescriptor lockDescriptor)
        {
            return LockAndRetrieve(connection, instance, comments, allowSharedLock, ignoreIfNotSupported, out lockDescriptor, ResourceConflictHandling.GenerateError, null);
        }

        /// <summary>
        /// Instance form: the caller's object is wrapped, not refreshed, and lockDescriptor is
        /// assigned by the private LockAndRetrieve before the container is disposed.
        /// </summary>
        public static string LockAndRetrieve(RepositoryConnection connection, ICCLInstance instance, string comments, bool allowSharedLock, bool ignoreIfNotSupported, out LockDescriptor lockDescriptor, ResourceConflictHandling conflictHandling, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesToRetrieve = new List<ICCLInstance>();
            instancesToRetrieve.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToRetrieve)))
            {
                return LockAndRetrieve(connection, container, comments, allowSharedLock, ignoreIfNotSupported, out lockDescriptor, conflictHandling, extendedParameters);
            }
        }

        /// <summary>
        /// Runs the moniker query with only the lock descriptor requested and lets TestIfLocked
        /// inspect the first result. An empty result throws InstanceDoesNotExistException rather
        /// than returning false.
        /// </summary>
        public static bool IsLocked(RepositoryConnection connection, string moniker, out LockDescriptor lockDescriptor)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);

            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            // The results are disposed when the using block ends, after TestIfLocked has already
            // set the out descriptor and produced the boolean.
            using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                query, new ECQuerySettings(LoadModifiers.IncludeLockDescriptor)))
            {
                return TestIfLocked(results, out lockDescriptor);
            }
        }

        /// <summary>
        /// Key form of IsLocked: ConstructQueryFromKey supplies the null checks, then the same
        /// lock-descriptor query and TestIfLocked test are applied.
        /// </summary>
        public static bool IsLocked(RepositoryConnection connection, ECTypedKey key, out LockDescriptor lockDescriptor)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "IsLocked");

            using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                query,
                new ECQuerySettings(LoadModifiers.IncludeLockDescriptor)))
            {
                return TestIfLocked(results, out lockDescriptor);
            }
        }

        /// <summary>
        /// Unlike the other instance overloads, this one does not trust the caller's object for
        /// lock state. GetFreshInstance re-reads it by instance id with IncludeLockDescriptor and
        /// throws InstanceDoesNotExistException unless exactly one match exists; only that fresh
        /// copy is tested.
        /// </summary>
        public static bool IsLocked(RepositoryConnection connection, ICCLInstance instance, out LockDescriptor lockDescriptor)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesFoundList = new List<ICCLInstance>();
            ICCLInstance instanceFound = null;

            instanceFound = GetFreshInstance(connection, instance, false, LoadModifiers.IncludeLockDescriptor);
            instancesFoundList.Add(instanceFound);

            // The fresh instance is wrapped in a one-item container because TestIfLocked takes a
            // PageableContainer; with a single item, container[0] is the fresh copy.
            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection, 1,
                PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesFoundList)))
            {
                return TestIfLocked(container, out lockDescriptor);
            }
        }

        /// <summary>
        /// Answers whether inserting a file without a parent would conflict with the schema. It
        /// finds the document-parent relationship class and reads the lower cardinality limit of
        /// its parent constraint. A lower limit of 1 or more returns true, 0 returns false, and a
        /// repository with no such relationship class also returns false.
        /// </summary>
        public static bool CannotInsertDueToDocumentParentCardinalityConstraints(RepositoryConnection connection)
        {
            ICCLRelationshipClass docParentRelClass = RepositoryStandardClassesHelper.DocumentParentRelationshipClass(connection);
            if (docParentRelClass != null)
            {
                ICCLRelationshipConstraint parentConstraint = CCLRelationshipUtility.GetParentConstraint(docParentRelClass);
                if (1 <= parentConstraint.Cardinality.LowerLimit)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Insert without a chosen global id: an empty newGlobalId makes
        /// CreateNewFileBackedInstance assign a fresh GUID when the class has a global id property,
        /// and set nothing when it has none.
        /// </summary>
        public static ICCLInstance InsertFile(RepositoryConnection connection, string parentInstanceMoniker, string sourceFileFilePath, string newInstanceId, string comments)
        {
            string newGlobalId = String.Empty;
            return InsertFileUsingGlobalId(connection, parentInstanceMoniker, sourceFileFilePath, newInstanceId, newGlobalId, comments);
        }

        /// <summary>
        /// Passes a null extended-parameter set to the full moniker-parent form.
        /// </summary>
        public static ICCLInstance InsertFileUsingGlobalId(RepositoryConnection connection, string parentInstanceMoniker, string sourceFileFilePath, string newInstanceId, string newGlobalId, string comments)
        {
            return InsertFileUsingGlobalId(connection, parentInstanceMoniker, sourceFileFilePath, newInstanceId, newGlobalId, comments, null);
        }

        public static ICCLInstance InsertFile(RepositoryConnection connection, string parentInstanceMoniker, string sourceFileFilePath, string newInstanceId, string comments, IExtendedParameters extendedParameters)
        {
            string newGlobalId = String.Empty;
            return InsertFileUsingGlobalId(connection, parentInstanceMoniker, sourceFileFilePath, newInstanceId, newGlobalId, comments, extendedParameters);
        }

        /// <summary>
        /// A null or empty parent moniker means no parent query, so the new instance is inserted
        /// without a document-parent relationship. Moniker support is still required even when no
        /// parent moniker is given.
        /// </summary>
        public static ICCLInstance InsertFileUsingGlobalId(RepositoryConnection connection, string parentInstanceMoniker, string sourceFileFilePath, string newInstanceId, string newGlobalId, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            CheckIfSupportsMoniker(connection, true);

            ECQuery query = null;
            if (!String.IsNullOrEmpty(parentInstanceMoniker))
            {
                query = new ECQuery(new MonikerExpression(new string[] { parentInstanceMoniker }));
            }

            return InsertFileUsingGlobalId(connection, sourceFileFilePath, query, newInstanceId, newGlobalId, comments, extendedParameters);
        }

        /// <summary>
        /// Key-parent form with an empty global id and no extended parameters, so a global id is
        /// generated if the class supports one.
        /// </summary>
        public static ICCLInstance InsertFile(RepositoryConnection connection, ECTypedKey parentInstanceKey, string sourceFileFilePath, string newInstanceId, string comments)
        {
            return InsertFile(connection, parentInstanceKey, sourceFileFilePath, newInstanceId, comments, null);
        }

        public static ICCLInstance InsertFile(RepositoryConnection connection, ECTypedKey parentInstanceKey, string sourceFileFilePath, string newInstanceId, string comments, IExtendedParameters extendedParameters)
        {
            string newGlobalId = String.Empty;
            return InsertFileUsingGlobalId(connection, parentInstanceKey, sourceFileFilePath, newInstanceId, newGlobalId, comments, extendedParameters);
        }

        /// <summary>
        /// The parent key becomes a query only when it is non-null and its TypeSystem equals
        /// Utility.TYPESYSTEM_CCLOBJ. A key from any other type system is ignored and the file is
        /// inserted with no parent, not rejected.
        /// </summary>
        public static ICCLInstance InsertFileUsingGlobalId(RepositoryConnection connection, ECTypedKey parentInstanceKey, string sourceFileFilePath, string newInstanceId, string newGlobalId, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            ECQuery query = null;
            if ((parentInstanceKey != null) &&
                (parentInstanceKey.TypeSystem == Utility.TYPESYSTEM_CCLOBJ))
            {
                query = ConstructQueryFromKey(connection, parentInstanceKey, "InsertFileUsingGlobalId");
            }

            return InsertFileUsingGlobalId(connection, sourceFileFilePath, query, newInstanceId, newGlobalId, comments, extendedParameters);
        }

        /// <summary>
        /// Common path for moniker and key parents. It resolves the parent query to exactly one
        /// instance, builds the new document instance around the source file, and inserts it. A
        /// null parent query skips the lookup and leaves parentInstance null.
        /// </summary>
        private static ICCLInstance InsertFileUsingGlobalId(RepositoryConnection connection, string sourceFileFilePath, ECQuery queryForParentInstance, string newInstanceId, string newGlobalId, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            ICCLInstance parentInstance = null;

            if (queryForParentInstance != null)
            {
                // The parent is loaded with its FolderBackedDescriptor. Zero matches throw
                // InstanceDoesNotExistException and two or more throw ProgrammerException, so an
                // ambiguous moniker or key cannot silently pick one folder.
                using (QueryResults result = s_persistenceService.ExecuteQuery(connection,
                    queryForParentInstance, new ECQuerySettings(LoadModifiers.IncludeFolderBackedDescriptor)))
                {
                    if (0 == result.Count)
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new InstanceDoesNotExistException("InsertFile Error: No results returned from query for parent instance."));
                    }
                    if (1 < result.Count)
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("InsertFile Error: Query for parent instance may only return one result."));
                    }

                    // Taken out before the results are disposed; the instance object is used after
                    // the using block.
                    parentInstance = result[0];
                }
            }


            // Building the instance does not touch the repository; only the InsertFile call that
            // follows writes it.
            ICCLInstance newInstance = CreateNewFileBackedInstance(connection, parentInstance, sourceFileFilePath, newInstanceId, newGlobalId);
            return InsertFile(connection, newInstance, comments, extendedParameters);
        }

        /// <summary>
        /// Overloads that take the parent as an instance pass it straight through without reloading
        /// it; null means no parent. An empty global id triggers generation as in the moniker
        /// forms.
        /// </summary>
        public static ICCLInstance InsertFile(RepositoryConnection connection, string sourceFileFilePath, string newInstanceId, ICCLInstance parentInstance, string comments)
        {
            string newGlobalId = String.Empty;
            return InsertFileUsingGlobalId(connection, sourceFileFilePath, newInstanceId, newGlobalId, parentInstance, comments, null);
        }

        public static ICCLInstance InsertFileUsingGlobalId(RepositoryConnection connection, string sourceFileFilePath, string newInstanceId, string newGlobalId, ICCLInstance parentInstance, string comments)
        {
            return InsertFileUsingGlobalId(connection, sourceFileFilePath, newInstanceId, newGlobalId, parentInstance, comments, null);
        }

        public static ICCLInstance InsertFile(RepositoryConnection connection, string sourceFileFilePath, string newInstanceId, ICCLInstance parentInstance, string comments, IExtendedParameters extendedParameters)
        {
            string newGlobalId = String.Empty;
            return InsertFileUsingGlobalId(connection, sourceFileFilePath, newInstanceId, newGlobalId, parentInstance, comments, extendedParameters);
        }

        /// <summary>
        /// Full instance-parent form: only the connection is checked here. The source path,
        /// instance id and global id rules are enforced in CreateNewFileBackedInstance.
        /// </summary>
        public static ICCLInstance InsertFileUsingGlobalId(RepositoryConnection connection, string sourceFileFilePath, string newInstanceId, string newGlobalId, ICCLInstance parentInstance, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            ICCLInstance newInstance = CreateNewFileBackedInstance(connection, parentInstance, sourceFileFilePath, newInstanceId, newGlobalId);
            return InsertFile(connection, newInstance, comments, extendedParameters);
        }

        /// <summary>
        /// Inserts an already built instance by running a single Insert operation, loading the
        /// file-backed descriptor and including backing files in the write. Returns the item of the
        /// last successful result event, or null if none reports success; a failed result throws
        /// from the result handler.
        /// </summary>
        public static ICCLInstance InsertFile(RepositoryConnection connection, ICCLInstance newInstance, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (newInstance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("newInstance"));
            }


            CCLInstanceList instancesToInsert = new CCLInstanceList();
            instancesToInsert.Add(newInstance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToInsert)))
            {
                return ExecuteOperationSequence(connection, container,
                    OperationSequenceHelper.CreateSequence(PersistenceOperation.Insert),
                    LoadModifiers.IncludeFileBackedDescriptor,
                    WriteModifiers.IncludeBackingFiles,
                    comments, extendedParameters);
            }
        }

        /// <summary>
        /// Exports the backing file of the moniker's instance into exportPath and returns only the
        /// exported file's name, not a full path, using no extended parameters.
        /// </summary>
        public static string ExportFile(RepositoryConnection connection, string moniker, string exportPath, string comments)
        {
            return ExportFile(connection, moniker, exportPath, comments, null);
        }

        /// <summary>
        /// The target directory must already exist. It is checked here before the moniker policy
        /// lookup, and the private ExportFile checks it again before any operation runs.
        /// </summary>
        public static string ExportFile(RepositoryConnection connection, string moniker, string exportPath, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            if (String.IsNullOrEmpty(exportPath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("exportPath"));
            }
            // Directory.Exists is false for a path that names a file or cannot be reached by the
            // process, and each of those cases ends in DirectoryNotFoundException.
            if (!Directory.Exists(exportPath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new DirectoryNotFoundException("The directory '" + exportPath + "' does not exist."));
            }
            CheckIfSupportsMoniker(connection, true);

            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            return ExportFile(connection, query, exportPath, comments, extendedParameters);
        }

        public static string ExportFile(RepositoryConnection connection, ECTypedKey key, string exportPath, string comments)
        {
            return ExportFile(connection, key, exportPath, comments, null);
        }

        /// <summary>
        /// Key form: the export path is validated before the key, so a bad path is reported even
        /// when the key is also invalid.
        /// </summary>
        public static string ExportFile(RepositoryConnection connection, ECTypedKey key, string exportPath, string comments, IExtendedParameters extendedParameters)
        {
            if (String.IsNullOrEmpty(exportPath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("exportPath"));
            }
            if (!Directory.Exists(exportPath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new DirectoryNotFoundException("The directory '" + exportPath + "' does not exist."));
            }

            ECQuery query = ConstructQueryFromKey(connection, key, "ExportFile");
            return ExportFile(connection, query, exportPath, comments, extendedParameters);
        }

        public static string ExportFile(RepositoryConnection connection, ICCLInstance instance, string exportPath, string comments)
        {
            return ExportFile(connection, instance, exportPath, comments, null);
        }

        /// <summary>
        /// Instance form: validates all arguments up front and exports the caller's object through
        /// a one-item container.
        /// </summary>
        public static string ExportFile(RepositoryConnection connection, ICCLInstance instance, string exportPath, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            if (String.IsNullOrEmpty(exportPath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("exportPath"));
            }
            if (!Directory.Exists(exportPath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new DirectoryNotFoundException("The directory '" + exportPath + "' does not exist."));
            }

            CCLInstanceList instancesToExport = new CCLInstanceList();
            instancesToExport.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToExport)))
            {
                return ExportFile(connection, container, exportPath, comments, extendedParameters);
            }
        }

        /// <summary>
        /// Moniker form that returns the file's RelativePath from its FileBackedDescriptor. It
        /// gives false with a null path when the moniker does not match exactly one file-backed
        /// instance.
        /// </summary>
        public static bool FileExists(RepositoryConnection connection, string moniker, out string filePath)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);


            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            return FileExists(connection, query, out filePath);
        }

        /// <summary>
        /// Moniker form that returns the matched instance itself, loaded with its
        /// FileBackedDescriptor, or null alongside false.
        /// </summary>
        public static bool FileExists(RepositoryConnection connection, string moniker, out ICCLInstance fileInstance)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);

            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            return FileExists(connection, query, out fileInstance);
        }

        /// <summary>
        /// Key forms build the query through ConstructQueryFromKey, which also supplies the
        /// connection and key null checks.
        /// </summary>
        public static bool FileExists(RepositoryConnection connection, ECTypedKey key, out string filePath)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "FileExists");
            return FileExists(connection, query, out filePath);
        }

        public static bool FileExists(RepositoryConnection connection, ECTypedKey key, out ICCLInstance fileInstance)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "FileExists");
            return FileExists(connection, query, out fileInstance);
        }

        /// <summary>
        /// Core existence test: true only when the query returns exactly one instance and that
        /// instance carries a FileBackedDescriptor. Zero or several matches, or a single match
        /// without that descriptor, return false instead of throwing.
        /// </summary>
        private static bool FileExists(RepositoryConnection connection, ECQuery query, out ICCLInstance fileInstance)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (query == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            // Assigned before querying, so every false path leaves fileInstance null.
            fileInstance = null;

            using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                query, new ECQuerySettings(LoadModifiers.IncludeFileBackedDescriptor)))
            {
                if (1 != results.Count)
                {
                    return false;
                }

                // Only results[0] is examined, which is the sole result once the count check has
                // passed.
                if (NamedValueAccessor<FileBackedDescriptor, FileBackedDescriptor>.IsContainedIn(results[0]))
                {
                    fileInstance = results[0];
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Builds on the instance variant and reads RelativePath from the descriptor as stored.
        /// Unlike Retrieve, it does not resolve a location through FileResourceManager.
        /// </summary>
        private static bool FileExists(RepositoryConnection connection, ECQuery query, out string filePath)
        {
            filePath = null;

            ICCLInstance fileInstance = null;

            if (FileExists(connection, query, out fileInstance))
            {
                filePath = NamedValueAccessor<FileBackedDescriptor, FileBackedDescriptor>.GetFrom(fileInstance).RelativePath;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Instance forms query by the caller's instance id through QueryHelper, so the answer
        /// reflects the repository rather than the caller's copy. The connection null check happens
        /// in the instance-returning private FileExists.
        /// </summary>
        public static bool FileExists(RepositoryConnection connection, ICCLInstance instance, out string filePath)
        {
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }


            ECQuery query = null;
            query = QueryHelper.CreateQueryForInstanceId(instance);

            return FileExists(connection, query, out filePath);
        }

        public static bool FileExists(RepositoryConnection connection, ICCLInstance instance, out ICCLInstance fileInstance)
        {
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }


            ECQuery query = null;
            query = QueryHelper.CreateQueryForInstanceId(instance);

            return FileExists(connection, query, out fileInstance);
        }

        /// <summary>
        /// Copies a file instance under new ids into the folder named by parentMoniker, or with no
        /// parent when that moniker is null or empty, and returns the copied instance object.
        /// </summary>
        public static ICCLInstance CopyFile(RepositoryConnection connection, string sourceMoniker, string parentMoniker, string comments)
        {
            return CopyFile(connection, sourceMoniker, parentMoniker, comments, null);
        }

        /// <summary>
        /// The source query selects all properties and asks QueryHelper for related instances
        /// before the private CopyFile loads it; the parent query is optional.
        /// </summary>
        public static ICCLInstance CopyFile(RepositoryConnection connection, string sourceMoniker, string parentMoniker, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(sourceMoniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("sourceMoniker"));
            }
            CheckIfSupportsMoniker(connection, true);


            ECQuery sourceQuery = new ECQuery(new MonikerExpression(new string[] { sourceMoniker }));
            sourceQuery.SelectClause.SelectAllProperties = true;
            QueryHelper.SelectAllRelatedInstances(sourceQuery, true, 1);

            ECQuery parentQuery = null;
            if (!String.IsNullOrEmpty(parentMoniker))
            {
                parentQuery = new ECQuery(new MonikerExpression(new string[] { parentMoniker }));
            }

            return CopyFile(connection, sourceQuery, parentQuery, comments, extendedParameters);
        }

        public static ICCLInstance CopyFile(RepositoryConnection connection, ECTypedKey sourceKey, ECTypedKey parentKey, string comments)
        {
            return CopyFile(connection, sourceKey, parentKey, comments, null);
        }

        /// <summary>
        /// Key form: the source key is required. A parent key is used only when it is non-null and
        /// of type system Utility.TYPESYSTEM_CCLOBJ; any other parent key leaves the copy without a
        /// parent.
        /// </summary>
        public static ICCLInstance CopyFile(RepositoryConnection connection, ECTypedKey sourceKey, ECTypedKey parentKey, string comments, IExtendedParameters extendedParameters)
        {
            ECQuery sourceQuery = ConstructQueryFromKey(connection, sourceKey, "CopyFile");
            sourceQuery.SelectClause.SelectAllProperties = true;
            QueryHelper.SelectAllRelatedInstances(sourceQuery, true, 1);

            ECQuery parentQuery = null;
            if ((parentKey != null) &&
                (parentKey.TypeSystem == Utility.TYPESYSTEM_CCLOBJ))
            {
                parentQuery = ConstructQueryFromKey(connection, parentKey, "CopyFile");
            }

            return CopyFile(connection, sourceQuery, parentQuery, comments, extendedParameters);
        }

        /// <summary>
        /// Resolves both queries to single instances before the instance-level copy. The source
        /// must match exactly one instance and has its backing file retrieved first. The parent,
        /// when queried, must match exactly one folder-loaded instance. A null SearchClasses is
        /// refused with a ProgrammerException before any repository call.
        /// </summary>
        private static ICCLInstance CopyFile(RepositoryConnection connection, ECQuery sourceQuery, ECQuery parentQuery, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (sourceQuery == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("sourceQuery"));
            }
            if (sourceQuery.SearchClasses == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("The source query much have atleast one search class."));
            }


            ICCLInstance sourceInstance = null;

            using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                sourceQuery, new ECQuerySettings(LoadModifiers.IncludeFileBackedDescriptor)))
            {
                if (1 != results.Count)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new InstanceDoesNotExistException("Failed to load instance to copy."));
                }

                // Runs RetrieveBackingFile over the loaded results with no controller, comments or
                // extended parameters. This happens while the results are still open and before
                // the source is taken out for copying.
                s_persistenceService.ExecuteOperations(connection, results, null,
                    OperationSequenceHelper.CreateSequence(PersistenceOperation.RetrieveBackingFile),
                    LoadModifiers.None,
                    WriteModifiers.None,
                    null, null);

                sourceInstance = results[0];
            }

            ICCLInstance parentInstance = null;

            if (parentQuery != null)
            {
                // Any count other than one, including several matches, throws
                // InstanceDoesNotExistException here, whereas InsertFile reports zero and many as
                // different exceptions.
                using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                    parentQuery, new ECQuerySettings(LoadModifiers.IncludeFolderBackedDescriptor)))
                {
                    if (1 != results.Count)
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new InstanceDoesNotExistException("Failed to load folder to copy to."));
                    }

                    parentInstance = results[0];
                }
            }


            return CopyFile(connection, sourceInstance, parentInstance, comments, extendedParameters);
        }

        public static ICCLInstance CopyFile(RepositoryConnection connection, ICCLInstance sourceInstance, ICCLInstance parentInstance, string comments)
        {
            return CopyFile(connection, sourceInstance, parentInstance, comments, null);
        }

        /// <summary>
        /// Instance-level copy: re-reads the source with its FileBackedDescriptor and points the
        /// descriptor at the source's resolved file location. It then gives the copy new instance
        /// and global ids, rewires relationships to the requested parent, and inserts it. The
        /// return value is the locally modified copy object, not an instance read back from the
        /// batch.
        /// </summary>
        public static ICCLInstance CopyFile(RepositoryConnection connection, ICCLInstance sourceInstance, ICCLInstance parentInstance, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (sourceInstance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("sourceInstance"));
            }

            // GetFreshInstance queries by the caller's instance id without related instances and
            // throws InstanceDoesNotExistException unless exactly one instance matches. The fresh
            // object is the one turned into the copy, so the caller's instance is left unchanged.
            ICCLInstance copyInstance = GetFreshInstance(connection, sourceInstance, false, LoadModifiers.IncludeFileBackedDescriptor);

            // The new descriptor is only a placeholder that TryGetFrom overwrites through its out
            // argument. A false result means the instance has no file to copy and the copy stops
            // here.
            FileBackedDescriptor fileDescriptor = new FileBackedDescriptor();
            if (!NamedValueAccessor<FileBackedDescriptor, FileBackedDescriptor>.TryGetFrom(copyInstance, out fileDescriptor))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new FileBackedDescriptorMissingException("Copy error: Source instance does not have a FileBackedDescriptor."));
            }

            FileResourceManager fileResourceManager = new FileResourceManager(connection);
            // The copy's RelativePath is replaced by the location FileResourceManager resolves for
            // the source, so the inserted copy's descriptor refers to that resolved location
            // rather than to the stored relative path.
            fileDescriptor.RelativePath = fileResourceManager.GetFileLocation(copyInstance);

            // New GUIDs are assigned for the instance id and, when the class has one, the global
            // id, so the insert creates a separate record instead of addressing the source.
            copyInstance.InstanceId = System.Guid.NewGuid().ToString();
            IECPropertyValue newGlobalId = InstanceGlobalId.GetProperty(copyInstance);
            if (newGlobalId != null)
            {
                newGlobalId.StringValue = System.Guid.NewGuid().ToString();
            }

            // Required: without the document-parent relationship class, the loop below could not
            // tell which relationship is the parent link.
            ICCLRelationshipClass docParentRelClass = RepositoryStandardClassesHelper.DocumentParentRelationshipClass(connection);
            if (docParentRelClass == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("The DocumentParentRelationshipClass for " + connection.DisplayLabel + " could not be found."));
            }

            ICCLRelationshipInstance currentParentRelationship = null;
            ICCLRelationshipInstanceCollection copyRelationships = copyInstance.GetRelationshipInstances();
            // Every relationship on the copy gets a new id. The one of the document-parent class
            // is remembered and, when a parent was given, retargeted. Finding a second one throws,
            // so the copy cannot carry two links of that class.
            foreach (ICCLRelationshipInstance relationship in copyRelationships)
            {
                relationship.InstanceId = System.Guid.NewGuid().ToString();

                if (relationship.ClassDefinition.Is(docParentRelClass))
                {
                    if (currentParentRelationship != null)
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("Can not copy file backed instances that have more then one parent."));
                    }

                    currentParentRelationship = relationship;
                    if (parentInstance != null)
                    {
                        currentParentRelationship.Target = parentInstance;
                    }
                }
            }

            // There are four cases after the loop. With an old parent link and no new parent, the
            // link is removed and the copy has no parent. With no old link and a new parent, a
            // link from the copy to the parent is created. When both are present, the loop already
            // retargeted the link; when neither is, nothing changes. For example, copying from
            // folder A with parentInstance B moves the link target from A to B.
            if ((parentInstance == null) &&
                (currentParentRelationship != null))
            {
                copyRelationships.Remove(currentParentRelationship);
            }
            else if ((parentInstance != null) &&
                (currentParentRelationship == null))
            {
                // The created link is given a fresh id too, matching the relationships renamed in
                // the loop.
                currentParentRelationship = docParentRelClass.CreateInstance() as ICCLRelationshipInstance;
                currentParentRelationship.InstanceId = System.Guid.NewGuid().ToString();
                currentParentRelationship.Source = copyInstance;
                currentParentRelationship.Target = parentInstance;

                copyRelationships.Add(currentParentRelationship);
            }


            // The copy goes through Insert with backing files included. The batch result is
            // discarded because the method returns copyInstance itself.
            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection.Session, 1, 1,
                new ForwardCursorDataSupplier<ICCLInstance>(new ICCLInstance[] { copyInstance })))
            {
                ExecuteOperationSequence(connection, container,
                    OperationSequenceHelper.CreateSequence(PersistenceOperation.Insert),
                    LoadModifiers.IncludeFileBackedDescriptor,
                    WriteModifiers.IncludeBackingFiles,
                    comments, extendedParameters);
            }
            return copyInstance;
        }

        /// <summary>
        /// Moves the file named by sourceMoniker under the folder named by parentMoniker, or out of
        /// any folder when that moniker is null or empty. Returns the source reloaded after the
        /// move.
        /// </summary>
        public static ICCLInstance MoveFile(RepositoryConnection connection, string sourceMoniker, string parentMoniker, string comments)
        {
            return MoveFile(connection, sourceMoniker, parentMoniker, comments, null);
        }

        public static ICCLInstance MoveFile(RepositoryConnection connection, string sourceMoniker, string parentMoniker, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(sourceMoniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("sourceMoniker"));
            }
            CheckIfSupportsMoniker(connection, true);


            ECQuery sourceQuery = new ECQuery(new MonikerExpression(new string[] { sourceMoniker }));
            sourceQuery.SelectClause.SelectAllProperties = true;
            QueryHelper.SelectAllRelatedInstances(sourceQuery, true, 1);

            ECQuery parentQuery = null;
            if (!String.IsNullOrEmpty(parentMoniker))
            {
                parentQuery = new ECQuery(new MonikerExpression(new string[] { parentMoniker }));
            }

            return MoveFile(connection, sourceQuery, parentQuery, comments, extendedParameters);
        }

        public static ICCLInstance MoveFile(RepositoryConnection connection, ECTypedKey sourceKey, ECTypedKey parentKey, string comments)
        {
            return MoveFile(connection, sourceKey, parentKey, comments, null);
        }

        /// <summary>
        /// Key form with the same parent-key rule as CopyFile: a null key, or one from another type
        /// system, means the file ends up with no parent.
        /// </summary>
        public static ICCLInstance MoveFile(RepositoryConnection connection, ECTypedKey sourceKey, ECTypedKey parentKey, string comments, IExtendedParameters extendedParameters)
        {
            ECQuery sourceQuery = ConstructQueryFromKey(connection, sourceKey, "MoveFile");
            sourceQuery.SelectClause.SelectAllProperties = true;
            QueryHelper.SelectAllRelatedInstances(sourceQuery, true, 1);

            ECQuery parentQuery = null;
            if ((parentKey != null) &&
                (parentKey.TypeSystem == Utility.TYPESYSTEM_CCLOBJ))
            {
                parentQuery = ConstructQueryFromKey(connection, parentKey, "MoveFile");
            }

            return MoveFile(connection, sourceQuery, parentQuery, comments, extendedParameters);
        }

        /// <summary>
        /// Resolves the source, with its FileBackedDescriptor, and the optional parent, with its
        /// FolderBackedDescriptor, to exactly one instance each, throwing
        /// InstanceDoesNotExistException otherwise. It then moves at instance level.
        /// </summary>
        private static ICCLInstance MoveFile(RepositoryConnection connection, ECQuery sourceQuery, ECQuery parentQuery, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (sourceQuery == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("sourceQuery"));
            }


            ICCLInstance sourceInstance = null;

            using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                sourceQuery, new ECQuerySettings(LoadModifiers.IncludeFileBackedDescriptor)))
            {
                if (1 != results.Count)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new InstanceDoesNotExistException("Failed to load instance to copy."));
                }

                sourceInstance = results[0];
            }

            ICCLInstance parentInstance = null;

            if (parentQuery != null)
            {
                using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                    parentQuery, new ECQuerySettings(LoadModifiers.IncludeFolderBackedDescriptor)))
                {
                    if (1 != results.Count)
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new InstanceDoesNotExistException("Failed to load folder to copy to."));
                    }

                    parentInstance = results[0];
                }
            }


            return MoveFile(connection, sourceInstance, parentInstance, comments, extendedParameters);
        }

        public static ICCLInstance MoveFile(RepositoryConnection connection, ICCLInstance sourceInstance, ICCLInstance parentInstance, string comments)
        {
            return MoveFile(connection, sourceInstance, parentInstance, comments, null);
        }

        /// <summary>
        /// Moves by changing only the document-parent relationship, never the file instance itself.
        /// It re-reads the source with its forward document-parent links to folder-class instances
        /// and chooses Insert, Delete, Update or nothing for that link. After checking that the
        /// repository's class policy allows the chosen change, it runs it, then refreshes and
        /// returns the file instance.
        /// </summary>
        public static ICCLInstance MoveFile(RepositoryConnection connection, ICCLInstance sourceInstance, ICCLInstance parentInstance, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (sourceInstance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("sourceInstance"));
            }

            ICCLRelationshipClass docParentRelClass = RepositoryStandardClassesHelper.DocumentParentRelationshipClass(connection);
            if (docParentRelClass == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("The DocumentParentRelationshipClass for " + connection.DisplayLabel + " could not be found."));
            }
            ICCLan folderClass = RepositoryStandardClassesHelper.FolderClass(connection);
            if (folderClass == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("The FolderClass for " + connection.DisplayLabel + " could not be found."));
            }

            // Queries by the source's instance id plus the related instances reached forward
            // through the document-parent relationship and ending at the folder class, so
            // currentParentRelationship reflects the repository, not the caller's copy.
            ECQuery query = QueryHelper.CreateQueryForInstanceId(sourceInstance);
            query.SelectClause.SelectedRelatedInstances.Add(new RelatedInstanceSelectCriteria(
                    new QueryRelatedClassSpecifier(docParentRelClass, false, RelatedInstanceDirection.Forward, folderClass, true), false));

            ICCLRelationshipInstance currentParentRelationship = null;

            ECQuerySettings querySettings = new ECQuerySettings();
            // Only extendedParameters is set on the settings; no load modifiers are requested for
            // this lookup.
            querySettings.ExtendedParameters = extendedParameters;

            using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                query, querySettings))
            {
                if (1 != results.Count)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new InstanceDoesNotExistException("The instance with id: " + sourceInstance.InstanceId + " was not found."));
                }

                // The fresh result replaces the caller's argument, so a newly created link gets
                // the repository's copy as its source, and the final refresh can fall back to it.
                sourceInstance = results[0];

                // More than one parent folder throws. Zero leaves currentParentRelationship null,
                // which the branches below treat as a file with no parent folder.
                foreach (ICCLRelationshipInstance parent in sourceInstance.GetRelationshipInstances().GetRelationshipInstances(docParentRelClass, RelatedInstanceDirection.Forward, folderClass))
                {
                    if (currentParentRelationship != null)
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("Can not move file backed instances that have more then one parent."));
                    }

                    currentParentRelationship = parent;
                }
            }

            List<ECOperation> operations = new List<ECOperation>();

            // With no link and a parent given, a new link is inserted after checking Insertable.
            // With no link and no parent, there is nothing to do. With a link and no parent, the
            // link is deleted after checking Deleteable. With a link and a parent, Updateable is
            // checked and the link is updated only if its target differs. Example: a file in
            // folder A moved to B retargets the link and adds Update; moving it to A again adds
            // nothing.
            if (currentParentRelationship == null)
            {
                if (parentInstance != null)
                {
                    // The Insertable policy of the relationship class is checked before the link
                    // is built, so nothing is created for a repository that cannot store it.
                    if (!s_persistenceService.GetClassPolicy(connection, docParentRelClass, null,
                        PersistenceServicePolicy.PolicyAssertionNames.Insertable).Insertable.Supported)
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("Can not move the file backed instance into the specified folder because the repository does not support creation of the relationship."));
                    }

                    currentParentRelationship = docParentRelClass.CreateInstance() as ICCLRelationshipInstance;
                    currentParentRelationship.InstanceId = System.Guid.NewGuid().ToString();
                    currentParentRelationship.Source = sourceInstance;
                    currentParentRelationship.Target = parentInstance;

                    operations.Add(PersistenceOperation.Insert);
                }
            }
            else if (parentInstance == null)
            {
                // Moving to the root means deleting the existing link, so the Deleteable policy of
                // the relationship class decides whether that is allowed.
                if (!s_persistenceService.GetClassPolicy(connection, docParentRelClass, null,
                    PersistenceServicePolicy.PolicyAssertionNames.Deleteable).Deleteable.Supported)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("Can not move the file backed instance into the root folder because the repository does not support deletion of the current relationship."));
                }

                operations.Add(PersistenceOperation.Delete);
            }
            else
            {
                // The Updateable check runs before the targets are compared, so on a repository
                // that cannot update the link, even a move to the current folder throws.
                if (!s_persistenceService.GetClassPolicy(connection, docParentRelClass, null,
                    PersistenceServicePolicy.PolicyAssertionNames.Updateable).Updateable.Supported)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("Can not move the file backed instance into the specified folder because the repository does not support updating the current relationship."));
                }

                // CCLInstanceHelper.AreEqual decides whether the target changed; when it did not,
                // operations stays empty and no write happens.
                if (!CCLInstanceHelper.AreEqual(currentParentRelationship.Target, parentInstance))
                {
                    currentParentRelationship.Target = parentInstance;

                    operations.Add(PersistenceOperation.Update);
                }
            }

            // Runs the chosen operation against the relationship instance alone, with no load or
            // write modifiers and no comments. The result is cast back with as, so a missing or
            // non-relationship result leaves currentParentRelationship null.
            if (operations.Count > 0)
            {
                using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection.Session, 1, 1,
                    new ForwardCursorDataSupplier<ICCLInstance>(new ICCLInstance[] { currentParentRelationship })))
                {
                    currentParentRelationship = ExecuteOperationSequence(connection, container,
                        operations,
                        LoadModifiers.None,
                        WriteModifiers.None,
                        null, extendedParameters) as ICCLRelationshipInstance;
                }
            }



            // Refreshes the file instance with its FileBackedDescriptor and returns the item from
            // that refresh. It uses the link's Source when a link remains, otherwise the re-read
            // sourceInstance.
            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection.Session, 1, 1,
                new ForwardCursorDataSupplier<ICCLInstance>(new ICCLInstance[] { (currentParentRelationship != null) ? currentParentRelationship.Source : sourceInstance })))
            {
                return ExecuteOperationSequence(connection, container,
                    OperationSequenceHelper.CreateSequence(PersistenceOperation.RefreshInstance),
                    LoadModifiers.IncludeFileBackedDescriptor,
                    WriteModifiers.None,
                    null, extendedParameters);
            }
        }

        public static void Delete(RepositoryConnection connection, string moniker, string comments, bool ignoreIfNotSupported)
        {
            Delete(connection, moniker, comments, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Deletes the instance named by the moniker with a single DeleteOperation built from
        /// ignoreIfNotSupported. No descriptors are loaded and no backing files are written.
        /// </summary>
        public static void Delete(RepositoryConnection connection, string moniker, string comments, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);

            List<ECOperation> operationSequence = new List<ECOperation>();
            operationSequence.Add(new DeleteOperation(ignoreIfNotSupported));

            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));
            ExecuteOperationSequence(connection,
                query, operationSequence,
                LoadModifiers.None,
                WriteModifiers.None,
                comments, extendedParameters);
        }

        public static void Delete(RepositoryConnection connection, ECTypedKey key, string comments, bool ignoreIfNotSupported)
        {
            Delete(connection, key, comments, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Key form: the operation list is built before the key is validated, but nothing runs
        /// until ConstructQueryFromKey has passed.
        /// </summary>
        public static void Delete(RepositoryConnection connection, ECTypedKey key, string comments, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            List<ECOperation> operationSequence = new List<ECOperation>();
            operationSequence.Add(new DeleteOperation(ignoreIfNotSupported));

            ECQuery query = ConstructQueryFromKey(connection, key, "Delete");
            ExecuteOperationSequence(connection,
                query, operationSequence,
                LoadModifiers.None,
                WriteModifiers.None,
                comments, extendedParameters);
        }

        public static void Delete(RepositoryConnection connection, ICCLInstance instance, string comments, bool ignoreIfNotSupported)
        {
            Delete(connection, instance, comments, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Instance form: deletes using the caller's object wrapped in a one-item container.
        /// </summary>
        public static void Delete(RepositoryConnection connection, ICCLInstance instance, string comments, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ECOperation> operationSequence = new List<ECOperation>();
            operationSequence.Add(new DeleteOperation(ignoreIfNotSupported));

            List<ICCLInstance> instancesToDelete = new List<ICCLInstance>();
            instancesToDelete.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToDelete)))
            {
                ExecuteOperationSequence(connection,
                    container, operationSequence,
                    LoadModifiers.None,
                    WriteModifiers.None,
                    comments, extendedParameters);
            }
        }

        /// <summary>
        /// Update overloads call the flag-based ExecuteOperationSequence with executeUpdate true,
        /// releaseLock false, purgeBackups true, backupLocalChanges false,
        /// promotePrivateWorkingCopy false and purgeLocalWorkingCopy false. That yields an
        /// UpdateOperation followed by a ManageLockOperation that keeps the lock.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            return Update(connection, moniker, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static ICCLInstance Update(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);


            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            // Because a query is passed rather than a container, no RefreshInstanceOperation is
            // appended, and the return value is whatever the update batch reports.
            return ExecuteOperationSequence(connection,
                query, comments,
                true, false, true, false, false, false,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        public static ICCLInstance Update(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            return Update(connection, key, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static ICCLInstance Update(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "Update");

            return ExecuteOperationSequence(connection,
                query, comments,
                true, false, true, false, false, false,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            return Update(connection, instance, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Instance form: passing a container makes the flag-based helper append
        /// RefreshInstanceOperation, so the returned instance comes from that refresh.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesToUpdate = new List<ICCLInstance>();
            instancesToUpdate.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToUpdate)))
            {
                return ExecuteOperationSequence(connection,
                    container, comments,
                    true, false, true, false, false, false,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        /// <summary>
        /// When externalFileLocation is non-empty, the file must exist, and its path becomes a new
        /// FileBackedDescriptor set on the caller's instance before the update. The caller's object
        /// is therefore changed even if the update later fails. A null or empty location keeps the
        /// existing descriptor.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instance, string externalFileLocation, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            if (!String.IsNullOrEmpty(externalFileLocation))
            {
                if (!File.Exists(externalFileLocation))
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new FileNotFoundException("The external file resource that was to be used for the Update operation was not found", externalFileLocation));
                }

                FileBackedDescriptor newFileBackedDescriptor = new FileBackedDescriptor(externalFileLocation);
                NamedValueAccessor<FileBackedDescriptor, FileBackedDescriptor>.SetIn(instance, newFileBackedDescriptor);
            }


            List<ICCLInstance> instancesToUpdate = new List<ICCLInstance>();
            instancesToUpdate.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToUpdate)))
            {
                return ExecuteOperationSequence(connection,
                    container, comments,
                    true, false, true, false, false, false,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        /// <summary>
        /// The source connection is carried in the extended parameters under
        /// SourceRepositoryConnectionAccessor. A null set is created first so there is somewhere to
        /// store it, and a set passed by the caller is modified in place.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instanceFromOtherConnection, RepositoryConnection otherConnection, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instanceFromOtherConnection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instanceFromOtherConnection"));
            }
            if (otherConnection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("otherConnection"));
            }

            if (extendedParameters == null)
            {
                extendedParameters = ExtendedParameters.Create();
            }
            NamedValueAccessor<SourceRepositoryConnectionAccessor, RepositoryConnection>.SetIn(extendedParameters, otherConnection);

            List<ICCLInstance> instancesToUpdate = new List<ICCLInstance>();
            instancesToUpdate.Add(instanceFromOtherConnection);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToUpdate)))
            {
                return ExecuteOperationSequence(connection,
                    container, comments,
                    true, false, true, false, false, false,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        /// <summary>
        /// Property-level update through a change set: only modifiedProperties are marked as
        /// changed and the lock is kept. refreshInstance chooses between a re-read and the
        /// committed item.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instance, IEnumerable<IECPropertyValue> modifiedProperties, bool refreshInstance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            return CommitChangeSetUpdate(connection, instance, modifiedProperties, refreshInstance, comments, false, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        /// <summary>
        /// Here the source connection is stored on the instance itself, not in the extended
        /// parameters as in the container-based variant.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instanceFromOtherConnection, IEnumerable<IECPropertyValue> modifiedProperties, RepositoryConnection otherConnection, bool refreshInstance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instanceFromOtherConnection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instanceFromOtherConnection"));
            }
            if (otherConnection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("otherConnection"));
            }

            NamedValueAccessor<SourceRepositoryConnectionAccessor, RepositoryConnection>.SetIn(instanceFromOtherConnection, otherConnection);
            return CommitChangeSetUpdate(connection, instanceFromOtherConnection, modifiedProperties, refreshInstance, comments, false, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        /// <summary>
        /// UpdateAndReleaseLock overloads use the flags true, true, true, false, true, false. That
        /// gives an UpdateOperation followed by a ManageLockOperation with releaseLock and
        /// promotePrivateWorkingCopy both true, and no local purge.
        /// </summary>
        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            return UpdateAndReleaseLock(connection, moniker, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);


            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            return ExecuteOperationSequence(connection,
                query, comments,
                true, true, true, false, true, false,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            return UpdateAndReleaseLock(connection, key, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "UpdateAndReleaseLock");

            return ExecuteOperationSequence(connection,
                query, comments,
                true, true, true, false, true, false,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            return UpdateAndReleaseLock(connection, instance, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Instance form: as with Update, the container route adds a refresh after the lock
        /// release, so the returned instance is the refreshed one.
        /// </summary>
        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesToUpdate = new List<ICCLInstance>();
            instancesToUpdate.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToUpdate)))
            {
                return ExecuteOperationSequence(connection,
                    container, comments,
                    true, true, true, false, true, false,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        /// <summary>
        /// Same external-file handling as the matching Update overload: the descriptor is replaced
        /// when a location is given, then update, lock release and refresh follow.
        /// </summary>
        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string externalFileLocation, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            if (!String.IsNullOrEmpty(externalFileLocation))
            {
                if (!File.Exists(externalFileLocation))
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new FileNotFoundException("The external file resource that was to be used for the Update operation was not found", externalFileLocation));
                }

                FileBackedDescriptor newFileBackedDescriptor = new FileBackedDescriptor(externalFileLocation);
                NamedValueAccessor<FileBackedDescriptor, FileBackedDescriptor>.SetIn(instance, newFileBackedDescriptor);
            }


            List<ICCLInstance> instancesToUpdate = new List<ICCLInstance>();
            instancesToUpdate.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToUpdate)))
            {
                return ExecuteOperationSequence(connection,
                    container, comments,
                    true, true, true, false, true, false,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        /// <summary>
        /// Unlike its Update counterpart, this stores the source connection on the instance rather
        /// than in extendedParameters, which may stay null.
        /// </summary>
        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, ICCLInstance instanceFromOtherConnection, RepositoryConnection otherConnection, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instanceFromOtherConnection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instanceFromOtherConnection"));
            }
            if (otherConnection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("otherConnection"));
            }

            NamedValueAccessor<SourceRepositoryConnectionAccessor, RepositoryConnection>.SetIn(instanceFromOtherConnection, otherConnection);

            List<ICCLInstance> instancesToUpdate = new List<ICCLInstance>();
            instancesToUpdate.Add(instanceFromOtherConnection);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToUpdate)))
            {
                return ExecuteOperationSequence(connection,
                    container, comments,
                    true, true, true, false, true, false,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        /// <summary>
        /// Change-set variant that releases the lock and promotes the private working copy through
        /// the post-processing ManageLockOperation after the commit.
        /// </summary>
        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, IEnumerable<IECPropertyValue> modifiedProperties, bool refreshInstance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            return CommitChangeSetUpdate(connection, instance, modifiedProperties, refreshInstance, comments, true, true, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        public static ICCLInstance UpdateAndReleaseLock(RepositoryConnection connection, ICCLInstance instanceFromOtherConnection, IEnumerable<IECPropertyValue> modifiedProperties, RepositoryConnection otherConnection, bool refreshInstance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instanceFromOtherConnection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instanceFromOtherConnection"));
            }
            if (otherConnection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("otherConnection"));
            }

            NamedValueAccessor<SourceRepositoryConnectionAccessor, RepositoryConnection>.SetIn(instanceFromOtherConnection, otherConnection);
            return CommitChangeSetUpdate(connection, instanceFromOtherConnection, modifiedProperties, refreshInstance, comments, true, true, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        public static void KeepRepositoryChangesAndReleaseLock(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            KeepRepositoryChangesAndReleaseLock(connection, moniker, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Keeps what is in the repository and releases the lock without updating. The flags false,
        /// true, true, false, true, false produce only a ManageLockOperation with release and
        /// promotion on, and no refresh because executeUpdate is false.
        /// </summary>
        public static void KeepRepositoryChangesAndReleaseLock(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);

            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            ExecuteOperationSequence(connection,
                query, comments,
                false, true, true, false, true, false,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        public static void KeepRepositoryChangesAndReleaseLock(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            KeepRepositoryChangesAndReleaseLock(connection, key, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void KeepRepositoryChangesAndReleaseLock(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "KeepRepositoryChangesAndReleaseLock");

            ExecuteOperationSequence(connection,
                query, comments,
                false, true, true, false, true, false,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        public static void KeepRepositoryChangesAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            KeepRepositoryChangesAndReleaseLock(connection, instance, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void KeepRepositoryChangesAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesToKeep = new List<ICCLInstance>();
            instancesToKeep.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToKeep)))
            {
                ExecuteOperationSequence(connection,
                    container, comments,
                    false, true, true, false, true, false,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, string moniker, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            UndoRepositoryChangesAndReleaseLock(connection, moniker, comments, purgeBackups, backupLocalChanges, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Undo uses the flags false, true, purgeBackups, backupLocalChanges, false, true. The
        /// ManageLockOperation releases the lock without promoting the working copy, then a
        /// PurgeLocalBackingFileOperation receives backupLocalChanges and purgeBackups in that
        /// order.
        /// </summary>
        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, string moniker, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);


            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            ExecuteOperationSequence(connection,
                query, comments,
                false, true, purgeBackups, backupLocalChanges, false, true,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        /// <summary>
        /// Defaults purgeBackups to true and backupLocalChanges to false.
        /// </summary>
        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            UndoRepositoryChangesAndReleaseLock(connection, moniker, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            UndoRepositoryChangesAndReleaseLock(connection, moniker, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, ECTypedKey key, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            UndoRepositoryChangesAndReleaseLock(connection, key, comments, purgeBackups, backupLocalChanges, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, ECTypedKey key, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "UndoRepositoryChangesAndReleaseLock");

            ExecuteOperationSequence(connection,
                query, comments,
                false, true, purgeBackups, backupLocalChanges, false, true,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            UndoRepositoryChangesAndReleaseLock(connection, key, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }
        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            UndoRepositoryChangesAndReleaseLock(connection, key, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            UndoRepositoryChangesAndReleaseLock(connection, instance, comments, purgeBackups, backupLocalChanges, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Instance form of the undo; it runs the same lock release and purge against the caller's
        /// object in a one-item container.
        /// </summary>
        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesToUndo = new List<ICCLInstance>();
            instancesToUndo.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToUndo)))
            {
                ExecuteOperationSequence(connection,
                    container, comments,
                    false, true, purgeBackups, backupLocalChanges, false, true,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            UndoRepositoryChangesAndReleaseLock(connection, instance, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void UndoRepositoryChangesAndReleaseLock(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            UndoRepositoryChangesAndReleaseLock(connection, instance, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        public static void PurgeLocal(RepositoryConnection connection, string moniker, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            PurgeLocal(connection, moniker, comments, purgeBackups, backupLocalChanges, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// PurgeLocal uses the flags false, false, purgeBackups, backupLocalChanges, false, true.
        /// Neither update nor lock handling is added, so the only operation is the
        /// PurgeLocalBackingFileOperation.
        /// </summary>
        public static void PurgeLocal(RepositoryConnection connection, string moniker, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }
            CheckIfSupportsMoniker(connection, true);


            ECQuery query = new ECQuery(new MonikerExpression(new string[] { moniker }));

            ExecuteOperationSequence(connection,
                query, comments,
                false, false, purgeBackups, backupLocalChanges, false, true,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        /// <summary>
        /// Defaults purgeBackups to true and backupLocalChanges to false, matching the undo short
        /// forms.
        /// </summary>
        public static void PurgeLocal(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            PurgeLocal(connection, moniker, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void PurgeLocal(RepositoryConnection connection, string moniker, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            PurgeLocal(connection, moniker, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        public static void PurgeLocal(RepositoryConnection connection, ECTypedKey key, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            PurgeLocal(connection, key, comments, purgeBackups, backupLocalChanges, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void PurgeLocal(RepositoryConnection connection, ECTypedKey key, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            ECQuery query = ConstructQueryFromKey(connection, key, "PurgeLocal");

            ExecuteOperationSequence(connection,
                query, comments,
                false, false, purgeBackups, backupLocalChanges, false, true,
                onlyExecuteIfLockHeld, ignoreIfNotSupported,
                extendedParameters);
        }

        public static void PurgeLocal(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            PurgeLocal(connection, key, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void PurgeLocal(RepositoryConnection connection, ECTypedKey key, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            PurgeLocal(connection, key, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        public static void PurgeLocal(RepositoryConnection connection, ICCLInstance instance, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            PurgeLocal(connection, instance, comments, purgeBackups, backupLocalChanges, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        /// <summary>
        /// Instance form of the purge, run against the caller's object in a one-item container.
        /// </summary>
        public static void PurgeLocal(RepositoryConnection connection, ICCLInstance instance, string comments, bool purgeBackups, bool backupLocalChanges, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instance == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            List<ICCLInstance> instancesToPurge = new List<ICCLInstance>();
            instancesToPurge.Add(instance);

            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection,
                1, PageableContainer<ICCLInstance>.AllRemainingData,
                new ForwardCursorDataSupplier<ICCLInstance>(instancesToPurge)))
            {
                ExecuteOperationSequence(connection,
                    container, comments,
                    false, false, purgeBackups, backupLocalChanges, false, true,
                    onlyExecuteIfLockHeld, ignoreIfNotSupported,
                    extendedParameters);
            }
        }

        public static void PurgeLocal(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            PurgeLocal(connection, instance, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }

        public static void PurgeLocal(RepositoryConnection connection, ICCLInstance instance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            PurgeLocal(connection, instance, comments, true, false, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        /// <summary>
        /// Shared retrieve step for queries and containers: one RetrieveBackingFileOperation with
        /// the caller's conflict handling, loading the FileBackedDescriptor, writing nothing and
        /// sending no comments. A successful instance has its local location resolved through
        /// FileResourceManager; otherwise null is returned.
        /// </summary>
        private static string Retrieve(RepositoryConnection connection, object queryOrContainer, ResourceConflictHandling conflictHandling, IExtendedParameters extendedParameters)
        {
            // The two boolean arguments are the same for every retrieve in this class, including
            // LockAndRetrieve, so only conflictHandling varies between callers.
            RetrieveBackingFileOperation retrieveFileOp = new RetrieveBackingFileOperation(conflictHandling, true, false);
            List<ECOperation> operations = new List<ECOperation>();
            operations.Add(retrieveFileOp);

            ICCLInstance resultInstance = ExecuteOperationSequence(connection,
                queryOrContainer, operations, LoadModifiers.IncludeFileBackedDescriptor,
                WriteModifiers.None, null, extendedParameters);

            if (resultInstance != null)
            {
                FileResourceManager fileResourceManager = new FileResourceManager(connection);
                return fileResourceManager.GetFileLocation(resultInstance);
            }

            return null;
        }
        /// <summary>
        /// Shared lock step: a single ObtainLockOperation with IncludeLockDescriptor loading, so
        /// the returned instance carries its lock state. The descriptor is read with TryGetFrom,
        /// and null is returned when no instance succeeded.
        /// </summary>
        private static LockDescriptor Lock(RepositoryConnection connection, object queryOrContainer, string comments, bool allowSharedLock, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (queryOrContainer == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("queryOrContainer"));
            }


            ObtainLockOperation obtainLockOp = new ObtainLockOperation(allowSharedLock, ignoreIfNotSupported);

            ICCLInstance resultInstance = ExecuteOperationSequence(connection,
                queryOrContainer, OperationSequenceHelper.CreateSequence(obtainLockOp), LoadModifiers.IncludeLockDescriptor,
                WriteModifiers.None, comments, extendedParameters);

            LockDescriptor lockDescriptor = null;

            if (resultInstance != null)
            {
                NamedValueAccessor<LockDescriptor, LockDescriptor>.TryGetFrom(resultInstance, out lockDescriptor);
            }

            return lockDescriptor;
        }

        /// <summary>
        /// Lock then retrieve: the lock operation is placed ahead of the retrieve in the list. Both
        /// descriptors are loaded, so one result instance yields both the lock descriptor and the
        /// file location.
        /// </summary>
        private static string LockAndRetrieve(RepositoryConnection connection, object queryOrContainer, string comments, bool allowSharedLock, bool ignoreIfNotSupported, out LockDescriptor lockDescriptor, ResourceConflictHandling conflictHandling, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (queryOrContainer == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("queryOrContainer"));
            }

            RetrieveBackingFileOperation retrieveFileOp = new RetrieveBackingFileOperation(conflictHandling, true, false);
            ObtainLockOperation obtainLockOp = new ObtainLockOperation(allowSharedLock, ignoreIfNotSupported);
            List<ECOperation> operations = new List<ECOperation>();
            operations.Add(obtainLockOp);
            operations.Add(retrieveFileOp);

            ICCLInstance resultInstance = ExecuteOperationSequence(connection,
                queryOrContainer, operations,
                LoadModifiers.IncludeFileBackedDescriptor | LoadModifiers.IncludeLockDescriptor,
                WriteModifiers.None, comments, extendedParameters);

            // Set before the result check, so the out parameter is assigned on the null-result
            // path as well.
            lockDescriptor = null;

            if (resultInstance != null)
            {
                NamedValueAccessor<LockDescriptor, LockDescriptor>.TryGetFrom(resultInstance, out lockDescriptor);

                FileResourceManager fileResourceManager = new FileResourceManager(connection);
                return fileResourceManager.GetFileLocation(resultInstance);
            }

            return null;
        }

        /// <summary>
        /// Shared export step: runs ExportBackingFileOperation into exportPath followed by
        /// RefreshInstanceOperation, then resolves the refreshed instance's file location. It
        /// returns just the file name, so a location ending in dir\report.pdf gives report.pdf.
        /// Returns null when no instance succeeded.
        /// </summary>
        private static string ExportFile(RepositoryConnection connection, object queryOrContainer, string exportPath, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (queryOrContainer == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("queryOrContainer"));
            }
            if (String.IsNullOrEmpty(exportPath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("exportPath"));
            }
            if (!Directory.Exists(exportPath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new DirectoryNotFoundException("The directory '" + exportPath + "' does not exist."));
            }

            ICCLInstance resultInstance = ExecuteOperationSequence(connection,
                queryOrContainer, OperationSequenceHelper.CreateSequence(
                    new ExportBackingFileOperation(exportPath),
                    new RefreshInstanceOperation()),
                LoadModifiers.IncludeFileBackedDescriptor,
                WriteModifiers.None, comments, extendedParameters);

            if (resultInstance == null)
            {
                return null;
            }


            FileResourceManager fileResourceManager = new FileResourceManager(connection);

            string fileLocation = null;
            // Only FileBackedDescriptorMissingException from the location lookup is handled here;
            // other exceptions pass through unchanged.
            try
            {
                fileLocation = fileResourceManager.GetFileLocation(resultInstance);
            }
            catch (FileBackedDescriptorMissingException e)
            {
                // The missing descriptor is sorted by class. A repository without a document class
                // gets its own ProgrammerException, a document-class instance rethrows the
                // original exception, and any other class gets a ProgrammerException naming both
                // classes.
                ICCLan documentClass = RepositoryStandardClassesHelper.DocumentClass(connection);
                if (documentClass == null)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("Export operation can not be executed because the RepositoryStandardClassesHelper.DocumentClass returned null.", e));
                }
                if (resultInstance.ClassDefinition.Is(documentClass))
                {
                    // A bare throw keeps the original exception and its stack trace for document
                    // instances.
                    throw;
                }
                else
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException(
                        String.Format(System.Globalization.CultureInfo.CurrentCulture, "Export operation can not be executed because the instance is not of the document class.  Current class: '{0}'  File backable class: '{1}'.",
                        resultInstance.ClassDefinition.Name,
                        documentClass.Name), e));
                }
            }

            return Path.GetFileName(fileLocation);
        }

        /// <summary>
        /// Turns a typed key into a query. CCLName, ClassName and InstanceId must all be non-empty,
        /// and methodName goes into each message: a key without a class name passed to Lock reports
        /// "The key input into the Lock method has a null value for the class name." Any exception
        /// from QueryHelper.CreateQuery is wrapped in a ProgrammerException that keeps it as the
        /// inner exception.
        /// </summary>
        private static ECQuery ConstructQueryFromKey(RepositoryConnection connection, ECTypedKey key, string methodName)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (key == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("key"));
            }
            if (String.IsNullOrEmpty(key.CCLName))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentException(
                    String.Format(System.Globalization.CultureInfo.CurrentCulture, "The key input into the {0} method has a null value for the schema name.", methodName), "key"));
            }
            if (String.IsNullOrEmpty(key.ClassName))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentException(
                    String.Format(System.Globalization.CultureInfo.CurrentCulture, "The key input into the {0} method has a null value for the class name.", methodName), "key"));
            }
            if (String.IsNullOrEmpty(key.InstanceId))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentException(
                    String.Format(System.Globalization.CultureInfo.CurrentCulture, "The key input into the {0} method has a null value for the instance Id.", methodName), "key"));
            }

            try
            {
                // The schema context comes from the shared persistence service for this
                // connection, so the key is resolved against that repository's schema.
                return QueryHelper.CreateQuery(s_persistenceService.GetSchemaContext(connection), key);
            }
            catch (Exception E)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException(
                    String.Format(System.Globalization.CultureInfo.CurrentCulture, "Unable to create a query from the key input into the {0} method.", methodName), E));
            }
        }

        /// <summary>
        /// Builds, without saving, a document-class instance for a local file. It sets the id and
        /// global id, fills the file metadata properties, and attaches a FileBackedDescriptor
        /// pointing at the source path. When a parent is given, it also adds a forward
        /// document-parent relationship.
        /// </summary>
        private static ICCLInstance CreateNewFileBackedInstance(RepositoryConnection connection, ICCLInstance parentInstance, string sourceFileFilePath, string newInstanceId, string newGlobalId)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(sourceFileFilePath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("sourceFileFilePath"));
            }
            // File.Exists is false for directories, so a folder path is rejected here as well as a
            // missing file.
            if (!File.Exists(sourceFileFilePath))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new FileNotFoundException("The file '" + sourceFileFilePath + "' could not be found."));
            }
            // A null or empty id is replaced by a new GUID string.
            if (String.IsNullOrEmpty(newInstanceId))
            {
                newInstanceId = System.Guid.NewGuid().ToString();
            }


            String sourceFileName = Path.GetFileName(sourceFileFilePath);

            ICCLan documentClass = RepositoryStandardClassesHelper.DocumentClass(connection);
            if (documentClass == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("The DocumentClass for " + connection.DisplayLabel + " could not be found."));
            }

            ICCLInstance newFileInstance = documentClass.CreateInstance();
            newFileInstance.InstanceId = newInstanceId;

            // Global id rules: a missing property with a requested id throws. A present property
            // with no requested id gets a new GUID, and a present property with a given id stores
            // it. A missing property with no requested id leaves nothing to set.
            IECPropertyValue newGlobalIdProp = InstanceGlobalId.GetProperty(newFileInstance);
            if ((newGlobalIdProp == null) &&
                (!String.IsNullOrEmpty(newGlobalId)))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("InsertFile Error: GlobalId property does not exist for this instance."));
            }
            if (newGlobalIdProp != null)
            {
                if (String.IsNullOrEmpty(newGlobalId))
                {
                    newGlobalIdProp.StringValue = System.Guid.NewGuid().ToString();
                }
                else
                {
                    newGlobalIdProp.StringValue = newGlobalId;
                }
            }

            // The class's file-properties descriptor names the properties that receive file
            // metadata. Each null name is skipped, and a null descriptor skips all of them.
            FilePropertiesDescriptor fileProperties = StandardPropertiesHelper.GetFilePropertiesDescriptor(newFileInstance.ClassDefinition);

            IECPropertyValue newPropValue = null;
            if (fileProperties != null)
            {
                String fileNamePropName = fileProperties.FileName;
                if (fileNamePropName != null)
                {
                    // The file name is set with SetAsString without a prior lookup. The remaining
                    // properties must already exist on the instance, or a ProgrammerException
                    // naming the property and class is thrown.
                    newFileInstance.SetAsString(fileNamePropName, sourceFileName);
                }

                FileInfo newFileInfo = new FileInfo(sourceFileFilePath);

                String fileSizePropName = fileProperties.FileSize;
                if (fileSizePropName != null)
                {
                    newPropValue = newFileInstance.FindPropertyValue(fileSizePropName, true, false, false);
                    if (newPropValue != null)
                    {
                        // Length is a byte count stored as a double, so 1048576 bytes becomes
                        // 1048576.0; the conversion is exact for any size up to 2^53 bytes.
                        newPropValue.DoubleValue = newFileInfo.Length;
                    }
                    else
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("\nThe property " + fileSizePropName + " for " + newFileInstance.ClassDefinition.Name + " coud not be found."));
                    }
                }

                String dateModifiedPropName = fileProperties.DateModified;
                if (dateModifiedPropName != null)
                {
                    newPropValue = newFileInstance.FindPropertyValue(dateModifiedPropName, true, false, false);
                    if (newPropValue != null)
                    {
                        // LastWriteTime and CreationTime are FileInfo's local-time values, stored
                        // through NativeValue as they are.
                        newPropValue.NativeValue = newFileInfo.LastWriteTime;
                    }
                    else
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("\nThe property " + dateModifiedPropName + " for " + newFileInstance.ClassDefinition.Name + " coud not be found."));
                    }
                }

                String dateCreatedPropName = fileProperties.DateCreated;
                if (dateCreatedPropName != null)
                {
                    newPropValue = newFileInstance.FindPropertyValue(dateCreatedPropName, true, false, false);
                    if (newPropValue != null)
                    {
                        newPropValue.NativeValue = newFileInfo.CreationTime;
                    }
                    else
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("\nThe property " + dateCreatedPropName + " for " + newFileInstance.ClassDefinition.Name + " coud not be found."));
                    }
                }

                String readOnlyPropName = fileProperties.IsReadOnly;
                if (readOnlyPropName != null)
                {
                    newPropValue = newFileInstance.FindPropertyValue(readOnlyPropName, true, false, false);
                    if (newPropValue != null)
                    {
                        newPropValue.NativeValue = newFileInfo.IsReadOnly;
                    }
                    else
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("\nThe property " + readOnlyPropName + " for " + newFileInstance.ClassDefinition.Name + " coud not be found."));
                    }
                }

                String hiddenPropName = fileProperties.IsHidden;
                if (hiddenPropName != null)
                {
                    newPropValue = newFileInstance.FindPropertyValue(hiddenPropName, true, false, false);
                    if (newPropValue != null)
                    {
                        // Hidden is read from the attribute flags: Hidden | Archive masks to
                        // Hidden and gives true, while Archive alone masks to 0 and gives false.
                        newPropValue.NativeValue = ((newFileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden);
                    }
                    else
                    {
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("\nThe property " + hiddenPropName + " for " + newFileInstance.ClassDefinition.Name + " coud not be found."));
                    }
                }
            }

            // The descriptor records the full source path the caller supplied, and SetIn attaches
            // it to the new instance.
            FileBackedDescriptor fileBackedDescriptor = new FileBackedDescriptor(sourceFileFilePath);
            NamedValueAccessor<FileBackedDescriptor, FileBackedDescriptor>.SetIn(newFileInstance, fileBackedDescriptor);

            // The parent link is added to the new instance's relationship collection with its own
            // GUID id, so the relationship is part of the instance that InsertFile receives.
            if (parentInstance != null)
            {
                ICCLRelationshipClass docParentRelClass = RepositoryStandardClassesHelper.DocumentParentRelationshipClass(connection);
                newFileInstance.GetRelationshipInstances().Add(
                    docParentRelClass, RelatedInstanceDirection.Forward,
                    parentInstance, Guid.NewGuid().ToString());
            }

            return newFileInstance;
        }


        /// <summary>
        /// Resolves a folder's location. A null folder maps to the repository identifier's
        /// Location. Any other instance must carry a FolderBackedDescriptor, or
        /// FolderBackedDescriptorMissingException is thrown, and its path comes from
        /// FolderResourceManager.
        /// </summary>
        internal static string GetFolderPath(RepositoryConnection connection, ICCLInstance folderInstance)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            if (folderInstance == null)
            {
                return connection.RepositoryIdentifier.Location;
            }


            if (!NamedValueAccessor<FolderBackedDescriptor, FolderBackedDescriptor>.IsContainedIn(folderInstance))
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new FolderBackedDescriptorMissingException("folderInstance"));
            }

            FolderResourceManager folderResourceManager = new FolderResourceManager(connection);
            return folderResourceManager.GetFolderLocation(folderInstance);
        }

        /// <summary>
        /// Reads only the SupportsMonikers assertion of the repository policy. With throwException
        /// false it never throws and returns the Supported flag; with true it throws when monikers
        /// are unsupported and otherwise returns true. The connection is not null-checked here;
        /// every caller in this file checks it first.
        /// </summary>
        internal static bool CheckIfSupportsMoniker(RepositoryConnection connection, bool throwException)
        {
            PersistenceServicePolicy repoPolicy = s_persistenceService.GetRepositoryPolicy(connection.RepositoryIdentifier, null, PersistenceServicePolicy.PolicyAssertionNames.SupportsMonikers);
            if (!repoPolicy.SupportsMonikers.Supported & throwException)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.ProgrammerException("Moniker not supported for this repository (" + connection.DisplayLabel + ")."));
            }

            return repoPolicy.SupportsMonikers.Supported;
        }

        /// <summary>
        /// Inspects only the first item, and an empty container throws
        /// InstanceDoesNotExistException. With no LockDescriptor on that item, the result is false
        /// and lockDescriptor stays null.
        /// </summary>
        private static bool TestIfLocked(PageableContainer<ICCLInstance> container, out LockDescriptor lockDescriptor)
        {
            if (0 == container.Count)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new InstanceDoesNotExistException("TestIfLocked: The passed-in container does not contain any instances."));
            }

            lockDescriptor = null;

            if (!NamedValueAccessor<LockDescriptor, LockDescriptor>.IsContainedIn(container[0]))
            {
                return false;
            }

            // GetFrom follows the IsContainedIn check just above, so a descriptor is present when
            // it is read.
            lockDescriptor = NamedValueAccessor<LockDescriptor, LockDescriptor>.GetFrom(container[0]);

            // A descriptor in state NoLock counts as unlocked. Any other state returns true
            // with the descriptor set.
            if (LockState.NoLock == lockDescriptor.CurrentState)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Re-reads an instance by its id with all properties and the requested load modifiers,
        /// optionally selecting related instances too. Exactly one match is required; zero or
        /// several throw InstanceDoesNotExistException naming the stale instance's id.
        /// </summary>
        internal static ICCLInstance GetFreshInstance(RepositoryConnection connection, ICCLInstance staleInstance, bool selectAllRelatedInstances, LoadModifiers loadModifiers)
        {
            ECQuery freshQuery = QueryHelper.CreateQueryForInstanceId(staleInstance);
            freshQuery.SelectClause.SelectAllProperties = true;
            if (selectAllRelatedInstances)
            {
                QueryHelper.SelectAllRelatedInstances(freshQuery, false, 1);
            }

            using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                 freshQuery, new ECQuerySettings(loadModifiers)))
            {
                if (1 != results.Count)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new InstanceDoesNotExistException("The instance with id: " + staleInstance.InstanceId + " was not found."));
                }

                return results[0];
            }
        }

        /// <summary>
        /// Translates flags into an operation list. executeUpdate adds UpdateOperation, and
        /// executeUpdate or releaseLock adds ManageLockOperation. purgeLocalWorkingCopy adds
        /// PurgeLocalBackingFileOperation, and a container together with executeUpdate adds
        /// RefreshInstanceOperation last. Example: Update on an instance gives Update, ManageLock,
        /// Refresh, while PurgeLocal gives only the purge. purgeBackups and backupLocalChanges
        /// matter only when the purge is included.
        /// </summary>
        private static ICCLInstance ExecuteOperationSequence(
            RepositoryConnection connection,
            object queryOrContainer, string comments,
            bool executeUpdate, bool releaseLock,
            bool purgeBackups, bool backupLocalChanges,
            bool promotePrivateWorkingCopy, bool purgeLocalWorkingCopy,
            bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported,
            IExtendedParameters extendedParameters)
        {
            List<ECOperation> operations = new List<ECOperation>();

            if (executeUpdate)
            {
                operations.Add(new UpdateOperation(ignoreIfNotSupported));
            }
            if (executeUpdate || releaseLock)
            {
                // The last ManageLockOperation argument is fixed to true for every caller of this
                // helper, and the same value is used in CommitChangeSetUpdate.
                operations.Add(new ManageLockOperation(releaseLock, promotePrivateWorkingCopy, onlyExecuteIfLockHeld, true));
            }
            if (purgeLocalWorkingCopy)
            {
                operations.Add(new PurgeLocalBackingFileOperation(backupLocalChanges, purgeBackups, ignoreIfNotSupported));
            }
            // Refresh is appended only for containers, so query-based updates return the batch's
            // item without a re-read.
            if ((queryOrContainer is PageableContainer<ICCLInstance>) &&
                executeUpdate)
            {
                operations.Add(new RefreshInstanceOperation());
            }


            // Every flag-driven sequence loads file, folder and lock descriptors and writes
            // backing files and folders, whichever operations were chosen.
            return ExecuteOperationSequence(connection, queryOrContainer,
                operations, LoadModifiers.IncludeFileBackedDescriptor | LoadModifiers.IncludeFolderBackedDescriptor | LoadModifiers.IncludeLockDescriptor,
                WriteModifiers.IncludeBackingFiles | WriteModifiers.IncludeBackingFolders,
                comments, extendedParameters);
        }

        /// <summary>
        /// Commits a property-level update through a ChangeSet. The instance is added and marked
        /// modified for modifiedProperties, and a ManageLockOperation runs as post-processing. The
        /// result handler keeps either the committed item or, when refreshInstance is true, a fresh
        /// re-read with file, folder and lock descriptors. A failure rethrows the inner exception,
        /// and null is returned if no success is reported.
        /// </summary>
        internal static ICCLInstance CommitChangeSetUpdate(RepositoryConnection connection, ICCLInstance instance, IEnumerable<IECPropertyValue> modifiedProperties, bool refreshInstance, string comments, bool releaseLock, bool promotePrivateWorkingCopy, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            List<ECOperation> postProcessOps = new List<ECOperation>();
            postProcessOps.Add(new ManageLockOperation(releaseLock, promotePrivateWorkingCopy, onlyExecuteIfLockHeld, true));

            ICCLInstance successInstance = null;

            // The using block ends the change set's lifetime after CommitChangeSet returns.
            using (ChangeSet changes = new ChangeSet())
            {
                changes.Add(instance);
                changes.MarkModified(instance, modifiedProperties);

                BatchExecutionController<ICCLInstance> executionController =
                    new BatchExecutionController<ICCLInstance>(true);

                executionController.ExecutionResultAvailable +=
                    new EventHandler<ExecutionResultAvailableEventArgs<ICCLInstance>>((sender, e) =>
                    {
                        if (e.Result.IsSuccess)
                        {
                            if (refreshInstance)
                            {
                                // The re-read happens inside the result handler and uses the
                                // committed item's id, so the refreshed copy is what the method
                                // returns.
                                successInstance = GetFreshInstance(connection, e.Result.Item, false,
                                    LoadModifiers.IncludeFileBackedDescriptor | LoadModifiers.IncludeFolderBackedDescriptor | LoadModifiers.IncludeLockDescriptor);
                            }
                            else
                            {
                                successInstance = e.Result.Item;
                            }
                        }
                        else
                        {
                            throw RENRALIO.Exceptions.ThrowingPolicy.Apply(e.Result.Error.InnerException);
                        }
                    });

                s_persistenceService.CommitChangeSet(connection, changes, comments,
                    WriteModifiers.IncludeBackingFiles | WriteModifiers.IncludeBackingFolders,
                    null, postProcessOps, executionController, extendedParameters);
            }

            return successInstance;
        }

        /// <summary>
        /// Core runner: validates its arguments, then attaches a handler that records the item of
        /// each successful result and rethrows the inner exception of a failed one. It dispatches
        /// to the persistence service's query overload for an ECQuery and to its container overload
        /// otherwise. Returns the item from the last success event, or null when none arrives.
        /// </summary>
        internal static ICCLInstance ExecuteOperationSequence(
            RepositoryConnection connection,
            object queryOrContainer, IList<ECOperation> operationSequence,
            LoadModifiers loadModifiers, WriteModifiers writeModifiers,
            string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (queryOrContainer == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("queryOrContainer"));
            }
            if (operationSequence == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("operationSequence"));
            }


            ICCLInstance successInstance = null;

            // A new controller is created on each call, so the captured successInstance belongs to
            // this call alone.
            BatchExecutionController<ICCLInstance> executionController =
                new BatchExecutionController<ICCLInstance>(true);

            executionController.ExecutionResultAvailable +=
                new EventHandler<ExecutionResultAvailableEventArgs<ICCLInstance>>((sender, e) =>
                {
                    if (e.Result.IsSuccess)
                    {
                        successInstance = e.Result.Item;
                    }
                    else
                    {
                        // Only the inner exception is rethrown, so callers see the underlying
                        // error rather than the result's Error object.
                        throw RENRALIO.Exceptions.ThrowingPolicy.Apply(e.Result.Error.InnerException);
                    }
                });

            // An ECQuery is recognised with as; anything else is cast to
            // PageableContainer<ICCLInstance> for the other overload.
            ECQuery query = queryOrContainer as ECQuery;
            if (query != null)
            {
                s_persistenceService.ExecuteOperations(
                    connection, query, comments,
                    operationSequence,
                    loadModifiers,
                    writeModifiers,
                    executionController,
                    extendedParameters);
            }
            else
            {
                s_persistenceService.ExecuteOperations(
                    connection, queryOrContainer as PageableContainer<ICCLInstance>, comments,
                    operationSequence,
                    loadModifiers,
                    writeModifiers,
                    executionController,
                    extendedParameters);
            }


            return successInstance;
        }

        /// <summary>
        /// The single persistence service shared by all calls in this class, obtained once from
        /// PersistenceServiceFactory when the class is initialised; every query, policy lookup and
        /// operation above goes through it.
        /// </summary>
        private static PersistenceService s_persistenceService = PersistenceServiceFactory.GetService();
    }
}
