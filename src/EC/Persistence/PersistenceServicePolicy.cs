using System.Runtime.Serialization;

using RENRALIO.ECSystem;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Policy specifically for a <see cref="PersistenceService"/>.
	/// </summary>
	[DataContract]
	public class PersistenceServicePolicy : ECPolicy
		{
		/// <summary>
		/// The shared default is built once during type initialization, so every caller of
		/// DefaultPolicy sees the same instance rather than a fresh copy.
		/// </summary>
		private static PersistenceServicePolicy s_defaultPolicy = InitializeDefaultPolicy ();
		/// <summary>
		/// Builds a policy in which every capability is switched off, so a service that declares
		/// nothing is treated as supporting nothing.
		/// </summary>
		private static PersistenceServicePolicy InitializeDefaultPolicy ()
			{
			// Every assertion is given an explicit false value here; an assertion added later but
			// left out of this list would not be set on the default at all.
			PersistenceServicePolicy defaultPolicy =
				new PersistenceServicePolicy
					{
					PolicyEnforcement = ECPolicyEnforcement.None,
					AssignsIDsOnInsert						= new AssignsIdOnInsertPolicyAssertion (false),
					ChangeTrackable							= new ChangeTrackablePolicyAssertion (false),
					Deleteable								= new DeleteablePolicyAssertion (false),
					ECQueryBackable							= new QueryBackedPolicyAssertion (false),
					FileBackable							= new FileBackedPolicyAssertion (false),
					StreamBackable							= new FileBackedPolicyAssertion (false),
					FolderBackable							= new FolderBackedPolicyAssertion (false),
					Insertable								= new InsertablePolicyAssertion (false),
					Lockable								= new LockablePolicyAssertion (false),
					RequiresOwnSchemas						= new RequiresOwnSchemasPolicyAssertion (false),
					SchemaImport							= new SchemaImportPolicyAssertion (false),
					SchemaUpdate							= new SchemaUpdatePolicyAssertion (false),
					Selectable								= new SelectablePolicyAssertion (false),
					SelectablePolymorphically				= new SelectablePolymorphicallyPolicyAssertion (false),
					SortableQueries							= new SortableQueriesPolicyAssertion (false),
					SpatialQueries							= new SpatialQueriesPolicyAssertion (false),
					DistinctValueQueries					= new DistinctValueQueriesPolicyAssertion (false),
					SubstringPreFilterQueries				= new SubstringPreFilterQueriesPolicyAssertion (false),
					SupportsFilterExpressions				= new SupportsFilterExpressionsPolicyAssertion (false),
					SupportsFilterQueries					= new SupportsFilterQueriesPolicyAssertion (false),
					SupportsMaxResults						= new SupportsMaxResultsPolicyAssertion (false),
					SupportsResultRangeOffset				= new SupportsResultRangeOffsetPolicyAssertion (false),
					SupportsMonikers						= new MonikerPolicyAssertion (false),
					SupportsMultipleSearchClasses			= new SupportsMultipleSearchClassesPolicyAssertion (false),
					SupportsOrderedRelationships			= new SupportsOrderedRelationshipsPolicyAssertion (false),
					SupportsSupplementedSchemas				= new SupportsSupplementedSchemasPolicyAssertion (false),
					SupportsUnits							= new SupportsUnitsPolicyAssertion (false),
					SupportsWorkingDirectory				= new SupportsWorkingDirectoryPolicyAssertion (false),
					SupportsInstanceChangeEvents			= new InstanceChangeEventsPolicyAssertion (false),
					Updateable								= new UpdateablePolicyAssertion (false),
					BulkUpdate								= new BulkUpdatePolicyAssertion (false),
					SupportsGlobalId						= new SupportsGlobalIdPolicyAssertion (false),
					Replaceable								= new ReplaceablePolicyAssertion (false),
					DoNotAllowInsertOrUpdateOperation		= new DoNotAllowInsertOrUpdateOperationPolicyAssertion (false),
					SupportsUnitExtensionSchemas			= new SupportsUnitExtensionSchemasPolicyAssertion(false),
					EnsuresUniqueInstanceIds				= new EnsuresUniqueInstanceIdsPolicyAssertion(false),
					SupportsCriteriaReferencingDerivedProperties = new SupportsCriteriaReferencingDerivedPropertiesPolicyAssertion(false),
					SupportsRelationshipsWithMultipleSourceConstraints = new SupportsRelationshipsWithMultipleSourceConstraintsPolicyAssertion(false),
					} ;

			// Freezing the instance matters because it is shared by all callers; a write through
			// one caller would otherwise change what every other caller sees.
			defaultPolicy.SetReadOnly ();

			return defaultPolicy;
			}


		/// <summary>
		/// Returns the one shared, read-only instance built above, never a copy.
		/// </summary>
		internal static PersistenceServicePolicy DefaultPolicy
			{
			get
				{
				return s_defaultPolicy;
				}
			}


		/// <summary>
		/// Constructor.
		/// </summary>
		public PersistenceServicePolicy ()
			{
			}


		/// <summary>
		/// Constructor.
		/// </summary>
		public PersistenceServicePolicy (ECPolicyEnforcement policyEnforcement)
			:
			base (policyEnforcement)
			{
			}


		#region Policy Assertions


		/// <summary>
		/// Gets or sets the sortable queries policy.
		/// </summary>
		[ECPolicyAssertion]
		public SortableQueriesPolicyAssertion SortableQueries
			{
			// The cast depends on the value stored under this name being of this assertion type;
			// storing a different type under the name makes this getter throw an invalid cast.
			get
				{
				return (SortableQueriesPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SortableQueries);
				}

			// Writes are keyed by the name in PolicyAssertionNames, so the getter and setter must
			// use the same name to see the same value.
			set
				{
				SetAssertionValue (PolicyAssertionNames.SortableQueries, value);
				}
			}


		/// <summary>
		/// Gets or sets the distinct value query policy.
		/// </summary>
		[ECPolicyAssertion]
		public DistinctValueQueriesPolicyAssertion DistinctValueQueries
			{
			get
				{
				return (DistinctValueQueriesPolicyAssertion)GetAssertionValue (PolicyAssertionNames.DistinctValueQueries);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.DistinctValueQueries, value);
				}
			}


		/// <summary>
		/// Gets or sets the filter expression query policy.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsFilterQueriesPolicyAssertion SupportsFilterQueries
			{
			get
				{
				return (SupportsFilterQueriesPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsFilterQueries);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsFilterQueries, value);
				}
			}


		/// <summary>
		/// Gets or sets the schema update policy.
		/// </summary>
		[ECPolicyAssertion]
		public SchemaUpdatePolicyAssertion SchemaUpdate
			{
			get
				{
				return (SchemaUpdatePolicyAssertion)GetAssertionValue (PolicyAssertionNames.SchemaUpdate);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SchemaUpdate, value);
				}
			}


		/// <summary>
		/// Gets or sets the schema import policy.
		/// </summary>
		[ECPolicyAssertion]
		public SchemaImportPolicyAssertion SchemaImport
			{
			get
				{
				return (SchemaImportPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SchemaImport);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SchemaImport, value);
				}
			}


		/// <summary>
		/// Gets or sets the selectable policy.
		/// </summary>
		[ECPolicyAssertion]
		public SelectablePolicyAssertion Selectable
			{
			get
				{
				return (SelectablePolicyAssertion)GetAssertionValue (PolicyAssertionNames.Selectable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.Selectable, value);
				}
			}


		/// <summary>
		/// Gets or sets the insertable policy.
		/// </summary>
		[ECPolicyAssertion]
		public InsertablePolicyAssertion Insertable
			{
			get
				{
				return (InsertablePolicyAssertion)GetAssertionValue (PolicyAssertionNames.Insertable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.Insertable, value);
				}
			}


		/// <summary>
		/// Gets or sets the units policy.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsUnitsPolicyAssertion SupportsUnits
			{
			get
				{
				return (SupportsUnitsPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsUnits);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsUnits, value);
				}
			}


		/// <summary>
		/// Gets or sets the assigns ids on insert policy.
		/// </summary>
		[ECPolicyAssertion]
		public AssignsIdOnInsertPolicyAssertion AssignsIDsOnInsert
			{
			get
				{
				return (AssignsIdOnInsertPolicyAssertion)GetAssertionValue (PolicyAssertionNames.AssignsIDsOnInsert);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.AssignsIDsOnInsert, value);
				}
			}


		/// <summary>
		/// Gets or sets the bulk update policy.
		/// </summary>
		[ECPolicyAssertion]
		public BulkUpdatePolicyAssertion BulkUpdate
			{
			get
				{
				return (BulkUpdatePolicyAssertion)GetAssertionValue (PolicyAssertionNames.BulkUpdate);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.BulkUpdate, value);
				}
			}


		/// <summary>
		/// Gets or sets the updateable policy.
		/// </summary>
		[ECPolicyAssertion]
		public UpdateablePolicyAssertion Updateable
			{
			get
				{
				return (UpdateablePolicyAssertion)GetAssertionValue (PolicyAssertionNames.Updateable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.Updateable, value);
				}
			}


		/// <summary>
		/// Gets or sets the deleteable policy.
		/// </summary>
		[ECPolicyAssertion]
		public DeleteablePolicyAssertion Deleteable
			{
			get
				{
				return (DeleteablePolicyAssertion)GetAssertionValue (PolicyAssertionNames.Deleteable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.Deleteable, value);
				}
			}


		/// <summary>
		/// Gets or sets the supports working directory policy.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsWorkingDirectoryPolicyAssertion SupportsWorkingDirectory
			{
			get
				{
				return (SupportsWorkingDirectoryPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsWorkingDirectory);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsWorkingDirectory, value);
				}
			}


		/// <summary>
		/// Gets or sets the global id policy.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsGlobalIdPolicyAssertion SupportsGlobalId
			{
			get
				{
				return (SupportsGlobalIdPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsGlobalId);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsGlobalId, value);
				}
			}


		/// <summary>
		/// Gets or sets the reference backed instancesd policy.
		/// </summary>
		[ECPolicyAssertion]
		public QueryBackedPolicyAssertion ECQueryBackable
			{
			// The property name and the assertion type name differ here; the stored value is still
			// read and written under the ECQueryBackable name.
			get
				{
				return (QueryBackedPolicyAssertion)GetAssertionValue (PolicyAssertionNames.ECQueryBackable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.ECQueryBackable, value);
				}
			}


		/// <summary>
		/// Gets or sets the file backed policy.
		/// </summary>
		[ECPolicyAssertion]
		public FileBackedPolicyAssertion FileBackable
			{
			get
				{
				return (FileBackedPolicyAssertion)GetAssertionValue (PolicyAssertionNames.FileBackable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.FileBackable, value);
				}
			}


		/// <summary>
		/// Gets or sets the stream backed policy.
		/// </summary>
		[ECPolicyAssertion]
		public FileBackedPolicyAssertion StreamBackable
			{
			// StreamBackable reuses the file backed assertion type, so a stream setting is held as
			// a FileBackedPolicyAssertion under its own separate name.
			get
				{
				return (FileBackedPolicyAssertion)GetAssertionValue (PolicyAssertionNames.StreamBackable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.StreamBackable, value);
				}
			}
		/// <summary>
		/// Gets or sets the folder backed policy.
		/// </summary>
		[ECPolicyAssertion]
		public FolderBackedPolicyAssertion FolderBackable
			{
			get
				{
				return (FolderBackedPolicyAssertion)GetAssertionValue (PolicyAssertionNames.FolderBackable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.FolderBackable, value);
				}
			}


		/// <summary>
		/// Gets or sets the change track policy.
		/// </summary>
		[ECPolicyAssertion]
		public ChangeTrackablePolicyAssertion ChangeTrackable
			{
			get
				{
				return (ChangeTrackablePolicyAssertion)GetAssertionValue (PolicyAssertionNames.ChangeTrackable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.ChangeTrackable, value);
				}
			}


		/// <summary>
		/// Gets or sets the lockable instances policy.
		/// </summary>
		[ECPolicyAssertion]
		public LockablePolicyAssertion Lockable
			{
			get
				{
				return (LockablePolicyAssertion)GetAssertionValue (PolicyAssertionNames.Lockable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.Lockable, value);
				}
			}


		/// <summary>
		/// Gets or sets the spatial queries policy.
		/// </summary>
		[ECPolicyAssertion]
		public SpatialQueriesPolicyAssertion SpatialQueries
			{
			get
				{
				return (SpatialQueriesPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SpatialQueries);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SpatialQueries, value);
				}
			}

		/// <summary>
		/// Gets or sets the substring prefilter queries policy.
		/// </summary>
		[ECPolicyAssertion]
		public SubstringPreFilterQueriesPolicyAssertion SubstringPreFilterQueries
			{
			get
				{
				return (SubstringPreFilterQueriesPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SubstringPreFilterQueries);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SubstringPreFilterQueries, value);
				}
			}


		/// <summary>
		/// Gets or sets the moniker reference backed instances policy.
		/// </summary>
		[ECPolicyAssertion]
		public MonikerPolicyAssertion SupportsMonikers
			{
			get
				{
				return (MonikerPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsMonikers);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsMonikers, value);
				}
			}


		/// <summary>
		/// Gets or sets the supports supplemented schemas policy.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsSupplementedSchemasPolicyAssertion SupportsSupplementedSchemas
			{
			get
				{
				return (SupportsSupplementedSchemasPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsSupplementedSchemas);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsSupplementedSchemas, value);
				}
			}


		/// <summary>
		/// Gets or sets the requires own schemas policy.
		/// </summary>
		[ECPolicyAssertion]
		public RequiresOwnSchemasPolicyAssertion RequiresOwnSchemas
			{
			get
				{
				return (RequiresOwnSchemasPolicyAssertion)GetAssertionValue (PolicyAssertionNames.RequiresOwnSchemas);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.RequiresOwnSchemas, value);
				}
			}


		/// <summary>
		/// Gets or sets the supports criteria query policy.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsFilterExpressionsPolicyAssertion SupportsFilterExpressions
			{
			get
				{
				return (SupportsFilterExpressionsPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsFilterExpressions);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsFilterExpressions, value);
				}
			}


		/// <summary>
		/// Gets or sets the support for selection polymorphically.
		/// </summary>
		[ECPolicyAssertion]
		public SelectablePolymorphicallyPolicyAssertion SelectablePolymorphically
			{
			get
				{
				return (SelectablePolymorphicallyPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SelectablePolymorphically);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SelectablePolymorphically, value);
				}
			}


		/// <summary>
		/// Gets or sets whether searches with multiple searchClasses with not supported by criteria or select searches.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsMultipleSearchClassesPolicyAssertion SupportsMultipleSearchClasses
			{
			get
				{
				return (SupportsMultipleSearchClassesPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsMultipleSearchClasses);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsMultipleSearchClasses, value);
				}
			}


		/// <summary>
		/// Gets or sets whether GetRelationshipInstances returns source or target sorted instances.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsOrderedRelationshipsPolicyAssertion SupportsOrderedRelationships
			{
			get
				{
				return (SupportsOrderedRelationshipsPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsOrderedRelationships);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsOrderedRelationships, value);
				}
			}


		/// <summary>
		/// Gets or sets whether GetRelationshipInstance supports relationships with multiple source constraints.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsRelationshipsWithMultipleSourceConstraintsPolicyAssertion SupportsRelationshipsWithMultipleSourceConstraints
			{
			get
				{
				return (SupportsRelationshipsWithMultipleSourceConstraintsPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsRelationshipsWithMultipleSourceConstraints);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsRelationshipsWithMultipleSourceConstraints, value);
				}
			}


		/// <summary>
		/// Gets or sets whether search queries support the results range max results attribute.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsMaxResultsPolicyAssertion SupportsMaxResults
			{
			get
				{
				return (SupportsMaxResultsPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsMaxResults);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsMaxResults, value);
				}
			}


		/// <summary>
		/// Gets or sets whether search queries support the Offset attribute in the IResultRange.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsResultRangeOffsetPolicyAssertion SupportsResultRangeOffset
			{
			get
				{
				return (SupportsResultRangeOffsetPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsResultRangeOffset);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsResultRangeOffset, value);
				}
			}

		/// <summary>
		/// Gets or sets whether the persistent service supports instance change events.
		/// </summary>
		[ECPolicyAssertion]
		public InstanceChangeEventsPolicyAssertion SupportsInstanceChangeEvents
			{
			get
				{
				return (InstanceChangeEventsPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsInstanceChangeEvents);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsInstanceChangeEvents, value);
				}
			}

		/// <summary>
		/// Gets or sets the replaceable policy.
		/// </summary>
		[ECPolicyAssertion]
		public ReplaceablePolicyAssertion Replaceable
			{
			get
				{
				return (ReplaceablePolicyAssertion)GetAssertionValue (PolicyAssertionNames.Replaceable);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.Replaceable, value);
				}
			}


		/// <summary>
		/// Gets or sets whether the persistent service supports the DoNotAllowInsertOrUpdate delayed update action.
		/// </summary>
		[ECPolicyAssertion]
		public DoNotAllowInsertOrUpdateOperationPolicyAssertion DoNotAllowInsertOrUpdateOperation
			{
			get
				{
				return (DoNotAllowInsertOrUpdateOperationPolicyAssertion)GetAssertionValue (PolicyAssertionNames.DoNotAllowInsertOrUpdateOperation);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.DoNotAllowInsertOrUpdateOperation, value);
				}
			}

		/// <summary>
		/// Gets or sets whether the persistent service supports unit extension schemas.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsUnitExtensionSchemasPolicyAssertion SupportsUnitExtensionSchemas
			{
			get
				{
				return (SupportsUnitExtensionSchemasPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsUnitExtensionSchemas);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsUnitExtensionSchemas, value);
				}
			}


		/// <summary>
		/// Gets or sets whether the persistent service ensures unique IDs.
		/// </summary>
		[ECPolicyAssertion]
		public EnsuresUniqueInstanceIdsPolicyAssertion EnsuresUniqueInstanceIds
			{
			get
				{
				return (EnsuresUniqueInstanceIdsPolicyAssertion)GetAssertionValue (PolicyAssertionNames.EnsuresUniqueInstanceIds);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.EnsuresUniqueInstanceIds, value);
				}
			}

		/// <summary>
		/// Gets or sets whether the persistent service supports criteria queries against derived properties.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsCriteriaReferencingDerivedPropertiesPolicyAssertion SupportsCriteriaReferencingDerivedProperties
			{
			get
				{
				return (SupportsCriteriaReferencingDerivedPropertiesPolicyAssertion)GetAssertionValue (PolicyAssertionNames.SupportsCriteriaReferencingDerivedProperties);
				}

			set
				{
				SetAssertionValue (PolicyAssertionNames.SupportsCriteriaReferencingDerivedProperties, value);
				}
			}
		#endregion Policy Assertions


		/// <summary>
		/// Reserved property names of <see cref="PersistenceServicePolicy"/>.
		/// </summary>
		[ECPolicyAssertionNames]
		public static class PolicyAssertionNames
			{
			/// <summary>
			/// Name of the assigns ID  on insert policy.
			/// </summary>
			public static readonly string AssignsIDsOnInsert;

			/// <summary>
			/// Name of the change tracking policy.
			/// </summary>
			public static readonly string ChangeTrackable;

			/// <summary>
			/// Name of the deleteable policy.
			/// </summary>
			public static readonly string Deleteable;

			/// <summary>
			/// Name of the reference based instances policy.
			/// </summary>
			public static readonly string ECQueryBackable;

			/// <summary>
			/// Name of the file based instances policy.
			/// </summary>
			public static readonly string FileBackable;

			/// <summary>
			/// Name of the stream based instances policy.
			/// </summary>
			public static readonly string StreamBackable;

			/// <summary>
			/// Name of the folder based instances policy.
			/// </summary>
			public static readonly string FolderBackable;

			/// <summary>
			/// Name of the insertable policy.
			/// </summary>
			public static readonly string Insertable;

			/// <summary>
			/// Name of the lockable policy.
			/// </summary>
			public static readonly string Lockable;

			/// <summary>
			/// Name of the own schema policy.
			/// </summary>
			public static readonly string RequiresOwnSchemas;

			/// <summary>
			/// Name of the schema import policy.
			/// </summary>
			public static readonly string SchemaImport;

			/// <summary>
			/// Name of the schema update policy.
			/// </summary>
			public static readonly string SchemaUpdate;

			/// <summary>
			/// Name of the select policy.
			/// </summary>
			public static readonly string Selectable;

			/// <summary>
			/// Name of the select polymorphically policy.
			/// </summary>
			public static readonly string SelectablePolymorphically;

			/// <summary>
			/// Name of the sortable query policy.
			/// </summary>
			public static readonly string SortableQueries;

			/// <summary>
			/// Name of the spatial query policy.
			/// </summary>
			public static readonly string SpatialQueries;

			/// <summary>
			/// Name of the distinct value query policy.
			/// </summary>
			public static readonly string DistinctValueQueries;

			/// <summary>
			/// Name of the substring pre filter query policy.
			/// </summary>
			public static readonly string SubstringPreFilterQueries;

			/// <summary>
			/// Name of the criteria query policy.
			/// </summary>
			public static readonly string SupportsFilterExpressions;

			/// <summary>
			/// Name of the filter query policy.
			/// </summary>
			public static readonly string SupportsFilterQueries;

			/// <summary>
			/// Name of the results range max results policy.
			/// </summary>
			public static readonly string SupportsMaxResults;

			/// <summary>
			/// Name of the results range offset policy.
			/// </summary>
			public static readonly string SupportsResultRangeOffset;

			/// <summary>
			/// Name of the moniker instances policy.
			/// </summary>
			public static readonly string SupportsMonikers;

			/// <summary>
			/// Name of the multiple search classes policy.
			/// </summary>
			public static readonly string SupportsMultipleSearchClasses;

			/// <summary>
			/// Name of the ordered relationships instances policy.
			/// </summary>
			public static readonly string SupportsOrderedRelationships;

			/// <summary>
			/// Name of the relationship instances with multiple source constraints policy.
			/// </summary>
			public static readonly string SupportsRelationshipsWithMultipleSourceConstraints;

			/// <summary>
			/// Name of the supplemented schemas policy.
			/// </summary>
			public static readonly string SupportsSupplementedSchemas;

			/// <summary>
			/// Name of the units policy.
			/// </summary>
			public static readonly string SupportsUnits;

			/// <summary>
			/// Name of the supports working directory policy.
			/// </summary>
			public static readonly string SupportsWorkingDirectory;

			/// <summary>
			/// Name of the supports instance change events policy.
			/// </summary>
			public static readonly string SupportsInstanceChangeEvents;

			/// <summary>
			/// Name of the update policy.
			/// </summary>
			public static readonly string Updateable;

			/// <summary>
			/// Name of the bulk update policy.
			/// </summary>
			public static readonly string BulkUpdate;

			/// <summary>
			/// Name of the global ID policy.
			/// </summary>
			public static readonly string SupportsGlobalId;

			/// <summary>
			/// Name of the replaceable policy.
			/// </summary>
			public static readonly string Replaceable;

			/// <summary>
			/// Name of the DoNotAllowInsertOrUpdateOperation policy.
			/// </summary>
			public static readonly string DoNotAllowInsertOrUpdateOperation;

			/// <summary>
			/// Name of the unit extension schemas policy.
			/// </summary>
			public static readonly string SupportsUnitExtensionSchemas;

			/// <summary>
			/// Name of the ensures unique instance ids policy.
			/// </summary>
			public static readonly string EnsuresUniqueInstanceIds;

			/// <summary>
			/// Name of the Supports criteria against derived properties policy.
			/// </summary>
			public static readonly string SupportsCriteriaReferencingDerivedProperties;


			/// <summary>
			/// The name fields are only declared here and never assigned in this class; creating a
			/// policy instance is what triggers their setup, so this constructor runs it once
			/// before any name is read.
			/// </summary>
			static PolicyAssertionNames ()
				{
				// The created instance is thrown away; only the side effect of constructing it is
				// wanted.
				new PersistenceServicePolicy ();
				}
			}
		}
	}
