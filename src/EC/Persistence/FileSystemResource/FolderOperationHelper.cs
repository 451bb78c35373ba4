using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using ECOperations = RENRALIO.ECSystem.Operations;

namespace RENRALIO.EC.Persistence.FileSystemResource
{
    /// <summary>
    /// A collection of convenience methods to insert, update, or delete an instance and
    /// its associated data items through the persistence service.
    /// </summary>
    public static class FolderOperationHelper
    {
        #region Insert Methods With moniker

        /// <summary>
        /// Reports whether this repository's folder-parent relationship forbids folders with no
        /// parent. Callers can check this before inserting a root-level folder, since the insert
        /// methods here accept a null or empty parent.
        /// </summary>
        public static bool CannotInsertDueToFolderParentCardinalityConstraints(RepositoryConnection connection)
        {
            ICCLRelationshipClass folderParentRelationshipClass = RepositoryStandardClassesHelper.FolderParentRelationshipClass(connection);
            if (folderParentRelationshipClass != null)
            {
                var constraint = RENRALIO.CCLObj.Instance.CCLRelationshipUtility.GetParentConstraint(folderParentRelationshipClass);
                // A lower limit of one or more means every folder must have a parent, so a folder
                // cannot be inserted without one. Any other cardinality, or no folder-parent
                // relationship class on this repository, allows the insert.
                if (constraint.Cardinality.LowerLimit >= 1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> in the file system, using the given
        /// named values, on the given parent instance, with the specified comments. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        public static ICCLInstance InsertFolder(RepositoryConnection connection, string parentInstanceMoniker, string newFolderName,
            string newInstanceId, string comments)
        {
            // An empty global id means that one is generated if the class supports it, and that
            // the class is not required to support it.
            string NotUsedGlobalId = string.Empty;
            return InsertFolderUsingGlobalId(connection, parentInstanceMoniker, newFolderName, newInstanceId, NotUsedGlobalId, comments, null);
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> in the file system, using the given
        /// named values, on the given parent instance, with the specified comments. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        public static ICCLInstance InsertFolderUsingGlobalId(RepositoryConnection connection, string parentInstanceMoniker, string newFolderName,
            string newInstanceId, string newGlobalId, string comments)
        {
            return InsertFolderUsingGlobalId(connection, parentInstanceMoniker, newFolderName, newInstanceId, newGlobalId, comments, null);
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> in the file system, using the given
        /// named values, on the given parent instance, with the specified comments,
        /// and Insert options. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        public static ICCLInstance InsertFolder(RepositoryConnection connection, string parentInstanceMoniker, string newFolderName,
            string newInstanceId, string comments, IExtendedParameters extendedParameters)
        {
            // An empty global id lets the inner call generate one when the class has the property,
            // and never fails for classes without it.
            string NotUsedGlobalId = string.Empty;

            return InsertFolderUsingGlobalId(connection, parentInstanceMoniker, newFolderName, newInstanceId, NotUsedGlobalId, comments, extendedParameters);
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> in the file system, using the given
        /// named values, on the given parent instance, with the specified comments,
        /// and Insert options. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        public static ICCLInstance InsertFolderUsingGlobalId(RepositoryConnection connection, string parentInstanceMoniker, string newFolderName,
            string newInstanceId, string newGlobalId, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(newFolderName))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("newFolderName"));
            }

            // Moniker-based calls first check that the connection supports monikers before any
            // query is built.
            FileOperationHelper.CheckIfSupportsMoniker(connection, true);

            ECQuery queryForParentInstance = null;
            // A null or empty parent moniker leaves the query null, which means the folder is
            // inserted with no parent.
            if (!String.IsNullOrEmpty(parentInstanceMoniker))
            {
                //Create the requisite query and load options.
                queryForParentInstance = new ECQuery(
                    new MonikerExpression(parentInstanceMoniker));
            }

            //Do the insert
            return InsertFolderUsingGlobalId(connection, newFolderName, queryForParentInstance, newInstanceId, newGlobalId, comments, extendedParameters);
        }
        #endregion Insert Methods With moniker

