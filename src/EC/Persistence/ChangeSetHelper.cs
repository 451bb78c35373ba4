/*
 * Collapses batches of instance and relationship change events into one record per instance key,
 * folding successive New, Modified and Deleted states together. It also supplies the abstract
 * persistence service base, whose schema lookups share a per-connection cache. For merging, the
 * public entry point walks the event list and sends each event's instance and relationship records
 * through one generic merge keyed by connection, schema, class and pre-change id. For schemas, the
 * LocateSchema overloads funnel into the six-argument LocateSchema. That method finds a
 * SchemaContext, gets or creates a SchemaDescriptor in its SchemaMap, checks versions, and asks
 * the subclass's GetSchema only when nothing is cached. AddInsertedSchema and ClearSchemaCache
 * edit that same cache through the connection's extended data.
 */
using System;
using System.Collections.Generic;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Logging;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using RENRALIO.Logging;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Stateless merge helpers; the only state is the lazily created logger.
	/// </summary>
	public static class InstanceChangeRecordHelper
	{
		private static ILogger s_log;

		/// <summary>
		/// The logger is created on the first read of this property and reused afterwards.
		/// </summary>
		internal static ILogger Log
		{
			get
			{
				if (s_log == null)
				{
					s_log = LoggerManager.CreateLogger("RENRALIO.EC.Persistence.InstanceChangeRecord");
				}
				return s_log;
			}
		}

		/// <summary>
		/// Both outputs stay null when the list is null or empty; otherwise both dictionaries are
		/// created, even if no event carries records. Events are merged in list order, so a later
		/// event's record wins or combines according to MergeChangeRecords. Each event's own
		/// Connection goes into the keys.
		/// </summary>
		public static void MergeInstanceChangeRecords(IList<InstanceChangedEventArguments> instanceChangedEventArguments, out IDictionary<IECKey, InstanceChangeRecord> mergedInstanceChangeRecords, out IDictionary<IECKey, RelationshipChangeRecord> mergedRelationshipChangeRecords)
		{
			mergedInstanceChangeRecords = null;
			mergedRelationshipChangeRecords = null;
			if (instanceChangedEventArguments != null && instanceChangedEventArguments.Count >= 1)
			{
				mergedInstanceChangeRecords = new Dictionary<IECKey, InstanceChangeRecord>();
				mergedRelationshipChangeRecords = new Dictionary<IECKey, RelationshipChangeRecord>();
				foreach (InstanceChangedEventArguments instanceChangedEventArgument in instanceChangedEventArguments)
				{
					MergeInstanceChangeRecords(instanceChangedEventArgument.Connection, instanceChangedEventArgument.InstanceChangeRecords, ref mergedInstanceChangeRecords);
					MergeRelationshipChangeRecords(instanceChangedEventArgument.Connection, instanceChangedEventArgument.RelationshipChangeRecords, ref mergedRelationshipChangeRecords);
				}
			}
		}

		/// <summary>
		/// The dictionary is passed by ref so it can be created here when the caller passes null;
		/// if the record sequence is null, nothing is created and a null dictionary stays null.
		/// </summary>
		public static void MergeInstanceChangeRecords(RepositoryConnection connection, IEnumerable<InstanceChangeRecord> instanceChangedRecords, ref IDictionary<IECKey, InstanceChangeRecord> mergedInstanceChangeRecords)
		{
			if (instanceChangedRecords != null)
			{
				if (mergedInstanceChangeRecords == null)
				{
					mergedInstanceChangeRecords = new Dictionary<IECKey, InstanceChangeRecord>();
				}
				foreach (InstanceChangeRecord instanceChangedRecord in instanceChangedRecords)
				{
					MergeChangeRecords(connection, instanceChangedRecord, mergedInstanceChangeRecords);
				}
			}
		}

		/// <summary>
		/// Same rules as the instance overload, applied to relationship records.
		/// </summary>
		public static void MergeRelationshipChangeRecords(RepositoryConnection connection, IEnumerable<RelationshipChangeRecord> relationshipChangedRecords, ref IDictionary<IECKey, RelationshipChangeRecord> mergedRelationshipChangeRecords)
		{
			if (relationshipChangedRecords != null)
			{
				if (mergedRelationshipChangeRecords == null)
				{
					mergedRelationshipChangeRecords = new Dictionary<IECKey, RelationshipChangeRecord>();
				}
				foreach (RelationshipChangeRecord relationshipChangedRecord in relationshipChangedRecords)
				{
					MergeChangeRecords(connection, relationshipChangedRecord, mergedRelationshipChangeRecords);
				}
			}
		}

		/// <summary>
		/// Combines one record with whatever is already stored under its key. New after nothing is
		/// added; New after Deleted becomes Modified; Modified after New stays New but carries the
		/// later record's data; Modified after Modified is replaced; Deleted replaces anything.
		/// Unexpected orders (New after New or Modified, Modified after Deleted) log a warning and
		/// keep the incoming record.
		/// </summary>
		private static void MergeChangeRecords<T>(RepositoryConnection connection, T changeRecord, IDictionary<IECKey, T> mergedRecordsDictionary) where T : InstanceChangeRecord
		{
			// The key uses InstanceIdBeforeChange, so two records only merge when their pre-change
			// ids, class and schema match on the same connection.
			IECKey key = new PolicyBasedECKey(connection, changeRecord.ClassOfInstance.Schema.Name, ((IECNamed)changeRecord.ClassOfInstance).Name, changeRecord.InstanceIdBeforeChange);
			switch (changeRecord.InstanceChangeType)
			{
			case ChangeSetElementState.New:
			{
				T existingRecord;
				if (!mergedRecordsDictionary.TryGetValue(key, out existingRecord))
				{
					mergedRecordsDictionary.Add(key, changeRecord);
				}
				else if (ChangeSetElementState.Deleted == existingRecord.InstanceChangeType)
				{
					// A delete followed by a re-create of the same key is reported as a single
					// modification built from the re-create's data.
					mergedRecordsDictionary[key] = GetChangeRecordWithNewState(changeRecord, ChangeSetElementState.Modified);
				}
				else
				{
					if (Log.isSeverityEnabled(SEVERITY.WARNING))
					{
						Log.warning("InstanceChangeRecordHelper.MergeChangeRecords: we should not get an event for new instance after modified or new event. Previous record: " + existingRecord.ToString());
					}
					mergedRecordsDictionary[key] = changeRecord;
				}
				break;
			}
			case ChangeSetElementState.Modified:
			{
				T existingRecord;
				if (!mergedRecordsDictionary.TryGetValue(key, out existingRecord))
				{
					mergedRecordsDictionary.Add(key, changeRecord);
				}
				else if (ChangeSetElementState.Modified == existingRecord.InstanceChangeType)
				{
					mergedRecordsDictionary[key] = changeRecord;
				}
				else if (ChangeSetElementState.New == existingRecord.InstanceChangeType)
				{
					// The instance did not exist before the batch, so it stays New but takes the
					// newest state; for example, New then Modified yields one New record.
					mergedRecordsDictionary[key] = GetChangeRecordWithNewState(changeRecord, ChangeSetElementState.New);
				}
				else
				{
					mergedRecordsDictionary[key] = changeRecord;
					if (Log.isSeverityEnabled(SEVERITY.WARNING))
					{
						Log.warning("InstanceChangeRecordHelper.MergeChangeRecords: we should not get an event for modified instance after delete event. Previous record: " + existingRecord.ToString());
					}
				}
				break;
			}
			case ChangeSetElementState.Deleted:
				// Deleted wins over any earlier state, so New then Deleted leaves a Deleted record
				// rather than removing the entry.
				mergedRecordsDictionary[key] = changeRecord;
				break;
			}
		}

		/// <summary>
		/// Builds a fresh record of the same kind with the given state, then copies
		/// ResourceChangeType and every ExtendedData entry from the source record.
		/// </summary>
		private static T GetChangeRecordWithNewState<T>(T changeRecord, ChangeSetElementState newState) where T : InstanceChangeRecord
		{
			T newRecord;
			if (typeof(T) == typeof(RelationshipChangeRecord))
			{
				// Relationship records use their before-change instance, source and target ids and
				// classes when the new state is Deleted or Modified, or when there is no
				// after-change instance; only other states are built from the after-change
				// relationship instance.
				if (ChangeSetElementState.Deleted == newState || ChangeSetElementState.Modified == newState || changeRecord.InstanceAfterChange == null)
				{
					RelationshipChangeRecord relationshipRecord = (RelationshipChangeRecord)(object)changeRecord;
					newRecord = new RelationshipChangeRecord(newState, relationshipRecord.ClassOfInstance as ICCLRelationshipClass, relationshipRecord.InstanceIdBeforeChange, relationshipRecord.SourceInstanceIdBeforeChange, relationshipRecord.SourceClassBeforeChange, relationshipRecord.TargetInstanceIdBeforeChange, relationshipRecord.TargetClassBeforeChange) as T;
				}
				else
				{
					newRecord = new RelationshipChangeRecord(newState, changeRecord.InstanceAfterChange as ICCLRelationshipInstance) as T;
				}
			}
			else if (ChangeSetElementState.Deleted == newState || changeRecord.InstanceAfterChange == null)
			{
				newRecord = new InstanceChangeRecord(newState, changeRecord.ClassOfInstance, changeRecord.InstanceIdBeforeChange) as T;
			}
			else
			{
				newRecord = new InstanceChangeRecord(newState, changeRecord.InstanceIdBeforeChange, changeRecord.InstanceAfterChange) as T;
			}
			newRecord.ResourceChangeType = changeRecord.ResourceChangeType;
			foreach (string key in changeRecord.ExtendedData.Keys)
			{
				newRecord.ExtendedDataValueSetter.Add(key, changeRecord.ExtendedData[key]);
			}
			return newRecord;
		}
	}
	/// <summary>
	/// Abstract base for persistence services; subclasses supply schema enumeration, schema
	/// fetching, queries and commits. As an ICCFWorkLocater it also answers schema lookups for
	/// schema and connection contexts.
	/// </summary>
	public abstract class PersistenceService : ECService<PersistenceServicePolicy, Plugin.PersistenceProvider>, ICCFWorkLocater
	{
		internal const bool ERROR_ON_DEPRECATED = false;

		protected PersistenceService()
		{
		}

		protected PersistenceService(IList<Plugin.PersistenceProvider> providers)
			: base(providers)
		{
		}

		/// <summary>
		/// Runs the query with default ECQuerySettings through the abstract overload.
		/// </summary>
		public virtual QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query)
		{
			return ExecuteQuery(connection, query, new ECQuerySettings());
		}

		public virtual ICollection<QueryResults> ExecuteQueries(RepositoryConnection connection, IEnumerable<ECQuery> queries, ECQuerySettings querySettings)
		{
			throw ThrowingPolicy.Apply(new NotImplementedException("PersistenceService.ExecuteQueries"));
		}

		/// <summary>
		/// These overloads forward to the eight-argument abstract CommitChangeSet, passing null or
		/// WriteModifiers.None for every argument they omit.
		/// </summary>
		public virtual void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, string comments, WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, BatchExecutionController<ICCLInstance> batchExecutionController)
		{
			CommitChangeSet(connection, changeSet, comments, writeModifiers, preCommitSequence, postCommitSequence, batchExecutionController, null);
		}

		public virtual void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, Collections.IExtendedParameters extendedParameters)
		{
			CommitChangeSet(connection, changeSet, null, WriteModifiers.None, null, null, null, extendedParameters);
		}

		public virtual void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet)
		{
			CommitChangeSet(connection, changeSet, null, WriteModifiers.None, null, null, null, null);
		}

		/// <summary>
		/// Wraps the list in a PageableContainer that is disposed after the call. The abstract
		/// overload takes comments before operationSequence, so the arguments are reordered here.
		/// </summary>
		public virtual void ExecuteOperations(RepositoryConnection connection, IList<ICCLInstance> container, IList<ECOperation> operationSequence, string comments = null, LoadModifiers loadModifiers = LoadModifiers.None, WriteModifiers writeModifiers = WriteModifiers.None, BatchExecutionController<ICCLInstance> batchExecutionController = null, Collections.IExtendedParameters extendedParameters = null)
		{
			using (PageableContainer<ICCLInstance> pageableContainer = new PageableContainer<ICCLInstance>(connection, container))
			{
				ExecuteOperations(connection, pageableContainer, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
			}
		}

		public virtual void UpdateSchema(RepositoryConnection connection, string providerId, SchemaGraph schemaGraph, bool deleteSchemasMarkedForDeletion, Collections.IExtendedParameters extendedParameters)
		{
			throw new NotImplementedException();
		}

		public virtual void UpdateSchema(RepositoryConnection connection, string providerId, SchemaGraph schemaGraph, CCLObj.Transformation.SchemaMapCollection schemaMaps, bool deleteSchemasMarkedForDeletion, Collections.IExtendedParameters extendedParameters)
		{
			throw new NotImplementedException();
		}

		public virtual void UpdateSchema(RepositoryConnection connection, string providerId, ICCFWork schema, Collections.IExtendedParameters extendedParameters)
		{
			throw new NotImplementedException();
		}

		public virtual IList<ICCFWork> GetConnectionSchemas(RepositoryConnection connection)
		{
			return GetConnectionSchemas(connection, false);
		}

		/// <summary>
		/// Each full name from GetSchemaFullNames is resolved with Latest matching against the
		/// connection's schema context; names that resolve to null are skipped. When excluding,
		/// schemas carrying supplemental metadata are dropped. The result follows the order of the
		/// names.
		/// </summary>
		public virtual IList<ICCFWork> GetConnectionSchemas(RepositoryConnection connection, bool excludeSupplementalSchemas)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			string[] schemaFullNames = GetSchemaFullNames(connection);
			object schemaContext = GetSchemaContext(connection);
			List<ICCFWork> schemas = new List<ICCFWork>();
			foreach (string schemaFullName in schemaFullNames)
			{
				ICCFWork schema = CCLObj.CCLObj.LocateSchema(schemaFullName, SchemaMatchType.Latest, null, schemaContext);
				if (schema == null)
				{
					continue;
				}
				SupplementalSchemaMetaData supplementalMetaData = null;
				if (excludeSupplementalSchemas)
				{
					if (!SupplementalSchemaMetaData.TryGetFromSchema(schema, out supplementalMetaData))
					{
						schemas.Add(schema);
					}
				}
				else
				{
					schemas.Add(schema);
				}
			}
			return schemas;
		}

		public ICCFWork LocateSchema(RepositoryConnection connection, string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType)
		{
			// Returns null when the connection's schema context is not a SchemaContext.
			SchemaContext schemaContext = GetSchemaContext(connection) as SchemaContext;
			if (schemaContext == null)
			{
				return null;
			}
			return LocateSchema(schemaName, versionMajor, versionMinor, matchType, null, schemaContext);
		}

		public ICCFWork LocateSchema(RepositoryConnection connection, string schemaFullName, SchemaMatchType matchType)
		{
			// Splits the full name into a name and a version and then takes the connection
			// overload.
			CCLObj.CCLObj.ParseFullCCLName(out var name, out var majorVersion, out var minorVersion, schemaFullName);
			return LocateSchema(connection, name, majorVersion, minorVersion, matchType);
		}

		/// <summary>
		/// Returns 1000 for SchemaContext or RepositoryConnection contexts and -1 for anything
		/// else.
		/// </summary>
		public virtual int GetPriority(object context)
		{
			if (context is SchemaContext || context is RepositoryConnection)
			{
				return 1000;
			}
			return -1;
		}

		public virtual ICCFWork LocateSchema(string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType, ICCFWork parentSchema, object context)
		{
			// The context may be a RepositoryConnection, a SchemaContext itself, or a
			// RepositorySchemaLocaterContext whose Connection is used; anything else gives null.
			SchemaContext schemaContext;
			if (context is RepositoryConnection repositoryConnection)
			{
				schemaContext = GetSchemaContext(repositoryConnection) as SchemaContext;
			}
			else if ((schemaContext = context as SchemaContext) == null)
			{
				if (context is RepositorySchemaLocaterContext repositorySchemaLocaterContext)
				{
					schemaContext = GetSchemaContext(repositorySchemaLocaterContext.Connection) as SchemaContext;
				}
			}
			if (schemaContext == null)
			{
				return null;
			}
			if (string.IsNullOrEmpty(schemaName))
			{
				throw ThrowingPolicy.Apply(new ProgrammerException("The schemaName input into LocateSchema is null"));
			}
			// SchemaMap holds one descriptor per name regardless of version, so the first request
			// fixes the cached version. For example, a first call for 1.2 stores 1.2, and a later
			// FullVersion call for 1.3 returns null.
			SchemaDescriptor schemaDescriptor = (SchemaDescriptor)schemaContext.SchemaMap[schemaName];
			if (schemaDescriptor == null)
			{
				schemaDescriptor = new SchemaDescriptor(schemaName, versionMajor, versionMinor, null, null);
				schemaContext.SchemaMap[schemaDescriptor.Name] = schemaDescriptor;
			}
			// Once a lookup has failed, later calls return null at once until the descriptor is
			// replaced or the cache is cleared.
			if (schemaDescriptor.FailedToLocate)
			{
				return null;
			}
			// Match types other than FullVersion and Relaxed skip the version check.
			switch (matchType)
			{
			case SchemaMatchType.FullVersion:
				if (versionMajor != schemaDescriptor.VersionMajor || versionMinor != schemaDescriptor.VersionMinor)
				{
					return null;
				}
				break;
			case SchemaMatchType.Relaxed:
				if (versionMajor != schemaDescriptor.VersionMajor)
				{
					return null;
				}
				break;
			}
			if (schemaDescriptor.Schema != null)
			{
				return schemaDescriptor.Schema;
			}
			// When no provider is found, nothing is cached, so a later call tries GetSchema again;
			// a plain miss sets FailedToLocate instead.
			ICCFWork schema = GetSchema(schemaContext.Connection, schemaDescriptor, out var failedToFindProvider);
			if (failedToFindProvider)
			{
				return null;
			}
			if (schema != null)
			{
				schemaDescriptor.Schema = schema;
			}
			else
			{
				schemaDescriptor.FailedToLocate = true;
			}
			return schema;
		}

		/// <summary>
		/// This only takes effect when the connection already holds a schema cache. In that case
		/// the inserted schema's descriptor replaces any entry under its name, and the
		/// standard-class cache is cleared.
		/// </summary>
		public static void AddInsertedSchema(RepositoryConnection connection, string providerId, ICCFWork insertedSchema)
		{
			if (connection.ExtendedData.TryGetValueAs<SchemaContext>("RENRALIO.EC.Persistence:schema", out var schemaContext))
			{
				SchemaDescriptor schemaDescriptor = new SchemaDescriptor(insertedSchema.FullName, providerId, insertedSchema);
				schemaContext.SchemaMap[schemaDescriptor.Name] = schemaDescriptor;
				RepositoryStandardClassesHelper.ClearCache(connection);
			}
		}

		/// <summary>
		/// Drops the entire schema cache for the connection along with the cached standard classes.
		/// </summary>
		public static void ClearSchemaCache(RepositoryConnection connection)
		{
			connection.ExtendedData.Remove("RENRALIO.EC.Persistence:schema");
			RepositoryStandardClassesHelper.ClearCache(connection);
		}

		public abstract object GetSchemaContext(RepositoryConnection connection);

		public abstract string[] GetSchemaFullNames(RepositoryConnection connection);

		public abstract string[] GetSupplementalCCLNames(RepositoryConnection connection, string schemaFullName);

		public abstract QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query, ECQuerySettings querySettings);

		public abstract void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, string comments, WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, BatchExecutionController<ICCLInstance> batchExecutionController, Collections.IExtendedParameters extendedParameters);

		public abstract void ExecuteOperations(RepositoryConnection connection, PageableContainer<ICCLInstance> container, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController, Collections.IExtendedParameters extendedParameters);

		public abstract void ExecuteOperations(RepositoryConnection connection, ECQuery query, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController, Collections.IExtendedParameters extendedParameters);

		public abstract string SupportsSchema(RepositoryConnection connection, string providerID, string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType);

		public abstract void ImportSchema(RepositoryConnection connection, string providerID, ICCFWork schema, Collections.IExtendedParameters extendedParameters);

		/// <summary>
		/// Fetches the schema for a descriptor. It sets failedToFindProvider when no provider
		/// handles the descriptor, which LocateSchema treats differently from a plain miss.
		/// </summary>
		protected abstract ICCFWork GetSchema(RepositoryConnection connection, SchemaDescriptor descriptor, out bool failedToFindProvider);
	}
	/// <summary>
	/// Holds one shared logger, created when the type is initialized.
	/// </summary>
	internal class Logger
	{
		private static ILogger m_logInstance = LoggerManager.CreateLogger("RENRALIO.EC.Persistence");

		internal static ILogger Instance => m_logInstance;

		private Logger()
		{
		}
	}
}