        #region Insert Methods With ECTypedKey
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> in the file system, using the given
        /// named values, on the given parent instance, with the specified comments. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        public static ICCLInstance InsertFolder(RepositoryConnection connection, ECTypedKey parentInstanceKey, string newFolderName,
            string newInstanceId, string comments)
        {
            // An empty global id means no specific id is requested, so the class is not required
            // to have a global-id property.
            string NotUsedGlobalId = string.Empty;
            return InsertFolderUsingGlobalId(connection, parentInstanceKey, newFolderName, newInstanceId, NotUsedGlobalId, comments);
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> in the file system, using the given
        /// named values, on the given parent instance, with the specified comments. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        public static ICCLInstance InsertFolderUsingGlobalId(RepositoryConnection connection, ECTypedKey parentInstanceKey, string newFolderName,
            string newInstanceId, string newGlobalId, string comments)
        {
            return InsertFolderUsingGlobalId(connection, parentInstanceKey, newFolderName, newInstanceId, newGlobalId, comments, null);
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> in the file system, using the given
        /// named values, on the given parent instance, with the specified comments,
        /// and Insert options. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        public static ICCLInstance InsertFolder(RepositoryConnection connection, ECTypedKey parentInstanceKey, string newFolderName,
            string newInstanceId, string comments, IExtendedParameters extendedParameters)
        {
            // An empty global id means generate one if possible. It never makes the insert fail
            // for lack of the property.
            string NotUsedGlobalId = string.Empty;

            return InsertFolderUsingGlobalId(connection, parentInstanceKey, newFolderName, newInstanceId, NotUsedGlobalId, comments, extendedParameters);
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> in the file system, using the given
        /// named values, on the given parent instance, with the specified comments,
        /// and Insert options. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        public static ICCLInstance InsertFolderUsingGlobalId(RepositoryConnection connection, ECTypedKey parentInstanceKey, string newFolderName,
            string newInstanceId, string newGlobalId, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(newFolderName))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("newFolderName"));
            }

            ECQuery queryForParentInstance = null;
            // A key from any other type system is ignored, which gives a parentless folder instead
            // of an error.
            if (parentInstanceKey != null && parentInstanceKey.TypeSystem == Utility.TYPESYSTEM_CCLOBJ)
            {
                //Create the requisite query and load options.
                queryForParentInstance = QueryHelper.CreateQuery(s_persistenceService.GetSchemaContext(connection), parentInstanceKey);
            }

            //Do the insert
            return InsertFolderUsingGlobalId(connection, newFolderName, queryForParentInstance, newInstanceId, newGlobalId, comments, extendedParameters);
        }
        #endregion Insert Methods With ECTypedKey

        #region private methods common to all insert flavors
        private static ICCLInstance InsertFolderUsingGlobalId(RepositoryConnection connection, string newFolderName,
            ECQuery queryForParentInstance, string newInstanceId, string newGlobalId, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(newFolderName))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("newFolderName"));
            }

            ICCLInstance newParentInstance = null;

            // A null query means no parent was given, so the folder is created with no parent
            // relationship.
            if (queryForParentInstance != null)
            {
                //Query to get parent instance for connection.
                using (QueryResults results = s_persistenceService.ExecuteQuery(connection,
                    queryForParentInstance,
                    new ECQuerySettings(-1, LoadModifiers.IncludeFolderBackedDescriptor, null)))
                {
                    // The parent lookup must resolve to exactly one instance. None is treated as a
                    // missing parent, and more than one as a caller error, rather than picking one
                    // of them.
                    if (results.Count == 0)
                    {
                        throw ThrowingPolicy.Apply(new InstanceDoesNotExistException("InsertFolder Error: No results returned from query for parent instance."));
                    }
                    else if (results.Count > 1)
                    {
                        throw ThrowingPolicy.Apply(new ProgrammerException("InsertFolder Error: Query for parent instance may only return one result."));
                    }
                    else
                    {
                        newParentInstance = results[0];
                    }

                }
            }

            //Create the instance from the parent instance and folder name, using the given instanceId and globalId if given.
            ICCLInstance newFolderInstance = CreateNewFolderBackedInstance(connection, newParentInstance, newFolderName, newInstanceId, newGlobalId);

            // Do the insert. Handle insert options.
            return InsertFolder(connection, newFolderInstance, comments, extendedParameters);
        }
        #endregion


        #region Insert Methods With ICCLInstance
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> as an item on the given parent instance, with
        /// the specified comments. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        public static ICCLInstance InsertFolder(RepositoryConnection connection, string newFolderName,
            string newInstanceId, ICCLInstance parentInstance, string comments)
        {
            // An empty global id here means generate one if the class has the property, otherwise
            // skip it.
            string NotUsedGlobalId = string.Empty;
            return InsertFolderUsingGlobalId(connection, newFolderName, newInstanceId, NotUsedGlobalId, parentInstance, comments);
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> as an item on the given parent instance, with
        /// the specified comments. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        public static ICCLInstance InsertFolderUsingGlobalId(RepositoryConnection connection, string newFolderName,
            string newInstanceId, string newGlobalId, ICCLInstance parentInstance, string comments)
        {
            return InsertFolderUsingGlobalId(connection, newFolderName, newInstanceId, newGlobalId, parentInstance, comments, null);
        }

        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> as an item on the given parent instance, with
        /// the specified comments and Insert options. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        public static ICCLInstance InsertFolder(RepositoryConnection connection, string newFolderName,
            string newInstanceId, ICCLInstance parentInstance, string comments, IExtendedParameters extendedParameters)
        {
            // An empty global id means no specific global id is requested.
            string NotUsedGlobalId = string.Empty;
            return InsertFolderUsingGlobalId(connection, newFolderName, newInstanceId, NotUsedGlobalId, parentInstance, comments, extendedParameters);
        }
        /// <summary>
        /// Insert a new <see cref="ICCLInstance" /> as an item on the given parent instance, with
        /// the specified comments and Insert options. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        /// <exception cref="ProgrammerException"> if newInstanceId is null and the insert method can not generate one to use.</exception>
        /// <exception cref="System.ArgumentNullException"> if connection or newFolderName are <see langword="null" />. </exception>
        public static ICCLInstance InsertFolderUsingGlobalId(RepositoryConnection connection, string newFolderName,
            string newInstanceId, string newGlobalId, ICCLInstance parentInstance, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(newFolderName))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("newFolderName"));
            }

            //Create the instance from the parent instance and folder name, using the given instanceId and globalId if given.
            ICCLInstance newFolderInstance = CreateNewFolderBackedInstance(connection, parentInstance, newFolderName, newInstanceId, newGlobalId);

            // Do the insert. Handle insert options.
            return InsertFolder(connection, newFolderInstance, comments, extendedParameters);
        }
        #endregion Insert Methods With ICCLInstance

        #region Test Methods


        #region FolderExists Methods With moniker As Input Param
        /// <summary>
        /// Returns True if the folder instance exists on the given connection
        /// based on the given moniker
        /// and is backed by a file system folder, otherwise 
        /// returns false.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if either connection or moniker are <see langword="null" />. </exception>
        public static bool FolderExists(RepositoryConnection connection, string moniker, out string folderPath)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }

            FileOperationHelper.CheckIfSupportsMoniker(connection, true);

            //Create the requisite query.
            ECQuery query = new ECQuery(
                new MonikerExpression(moniker));

            return FolderExists(connection, query, out folderPath);
        }
        /// <summary>
        /// Returns True if the folder instance exists on the given connection
        /// based on the given moniker
        /// and is backed by a file system folder, otherwise 
        /// returns false.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if either connection or moniker are <see langword="null" />. </exception>
        public static bool FolderExists(RepositoryConnection connection, string moniker, out ICCLInstance folderInstance)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(moniker))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("moniker"));
            }

            FileOperationHelper.CheckIfSupportsMoniker(connection, true);

            //Create the requisite query.
            ECQuery query = new ECQuery(
                new MonikerExpression(moniker));

            return FolderExists(connection, query, out folderInstance);
        }
        #endregion FolderExists Methods With moniker As Input Param


        #region FolderExists Methods With ECTypedKey As Input Param
        /// <summary>
        /// Returns True if the folder instance exists on the given connection
        /// based on the given ECTypedKey
        /// and is backed by a file system folder, otherwise 
        /// returns false.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if either connection or key are <see langword="null" />. </exception>
        public static bool FolderExists(RepositoryConnection connection, ECTypedKey key, out string folderPath)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (key == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("key"));
            }

            //Create the requisite query.
            ECQuery query = QueryHelper.CreateQuery(s_persistenceService.GetSchemaContext(connection), key);

            return FolderExists(connection, query, out folderPath);
        }
        /// <summary>
        /// Returns True if the folder instance exists on the given connection
        /// based on the given ECTypedKey
        /// and is backed by a file system folder, otherwise 
        /// returns false.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if either connection or key are <see langword="null" />. </exception>
        public static bool FolderExists(RepositoryConnection connection, ECTypedKey key, out ICCLInstance folderInstance)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (key == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("key"));
            }

            //Create the requisite query.
            ECQuery query = QueryHelper.CreateQuery(s_persistenceService.GetSchemaContext(connection), key);

            return FolderExists(connection, query, out folderInstance);
        }
        #endregion FolderExists Methods With ECTypedKey As Input Param


        #region private methods common to all FolderExists flavors
        /// <summary>
        /// Performs high level processing for the public method that has the same signature except a string folderPath instead of an ICCLInstance folderInstance.
        /// </summary>
        private static bool FolderExists(RepositoryConnection connection, ECQuery query, out ICCLInstance folderInstance)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            folderInstance = null;
            // Only the folder-backed descriptor is loaded, because that is all the existence check
            // and the path lookup need.
            using (QueryResults results = s_persistenceService.ExecuteQuery(connection, query, new ECQuerySettings(LoadModifiers.IncludeFolderBackedDescriptor)))
            {
                //Must be exactly one object
                if (1 != results.Count)
                {
                    // Zero results and several results are both reported as "does not exist"
                    // rather than raised as errors. An ambiguous moniker or key therefore reads as
                    // false.
                    return false;
                }
                //Must be FolderBackedDescriptor.
                if (NamedValueAccessor<FolderBackedDescriptor, FolderBackedDescriptor>.IsContainedIn(results[0]))
                {
                    // The out value is set only on success. On every false return it stays null.
                    folderInstance = results[0];
                    return true;
                }
                //Did not return the folderInstance.
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Performs high level processing for the public method that has the same signature except an ICCLInstance folderInstance instead of a string folderPath.
        /// </summary>
        private static bool FolderExists(RepositoryConnection connection, ECQuery query, out string folderPath)
        {
            //Returns False if the query does not return a FolderBackedDescriptor.
            folderPath = null;
            ICCLInstance folderInstance = null;
            if (FolderExists(connection, query, out folderInstance))
            {
                //Return the value.
                folderPath = NamedValueAccessor<FolderBackedDescriptor, FolderBackedDescriptor>.GetFrom(folderInstance).RelativePath;

                // The path returned is the descriptor's relative path, not a full disk path.
                // FolderResourceManager.GetFolderLocation joins it with the working directory.
                return true;
            }
            //Did not return the folderInstance.
            else
            {
                // folderPath stays null whenever the instance is missing or is not backed by a
                // folder.
                return false;
            }
        }
        #endregion


        #region FolderExists Methods With ICCLInstance As Input Param 
        /// <summary>
        /// Returns True if the folder instance exists on the given connection
        /// based on the given ICCLInstance
        /// and is backed by a file system folder, otherwise 
        /// returns false.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if either connection or instance are <see langword="null" />. </exception>
        public static bool FolderExists(RepositoryConnection connection, ICCLInstance instance, out string folderPath)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            // Only the path-returning overload checks moniker support. The overload that returns
            // an instance goes straight to the query.
            FileOperationHelper.CheckIfSupportsMoniker(connection, true);

            // Create the query based on what's available.
            ECQuery query = QueryHelper.CreateQueryForInstanceId(instance);

            // Check the file existence.
            return FolderExists(connection, query, out folderPath);
        }
        /// <summary>
        /// Returns True if the folder instance exists on the given connection
        /// based on the given ICCLInstance
        /// and is backed by a file system folder, otherwise 
        /// returns false.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> if either connection or instance are <see langword="null" />. </exception>
        public static bool FolderExists(RepositoryConnection connection, ICCLInstance instance, out ICCLInstance folderInstance)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            // Create the query based on what's available.
            ECQuery query = QueryHelper.CreateQueryForInstanceId(instance);

            // Check the file existence.
            return FolderExists(connection, query, out folderInstance);
        }
        #endregion FolderExists Methods With ICCLInstance As Input Param

        #endregion Test Methods

        #region Update Methods With moniker
        /// <summary>
        /// Updates an <see cref="ICCLInstance" /> identified by a moniker. In most cases, it is not necessary to query
        /// back to the server before calling this method.
        /// If you do query back right before calling this, specify the LoadModifier LoadRawBytes
        /// in the query to load raw data. LoadRawBytes can add quite a bit of overhead to the query.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, string moniker,
            string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            // Folders share the generic file update path. Every Update overload here forwards
            // unchanged, with a null extended-parameters value where none is given.
            return FileOperationHelper.Update(connection, moniker, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }
        /// <summary>
        /// Updates an <see cref="ICCLInstance" /> identified by a moniker. In most cases, it is not necessary to query
        /// back to the server before calling this method.
        /// If you do query back right before calling this, specify the LoadModifier LoadRawBytes
        /// in the query to load raw data. LoadRawBytes can add quite a bit of overhead to the query.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, string moniker,
            string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported,
            IExtendedParameters extendedParameters)
        {
            return FileOperationHelper.Update(connection, moniker, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }
        #endregion Update Methods With moniker

        #region Update Methods With ECTypedKey
        /// <summary>
        /// Updates a typed <see cref="ECTypedKey" />. In most cases, it is not necessary to query
        /// back to the server before calling this method.
        /// If you do query back right before calling this, specify the LoadModifier LoadRawBytes
        /// in the query to load raw data. LoadRawBytes can add quite a bit of overhead to the query.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ECTypedKey key, string comments,
            bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            return FileOperationHelper.Update(connection, key, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }
        /// <summary>
        /// Updates a typed <see cref="ECTypedKey" />. In most cases, it is not necessary to query
        /// back to the server before calling this method.
        /// If you do query back right before calling this, specify the LoadModifier LoadRawBytes
        /// in the query to load raw data. LoadRawBytes can add quite a bit of overhead to the query.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ECTypedKey key, string comments,
            bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            return FileOperationHelper.Update(connection, key, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }
        #endregion Update Methods With ECTypedKey

        #region Update Methods With ICCLInstance
        /// <summary>
        /// Updates an <see cref="ICCLInstance" />. In most cases, it is not necessary to query
        /// back to the server before calling this method.
        /// If you do query back right before calling this, specify the LoadModifier LoadRawBytes
        /// in the query to load raw data. LoadRawBytes can add quite a bit of overhead to the query.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instance, string comments,
            bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported)
        {
            return FileOperationHelper.Update(connection, instance, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, null);
        }
        /// <summary>
        /// Updates an <see cref="ICCLInstance" />. In most cases, it is not necessary to query
        /// back to the server before calling this method.
        /// If you do query back right before calling this, specify the LoadModifier LoadRawBytes
        /// in the query to load raw data. LoadRawBytes can add quite a bit of overhead to the query.
        /// </summary>
        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instance,
            string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported,
            IExtendedParameters extendedParameters)
        {
            return FileOperationHelper.Update(connection, instance, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        /// <summary>
        /// Update the given instance on the server however; find the instance to update in another connection.
        /// </summary>
        /// <param name="onlyExecuteIfLockHeld">True if we should only update the <see cref="ICCLInstance"/>
        /// if the lock is held by us.</param>
        /// <param name="ignoreIfNotSupported">True if, the operation should just
        /// return normally if the underlying class is not resource enabled.</param>
        /// <param name="connection">The connection that will be updated.</param>
        /// <param name="otherConnection">The connection that has the ICCLinstance that the connection will update with.</param>
        /// <param name="comments">The comments to use.</param>
        /// <returns>The updated instance.</returns>

        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instanceFromOtherConnection, RepositoryConnection otherConnection,
            string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            // The instance is read through otherConnection and the update is written to
            // connection.
            return FileOperationHelper.Update(connection, instanceFromOtherConnection, otherConnection, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }

        public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instance, IEnumerable<IECPropertyValue> modifiedProperties, bool refreshInstance,
            string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            // Forwards the explicit list of changed property values. refreshInstance is passed
            // through unchanged.
            return FileOperationHelper.Update(connection, instance, modifiedProperties, refreshInstance, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }


   public static ICCLInstance Update(RepositoryConnection connection, ICCLInstance instanceFromOtherConnection, IEnumerable<IECPropertyValue> modifiedProperties, RepositoryConnection otherConnection,
            bool refreshInstance, string comments, bool onlyExecuteIfLockHeld, bool ignoreIfNotSupported, IExtendedParameters extendedParameters)
        {
            return FileOperationHelper.Update(connection, instanceFromOtherConnection, modifiedProperties, otherConnection, refreshInstance, comments, onlyExecuteIfLockHeld, ignoreIfNotSupported, extendedParameters);
        }


        #endregion Update Methods With ICCLInstance

        #region Delete Methods

        /// <summary>
        /// Deletes an <see cref="ICCLInstance" /> identified by a moniker.
        /// This method places a recycle bin entry for the deleted instance.
        /// This function will recursively delete all files under the subtree
        /// of the instance.
        /// </summary>
        public static void Delete(RepositoryConnection connection,
            string moniker, string comments, bool ignoreIfNotSupported)
        {
            // Deletion is fully delegated to the generic file helper, including the recycle-bin
            // entry and the removal of the subtree.
            FileOperationHelper.Delete(connection, moniker, comments, ignoreIfNotSupported, null);
        }
        /// <summary>
        /// Deletes an <see cref="ICCLInstance" /> identified by a moniker. This method places a 
        /// recycle bin entry for the deleted instance.
        /// This function will recursively delete all files under the subtree
        /// of the instance.
        /// </summary>
        /// <remarks>The method has an extra parameter extendedParameters that is used to pass optional information if needed. 
        /// The parameter is passed as an instance of <see cref="ExtendedParameters"/>.</remarks>
        public static void Delete(RepositoryConnection connection,
            string moniker, string comments, bool ignoreIfNotSupported,
            IExtendedParameters extendedParameters)
        {
            FileOperationHelper.Delete(connection, moniker, comments, ignoreIfNotSupported, extendedParameters);
        }
        /// <summary>
        /// Deletes a typed <see cref="ECTypedKey" />. This method places a 
        /// recycle bin entry for the deleted instance.
        /// This function will recursively delete all files under the subtree
        /// of the instance.
        /// </summary>
        public static void Delete(RepositoryConnection connection,
            ECTypedKey key, string comments, bool ignoreIfNotSupported)
        {
            FileOperationHelper.Delete(connection, key, comments, ignoreIfNotSupported, null);
        }
        /// <summary>
        /// Deletes a typed <see cref="ECTypedKey" />. 
        /// This method places a recycle bin entry for the deleted instance.
        /// This function will recursively delete all files under the subtree
        /// of the instance.
        /// </summary>
        /// <remarks>The method has an extra parameter extendedParameters that is used to pass optional information if needed. 
        /// The parameter is passed as an instance of <see cref="ExtendedParameters"/>.</remarks>
        public static void Delete(RepositoryConnection connection,
            ECTypedKey key, string comments, bool ignoreIfNotSupported,
            IExtendedParameters extendedParameters)
        {
            FileOperationHelper.Delete(connection, key, comments, ignoreIfNotSupported, extendedParameters);
        }
        /// <summary>
        /// Deletes an <see cref="ICCLInstance" />. This method places a 
        /// recycle bin entry for the deleted instance.
        /// This function will recursively delete all files under the subtree
        /// of the instance.
        /// </summary>
        public static void Delete(RepositoryConnection connection,
            ICCLInstance instance, string comments, bool ignoreIfNotSupported)
        {
            FileOperationHelper.Delete(connection, instance, comments, ignoreIfNotSupported, null);
        }
        /// <summary>
        /// Deletes an <see cref="ICCLInstance" />. This method places a 
        /// recycle bin entry for the deleted instance.
        /// This function will recursively delete all files under the subtree
        /// of the instance.
        /// </summary>
        /// <remarks>The method has an extra parameter extendedParameters that is used to pass optional information if needed. 
        /// The parameter is passed as an instance of <see cref="ExtendedParameters"/>.</remarks>
        public static void Delete(RepositoryConnection connection,
            ICCLInstance instance, string comments, bool ignoreIfNotSupported,
            IExtendedParameters extendedParameters)
        {
            FileOperationHelper.Delete(connection, instance, comments, ignoreIfNotSupported, extendedParameters);
        }
        #endregion Delete Methods

        #region private methods common to multiple insert flavors
        private static ICCLInstance InsertFolder(RepositoryConnection connection, ICCLInstance newInstance, string comments, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (null == newInstance)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("newInstance"));
            }

            // Create the page container.
            CCLInstanceList newInstanceList = new CCLInstanceList();
            // The insert runs through the general paged operation machinery, so even a single
            // folder is wrapped in a one-item list and a container with a page size of one.
            newInstanceList.Add(newInstance);

            // Disposing the container after the sequence returns frees its paging resources. The
            // returned instance is the one produced by the insert.
            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(
                connection,//RepositoryConnection
                1,//pageSize
                -1,//QueryResultPageSize
                new ForwardCursorDataSupplier<ICCLInstance>(newInstanceList)))//IPageableContainerDataSupplier<ICCLInstance>
            {
                //Do the insert. Handle insert options.
                return FileOperationHelper.ExecuteOperationSequence(connection, container,
                    ECOperations.OperationSequenceHelper.CreateSequence(PersistenceOperation.Insert),
                    LoadModifiers.IncludeFolderBackedDescriptor,
                    WriteModifiers.IncludeBackingFolders,
                    comments, extendedParameters);
            }
        }

        private static ICCLInstance CreateNewFolderBackedInstance(RepositoryConnection connection, ICCLInstance parentInstance, string newFolderName, string newInstanceId, string newGlobalId)
        {
            // Check the input parameters. 
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (String.IsNullOrEmpty(newFolderName))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("newFolderName"));
            }

            if (String.IsNullOrEmpty(newInstanceId))
            {
                // When no instance id is given, a fresh GUID string is used, so calling twice with
                // a null id creates two distinct folders rather than colliding.
                newInstanceId = Guid.NewGuid().ToString();
            }
            // The parent's folder path is fetched before the name is trimmed. The new folder's
            // relative path is always parent path plus the last name segment. For example, parent
            // "Docs\\A" and name "x\\y\\" give "Docs\\A\\y".
            string folderPath = FileOperationHelper.GetFolderPath(connection, parentInstance);
            // Only the last segment of the given name is kept. A caller who passes a nested path
            // therefore creates one folder directly under the parent, not a chain of folders.
            newFolderName = GetFolderName(newFolderName);
            string combinedPath = Path.Combine(folderPath, newFolderName);

            // Create an empty instance of the FolderClass.
            ICCLan folderClass = RepositoryStandardClassesHelper.FolderClass(connection);
            if (folderClass == null)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("The FolderClass for " + connection.DisplayLabel + " could not be found."));
            }
            // A fresh, empty instance. Every property set below starts from the class defaults.
            ICCLInstance folderInstance = folderClass.CreateInstance();

            // Assign the Instance Id.
            folderInstance.InstanceId = newInstanceId;

            // Assign a GlobalId if the instance has the GlobalId standard.
            // If no new global id is given, a new one is generated.
            IECPropertyValue instanceGlobalId = InstanceGlobalId.GetProperty(folderInstance);
            // Supplying a global id for a class that has no global-id property is treated as a
            // caller error. Passing an empty global id in that case is accepted silently, which is
            // how the overloads without a global id work.
            if (instanceGlobalId == null && !String.IsNullOrEmpty(newGlobalId))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("InsertFile Error: GlobalId property does not exist for this instance."));
            }
            else if (instanceGlobalId != null)
            {
                // An empty global id means the property gets a new GUID, so every folder of a
                // class with this standard ends up with a non-empty global id.
                if (String.IsNullOrEmpty(newGlobalId))
                {
                    instanceGlobalId.StringValue = Guid.NewGuid().ToString();
                }
                else
                {
                    instanceGlobalId.StringValue = newGlobalId;
                }
            }

            //Assign the general folder properties.

            FolderPropertiesDescriptor folderProps = StandardPropertiesHelper.GetFolderPropertiesDescriptor(folderInstance.ClassDefinition);
            IECPropertyValue value = null;
            if (folderProps != null)
            {
                string propertyTest = folderProps.FolderName;
                if (null != propertyTest)
                {
                    // The trimmed name is stored, not the caller's original string, so the stored
                    // name property always matches the last segment of the backing path.
                    folderInstance.SetAsString(propertyTest, newFolderName);
                }

                string folderIsHiddenProperty = folderProps.IsHidden;
                if (null != folderIsHiddenProperty)
                {
                    // The last three arguments select how the property is looked up. If the
                    // descriptor names a hidden property, the class must actually have it, or the
                    // insert fails below.
                    value = folderInstance.FindPropertyValue(folderIsHiddenProperty, true, false, false);
                    if (null != value)
                    {
                        // New folders are always created visible.
                        value.NativeValue = false;
                    }
                    else
                    {
                        // This is raised only when the folder-properties descriptor names a hidden
                        // property that the class does not define. Classes with no descriptor, or
                        // with no hidden property, skip this step.
                        throw ThrowingPolicy.Apply(new ProgrammerException("\nThe property " + folderIsHiddenProperty + " for " + folderInstance.ClassDefinition.Name + " coud not be found."));
                    }
                }
            }

            // Set in the FolderBackedDescriptor.
            FolderBackedDescriptor descriptor = new FolderBackedDescriptor(combinedPath);
            // The backing-folder descriptor carries the relative path that the insert writes to
            // disk and that FolderExists later reads back. Without it, FolderExists reports false
            // for the new instance.
            NamedValueAccessor<FolderBackedDescriptor, FolderBackedDescriptor>.SetIn(folderInstance, descriptor);

            //Create the parent relationship.
            if (parentInstance != null)
            {
                // The relationship is added only when there is a parent. A parentless insert can
                // still be rejected where the relationship's cardinality needs one; see
                // CannotInsertDueToFolderParentCardinalityConstraints.
                ICCLRelationshipClass folderParentRelationshipClass = RepositoryStandardClassesHelper.FolderParentRelationshipClass(connection);
                // The same combined relative path is passed with the relationship, so the link and
                // the descriptor describe the same folder.
                folderInstance.GetRelationshipInstances().Add(folderParentRelationshipClass,
                    RelatedInstanceDirection.Forward,
                    parentInstance,
                    combinedPath);
            }
            return folderInstance;
        }

        /// <summary>
        /// Returns the last backslash-separated segment. For example, "a\\b\\\\" becomes "a\\b"
        /// after trimming and then "b". Only backslashes are treated as separators.
        /// </summary>
        private static string GetFolderName(string folderPath)
        {
            // Chop off the trailing slash(es).
            if (folderPath.EndsWith("\\", StringComparison.Ordinal))
            {
                // Every trailing backslash is removed, not just one. If the input is all
                // backslashes, the result is an empty string.
                folderPath = folderPath.TrimEnd('\\');
            }
            // Get the last portion of the path.
            int lastSlash = folderPath.LastIndexOf("\\", StringComparison.Ordinal);
            // When there is no backslash, the input is already a single name and is returned
            // unchanged.
            if (lastSlash >= 0)
            {
                folderPath = folderPath.Substring(lastSlash + 1);
            }

            return folderPath;
        }
        #endregion private methods common to multiple insert flavors

        ///////
        // data members:
        ///////

        #region Data Members
        private static PersistenceService s_persistenceService = PersistenceServiceFactory.GetService();
        #endregion Data Members
    }
}
