using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using System.IO;
using RENRALIO;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;


namespace RENRALIO.EC.Persistence
    {
#pragma warning disable 1591   // Disable warning message regarding missing XML comments

    /// <summary>
    /// Provide support for import schemas that have been supplemented
    /// </summary>
    [DataContract]
    public class SupportsSupplementedSchemasPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not
        /// made special allowance to identify schemas imported by the schema in question for custom purposes.
        /// </summary>
        [DataMember]
        private bool m_importsSupplementalSchemasForCustomPurposes = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not
        /// made special allowance to identify schemas imported by the schema in question that were
        /// manually supplemented by the user in the particular ECRepository instance.
        /// </summary>
        [DataMember]
        private bool m_importsSupplementalSchemasForUser = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not
        /// made special allowance to identify schemas imported by the schema in question that were
        /// manually supplemented for localization purposes.
        /// </summary>
        [DataMember]
        private bool m_importsSupplementalSchemasForLocalization = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not
        /// made special allowance to identify schemas imported by the schema in question that were
        /// manually supplemented for units support.
        /// </summary>
        [DataMember]
        private bool m_importsSupplementalSchemasForUnits = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not considered 
        /// supplemental schemas when compiling and/or serializing.
        /// </summary>
        [DataMember]
        private bool m_compilesSupplementalSchemas = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports supplemental schemas or not</param>
        public SupportsSupplementedSchemasPolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation imports the 
        /// schemas imported by the particular schemas containing a supplement for a custom purpose.
        /// </summary>
        public bool ImportsSupplementalSchemasForCustomPurposes
            {
            get
                {
                return m_importsSupplementalSchemasForCustomPurposes;
                }
            set
                {
                // Uses non-short-circuit '&', which is equivalent for two bools; setting false is
                // always allowed, so a flag can be cleared even when Supported is false, but it
                // can only be raised to true when Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsSupplementedSchemasPolicyAssertion.ImportsSupplementalSchemasForCustomPurposes to true when Supported is false"));

                // Reached only when the value is false or Supported is true, so this field is
                // never true on an instance built through this setter with Supported false.
                m_importsSupplementalSchemasForCustomPurposes = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation imports the 
        /// schemas imported by the particular schemas containing a supplement made to a schema by the user.
        /// </summary>
        public bool ImportsSupplementalSchemasForUser
            {
            get
                {
                return m_importsSupplementalSchemasForUser;
                }
            set
                {
                // Same rule as the other flags: false is always accepted, and true is rejected
                // unless Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsSupplementedSchemasPolicyAssertion.ImportsSupplementalSchemasForUser to true when Supported is false"));

                m_importsSupplementalSchemasForUser = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation imports the 
        /// schemas imported by the particular schemas containing a supplement for localization purposes.
        /// </summary>
        public bool ImportsSupplementalSchemasForLocalization
            {
            get
                {
                return m_importsSupplementalSchemasForLocalization;
                }
            set
                {
                // Only true is guarded here; assigning false never throws, whatever Supported is.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsSupplementedSchemasPolicyAssertion.ImportsSupplementalSchemasForLocalization to true when Supported is false"));

                m_importsSupplementalSchemasForLocalization = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation imports the 
        /// schemas imported by the particular schemas containing a supplement needed for units support.
        /// </summary>
        public bool ImportsSupplementalSchemasForUnits
            {
            get
                {
                return m_importsSupplementalSchemasForUnits;
                }
            set
                {
                // Rejects true when Supported is false, and lets false through in every case.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsSupplementedSchemasPolicyAssertion.ImportsSupplementalSchemasForUnits to true when Supported is false"));

                m_importsSupplementalSchemasForUnits = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation sees the 
        /// supplemental schemas and treats them as if they are part of the main schema.
        /// </summary>
        public bool CompilesSupplementalSchemas
            {
            get
                {
                return m_compilesSupplementalSchemas;
                }
            set
                {
                // The exception message spells the member as CompileSupplementalSchemas, so
                // searching logs for the property name CompilesSupplementalSchemas will not find
                // it.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsSupplementedSchemasPolicyAssertion.CompileSupplementalSchemas to true when Supported is false"));

                m_compilesSupplementalSchemas = value;
                }
            }
        }


    /// <summary>
    /// Provide support for configuring unit support features for a Schema
    /// </summary>
    [DataContract]
    public class SupportsUnitsPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not
        /// made special allowance to support stamping units on isEC Dimensions.
        /// </summary>
        [DataMember]
        private bool m_UnitsPerDimension = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not
        /// made special allowance to support stamping units on isEC KindOfQuantity.
        /// </summary>
        [DataMember]
        private bool m_UnitsPerKindOfQuantity;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not
        /// made special allowance to support stamping units on isEC Property.
        /// </summary>
        [DataMember]
        private bool m_UnitsPerProperty = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have these characteristics have, or have not
        /// made special allowance to support stamping units on isEC PropertyValue. (This means per-instance support.)
        /// </summary>
        [DataMember]
        private bool m_UnitsPerPropertyValue = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports unit extension properties or not</param>
        public SupportsUnitsPolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation imports stamps 
        /// units per Dimension (all Properties that reference the same Dimension will get the same units).
        /// </summary>
        public bool UnitsPerDimension
            {
            get
                {
                return m_UnitsPerDimension;
                }
            set
                {
                // The guard applies only to true; clearing the flag never throws.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsUnitsPolicyAssertion.UnitsPerDimension to true when Supported is false"));

                m_UnitsPerDimension = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation imports stamps 
        /// units per KindOfQuantity (all Properties that reference the same KOQ will get the same units).
        /// </summary>
        public bool UnitsPerKindOfQuantity
            {
            get
                {
                return m_UnitsPerKindOfQuantity;
                }
            set
                {
                // The backing field has no initializer, but a bool field still starts false, so
                // this getter returns false until set.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsUnitsPolicyAssertion.UnitsPerKindOfQuantity to true when Supported is false"));

                m_UnitsPerKindOfQuantity = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation imports stamps 
        /// units per Property
        /// </summary>
        public bool UnitsPerProperty
            {
            get
                {
                return m_UnitsPerProperty;
                }
            set
                {
                // True is only accepted when Supported is true; false is always accepted.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsUnitsPolicyAssertion.UnitsPerProperty to true when Supported is false"));

                m_UnitsPerProperty = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation imports stamps 
        /// units per PropertyValue, (support different units per instance for the same properties with the same DataType)
        /// </summary>
        public bool UnitsPerPropertyValue
            {
            get
                {
                return m_UnitsPerPropertyValue;
                }
            set
                {
                // Same guard as the other unit flags: false is always allowed, true only when
                // Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SupportsUnitsPolicyAssertion.UnitsPerPropertyValue to true when Supported is false"));

                m_UnitsPerPropertyValue = value;
                }
            }
        }


    /// <summary>
    /// Provide support for lock schemas
    /// </summary>
    [DataContract]
    public class LockablePolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert 
        /// as to whether or not a PersistenceService implementation that supports locks also supports 
        /// shared locks.  If the LockablePolicyAssertion.Supported property is false, the 
        /// setting of this field must be ignored.
        /// </summary>
        [DataMember]
        private bool m_supportsSharedLocks = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert 
        /// as to whether or not a PersistenceService implementation that supports locks also supports 
        /// lock criteria.  If the LockablePolicyAssertion.Supported property is false, the 
        /// setting of this field must be ignored.
        /// </summary>
        [DataMember]
        private bool m_supportsLockCriteria=false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert 
        /// as to whether or not a PersistenceService implementation supports checkout of private 
        /// working copies.
        /// </summary>
        [DataMember]
        private bool m_supportsPrivateRepositoryWorkingCopy=false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert 
        /// as to whether or not a PersistenceService implementation that supports locks requires locks to be locked
        /// prior to update.
        /// </summary>
        [DataMember]
        private bool m_requiresLockBeforeUpdate=false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports lock schemas or not</param>
        public LockablePolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation requires locks to be 
        /// locked prior to update.
        /// </summary>
        public bool RequiresLockBeforeUpdate
            {
            get
                {
                // Like the other fields of this class, the backing field has a DataMember
                // attribute, so this value is carried through data-contract serialization.
                return m_requiresLockBeforeUpdate;
                }
            set
                {
                // Rejects true when Supported is false; false is always allowed.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set LockablePolicyAssertion.RequiresLockBeforeUpdate to true when Supported is false"));

                m_requiresLockBeforeUpdate = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation that supports locks 
        /// also supports shared locks.  If the LockablePolicyAssertion.Supported property is false, the 
        /// setting of this field must be ignored.
        /// </summary>
        public bool SupportsSharedLocks
            {
            get
                {
                return m_supportsSharedLocks;
                }
            set
                {
                // False always passes; true passes only when Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set LockablePolicyAssertion.SupportsSharedLocks to true when Supported is false"));

                m_supportsSharedLocks = value;
                }
            }


        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation that supports locks 
        /// also supports lock criteria.
        /// </summary>
        public bool SupportsLockCriteria
            {
            get
                {
                return m_supportsLockCriteria;
                }
            set
                {
                // The check applies only when the caller asks for true, so clearing this flag
                // never throws.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set LockablePolicyAssertion.SupportsLockCriteria to true when Supported is false"));

                m_supportsLockCriteria = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation supports checkout of 
        /// private working copies.
        /// </summary>
        public bool SupportsPrivateRepositoryWorkingCopy
            {
            get
                {
                return m_supportsPrivateRepositoryWorkingCopy;
                }
            set
                {
                // True is accepted only when Supported is true; false is accepted in every case.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set LockablePolicyAssertion.SupportsPrivateRepositoryWorkingCopy to true when Supported is false"));

                m_supportsPrivateRepositoryWorkingCopy = value;
                }
            }
        }


    /// <summary>
    /// Provide support for spatial queries
    /// </summary>
    [DataContract]
    public class SpatialQueriesPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It lists the geometries supported in spatial queries
        /// </summary>
        [DataMember]
        private List<string> m_geometries = new List<string>();

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It lists the operators supported in spatial queries
        /// </summary>
        [DataMember]
        private List<SpatialOperator> m_operators = new List<SpatialOperator>();

        /// <summary>
        /// Internal, so outside callers must use the public constructor, which supplies both lists;
        /// with this one alone both lists stay empty.
        /// </summary>
        internal SpatialQueriesPolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports spatial queries or not</param>
        /// <param name="operators">supported spatial operators</param>
        /// <param name="geometries">supported IGeometry's</param>
        public SpatialQueriesPolicyAssertion(bool supported, List<SpatialOperator> operators, List<string> geometries)
            : this(supported)
            {
            // Stores the caller's list reference rather than a copy, so later changes the caller
            // makes to that list show up here; a null argument replaces the empty default with
            // null.
            m_operators = operators;
            // The same applies to geometries: a null argument here makes
            // SupportedSpatialGeometries return null.
            m_geometries = geometries;
            }

        /// <summary>
        /// This property only has meaning when the m_supported field is set to true.  It lists the geometries supported in spatial queries
        /// </summary>
        public List<string> SupportedSpatialGeometries
            {
            // Returns the live list, so callers can add or remove entries without any Supported
            // check.
            get { return m_geometries; }
            }

        /// <summary>
        /// This property only has meaning when the m_supported field is set to true.  It lists the operators supported in spatial queries
        /// </summary>
        public List<SpatialOperator> SupportedSpatialOperators
            {
            // Returns the live list, with no Supported check on changes made through it.
            get {return m_operators; }
            }
        }


    /// <summary>
    /// Provide support for resource schemas that are file backed.  File backed means that the schema represents resources like a Microsoft Word document that
    /// is backed by a local file.
    /// </summary>
    [DataContract]
    public class FileBackedPolicyAssertion : ResourcePolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports resource schemas that are file backed or not</param>
        public FileBackedPolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// Same as file backed resources, ECInstance instantiations will each reference only one resource
        /// </summary>
        public bool MultipleResourcesPerInstance
            {
            // Constant false: this class has no setter or field for this value.
            get { return false; }
            }
        }


    /// <summary>
    /// Provide support for resource schemas that are stream backed.  Stream backed means that the schema represents resources like a Microsoft Word document that
    /// is backed by any type of network stream.
    /// </summary>
    [DataContract]
    public class StreamBackedPolicyAssertion : ResourcePolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports resource schemas that are stream backed or not</param>
        public StreamBackedPolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// Same as file backed resources, ECInstance instantiations will each reference only one resource
        /// </summary>
        public bool MultipleResourcesPerInstance
            {
            // Always false; there is no field or setter behind it.
            get { return false; }
            }
        }


    /// <summary>
    /// Provide support for resource schemas that are folder backed.  Folder backed means that the schema represents resources
    /// that are backed by a local folder.
    /// </summary>
    [DataContract]
    public class FolderBackedPolicyAssertion : ResourcePolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports resource schemas that are folder backed or not</param>
        public FolderBackedPolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// Same as file backed resources, ECInstance instantiations will each reference only one resource
        /// </summary>
        public bool MultipleResourcesPerInstance
            {
            // Always false, the same as the file- and stream-backed classes.
            get { return false; }
            }
        }


    /// <summary>
    /// Provide support for resource schemas that are query backed.  Query backed means that the schema represents resources like a 
    /// Microsoft Word document that is backed by a single query or procedure for retrieving resources from a database.  Providing 
    /// Microsoft.ECObjects.CCLObj.Instance properties allows parameters to be passed to the underlying query or procedure.  The resources that 
    /// instantiated a query backed resource will be instances of the same class.
    /// </summary>
    [DataContract]
    public class QueryBackedPolicyAssertion : ResourcePolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports query backed resource schemas or not</param>
        public QueryBackedPolicyAssertion(bool supported)
            : base(supported)
            {
            }
        }


    /// <summary>
    /// Provide support for monikers
    /// </summary>
    [DataContract]
    public class MonikerPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support the For binding permanent monikers.
        /// </summary>
        [DataMember]
        private bool m_canIncludePermanentMoniker  = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support the For binding location monikers.
        /// </summary>
        [DataMember]
        private bool m_canIncludeLocationMoniker= false;

        /// <summary>
        /// Constructs a service that supports monikers.  Calls to Canincludexxxx 
        /// will return false.
        /// </summary>
        public MonikerPolicyAssertion()
            : base(true)
            {
            }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports monikers or not</param>
        public MonikerPolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="canIncludePermanentMoniker">Indicates whether the service supports permanent monikers</param>
        /// <param name="canIncludeLocationMoniker">Indicates whether the service supports location monikers</param>
        public MonikerPolicyAssertion(bool canIncludePermanentMoniker, bool canIncludeLocationMoniker)
            : base(true)
            {
            // Rejects the case where both are false, so an instance built this way always allows
            // at least one moniker kind.
            if (!canIncludePermanentMoniker && !canIncludeLocationMoniker)
                throw ThrowingPolicy.Apply(new ProgrammerException("It is invalid to create an instance of MonikerPolicyAssertion that supports monikers but can not load at least one of the specific types of monikers (Permanent or Location)"));

            // The base was built with Supported true, so neither setter can throw on these values.
            CanIncludeLocationMoniker = canIncludeLocationMoniker;
            CanIncludePermanentMoniker = canIncludePermanentMoniker;
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation supports 
        /// permanent monikers.
        /// </summary>
        public bool CanIncludePermanentMoniker
            {
            get
                {
                return m_canIncludePermanentMoniker;
                }
            set
                {
                // The message names SupportsPermanentMonikers, not CanIncludePermanentMoniker.
                // False is always allowed, and true only when Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set MonikerPolicyAssertion.SupportsPermanentMonikers to true when Supported is false"));

                m_canIncludePermanentMoniker = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation supports 
        /// location monikers.
        /// </summary>
        public bool CanIncludeLocationMoniker
            {
            get
                {
                return m_canIncludeLocationMoniker;
                }
            set
                {
                // The message names SupportsLocationMonikers; the guard only rejects true when
                // Supported is false.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set MonikerPolicyAssertion.SupportsLocationMonikers to true when Supported is false"));

                m_canIncludeLocationMoniker = value;
                }
            }
        }


    /// <summary>
    /// The XML summary sits below the attribute, so documentation tools may not attach it to this
    /// class.
    /// </summary>
    [DataContract]
    /// <summary>
    /// Provide support for notifications of changes
    /// </summary>
    public class InstanceChangeEventsPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support events relating to Undo/Redo actions.
        /// </summary>
        [DataMember]
        private bool m_supportsUndoRedoEvents=false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support events relating to changes in data relevant to a resource
        /// connected to the persistence store, or in the resource's map to a store.
        /// </summary>
        [DataMember]
        private bool m_supportsResourceChangeEvents=false;


        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support events relating to changes of dependent properties.
        /// </summary>
        [DataMember]
        private bool m_supportsDependencyEvents=false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// provide complete instances in all event arguments.  This means that the DataState of the 
        /// instance does not always have to be Available.
        /// </summary>
        [DataMember]
        private bool m_supportsInstancesInEvents=false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support preview events that take place prior to changes to 
        /// an instance.
        /// </summary>
        [DataMember]
        private bool m_supportsInstanceChangePreviewEvents;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support events that take place to allow values to 
        /// be modified prior to the actual change.
        /// </summary>
        [DataMember]
        private bool m_supportsInstanceChangingEvents=false;


        /// <summary>
        /// This field, and the two after it, are serialized. Their setters refuse every value,
        /// false included, when Supported is false.
        /// </summary>
        [DataMember]
        private bool m_performsRelationshipModificationAsDeleteFollowedByAdd;

        [DataMember]
        private bool m_generatesPropertyValueDifferences=false;

        [DataMember]
        private bool m_loadsRelationshipsIntoInstances=false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports instance change events or not</param>
        public InstanceChangeEventsPolicyAssertion(bool supported)
            : base(supported)
            {
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation supports 
        /// events relating to actions peformed in the name of an undo or redo operation.
        /// </summary>
        public bool SupportsUndoRedoEvents
            {
            get
                {
                return m_supportsUndoRedoEvents;
                }
            set
                {
                // False always passes; true passes only when Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.SupportsUndoRedoEvents to true when Supported is false"));

                m_supportsUndoRedoEvents = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation 
        /// supports events relating to actions performed on a resource stored in the persistence store.
        /// </summary>
        public bool SupportsResourceChangeEvents
            {
            get
                {
                return m_supportsResourceChangeEvents;
                }
            set
                {
                // The message names SupportsResourceEvents rather than this property's name.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.SupportsResourceEvents to true when Supported is false"));

                m_supportsResourceChangeEvents = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation 
        /// supports events relating to the modification of dependent data.  For example, if a criteria involves 
        /// a related instance property's value, a change to the value of the related instance would cause the
        /// underlying criteria to get reapplied and potentially produce a DependentPropertyChanged, as 
        /// well as a Added and Removed InstancesChanged event.
        /// </summary>
        public bool SupportsDependencyEvents
            {
            get
                {
                return m_supportsDependencyEvents;
                }
            set
                {
                // The guard applies only to true; clearing this flag never throws.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.SupportsDependencyEvents to true when Supported is false"));

                m_supportsDependencyEvents = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation provides 
        /// complete instances in all event arguments.  This means that the DataState of the 
        /// instance does not always have to be Available.
        /// </summary>
        public bool SupportsInstancesInEvents
            {
            get
                {
                return m_supportsInstancesInEvents;
                }
            set
                {
                // Rejects true when Supported is false; false is always allowed.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.SupportsInstancesInEvents to true when Supported is false"));

                m_supportsInstancesInEvents = value;
                }
            }


        public bool PerformsRelationshipModificationAsDeleteFollowedByAdd
            {
            get
                {
                return m_performsRelationshipModificationAsDeleteFollowedByAdd;
                }
            set
                {
                // Unlike the flags above, this check ignores the value, so with Supported false
                // even assigning false throws.
                if (!this.Supported)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.PerformsRelationshipModificationAsDeleteFollowedByAdd to any value when Supported is false"));

                m_performsRelationshipModificationAsDeleteFollowedByAdd = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation  
        /// supports events which would provide the opportunity to act on the events prior to their application.
        /// </summary>
        public bool SupportsInstanceChangePreviewEvents
            {
            get
                {
                return m_supportsInstanceChangePreviewEvents;
                }
            set
                {
                // Any assignment throws when Supported is false, even though the message speaks
                // only of true.
                if (!this.Supported)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.SupportsInstanceChangePreviewEvents to true when Supported is false"));

                m_supportsInstanceChangePreviewEvents = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation  
        /// supports events that are raised prior to a change and provide the ability to preview and modify the 
        /// values that will be applied.
        /// </summary>
        public bool SupportsInstanceChangingEvents
            {
            get
                {
                return m_supportsInstanceChangingEvents;
                }
            set
                {
                // Any assignment throws when Supported is false. The message names
                // SupportsInstanceChanging.
                if (!this.Supported)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.SupportsInstanceChanging to true when Supported is false"));

                m_supportsInstanceChangingEvents = value;
                }
            }

        /// <summary>
        /// A get/set property to control whether or not a PersistenceService implementation generates 
        /// the PropertyDifference objects found in the InstanceChanged and PropertyValueChangedArg.  If you are 
        /// creating an instance of class or derived class of PolicyAssertion, you should never set this property 
        /// to true.
        /// </summary>
        public bool GeneratesPropertyValueDifferences
            {
            get
                {
                return m_generatesPropertyValueDifferences;
                }
            set
                {
                // Throws for any value when Supported is false, including false.
                if (!this.Supported)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.GeneratesPropertyValueDifferences to true when Supported is false"));

                m_generatesPropertyValueDifferences = value;
                }
            }

        /// <summary>
        /// A get/set property to determine whether or not a PersistenceService implementation will 
        /// load the relationship properties of each instance into the instance.  This only has
        /// meaning when the underlying persistence service provides instance data in the instance events.
        /// </summary>  
        public bool LoadsRelationshipsIntoInstances
            {
            get
                {
                return m_loadsRelationshipsIntoInstances;
                }
            set
                {
                // Throws for any value when Supported is false. The message names
                // RelationshipsLoadedIntoInstances.
                if (!this.Supported)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set InstanceChangeEventsPolicyAssertion.RelationshipsLoadedIntoInstances to true when Supported is false"));

                m_loadsRelationshipsIntoInstances = value;
                }
            }
        }


    /// <summary>
    /// Provide support for schema backed instance stores
    /// </summary>
    [DataContract]
    public class SchemaUpdatePolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support an updated schema where the new schema contains entirely
        /// new classes.
        /// </summary>
        [DataMember]
        private bool m_supportsAddedClasses=false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support an updated schema where the new schema contains classes with 
        /// the same name that have new properties.
        /// </summary>
        [DataMember]
        private bool m_supportsAddedProperties = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not
        /// made special allowance to support an updated schema where the new schema contains a different name.
        /// </summary>
        [DataMember]
        private bool m_supportsRenamedSchemas = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not made special 
        /// allowance to support an the renaming of classes in the updated schema.
        /// </summary>
        [DataMember]
        private bool m_supportsRenamedClasses = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not made special 
        /// allowance to support an the renaming of properties in the updated schema.
        /// </summary>
        [DataMember]
        private bool m_supportsRenamedProperties = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not 
        /// made special allowance to change a particular property to an expression based on 
        /// other properties.
        /// </summary>
        [DataMember]
        private bool m_supportsPropertyTransformationExpressions = false;

        /// <summary>
        /// This field only has meaning when the m_supported field is set to true.  It is an assert that 
        /// PersistenceService implementations that have this characteristic have, or have not 
        /// made special allowance to transform data when the type of a "defined" property changes and
        /// the new type does not allow the data to be preserved.
        /// </summary>
        [DataMember]
        private bool m_supportsPropertyTypeChanges = false;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports schema update</param>
        public SchemaUpdatePolicyAssertion(bool supported)
            : base(supported)
            {
            }


        /// <summary>
        /// Option that indicates this provider can update a schema to add new classes when importing new/updated schema into the store.
        /// </summary>
        public bool SupportsAddedClasses
            {
            get
                {
                return m_supportsAddedClasses;
                }
            set
                {
                // False always passes; true passes only when Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SchemaUpdatePolicyAssertion.SupportsAddedClasses to true when Supported is false"));

                m_supportsAddedClasses = value;
                }
            }

        /// <summary>
        /// Option that indicates this provider can update a schema to add new properties to existing classes when importing new/updated schema into the store.
        /// </summary>
        public bool SupportsAddedProperties
            {
            get
                {
                return m_supportsAddedProperties;
                }
            set
                {
                // Rejects true when Supported is false; false is always allowed.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SchemaUpdatePolicyAssertion.SupportsAddedProperties to true when Supported is false"));

                m_supportsAddedProperties = value;
                }
            }

        /// <summary>
        /// Option that indicates this provider can update a schema to handle renamed schemas when importing new/updated schema into the store.
        /// </summary>
        public bool SupportsRenamedSchemas
            {
            get
                {
                return m_supportsRenamedSchemas;
                }
            set
                {
                // The guard applies only when the caller asks for true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SchemaUpdatePolicyAssertion.SupportsRenamedSchemas to true when Supported is false"));

                m_supportsRenamedSchemas = value;
                }
            }

        /// <summary>
        /// Option that indicates this provider can update a schema to handle renamed classes when importing new/updated schema into the store.
        /// </summary>
        public bool SupportsRenamedClasses
            {
            get
                {
                return m_supportsRenamedClasses;
                }
            set
                {
                // True is accepted only when Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SchemaUpdatePolicyAssertion.SupportsRenamedClasses to true when Supported is false"));

                m_supportsRenamedClasses = value;
                }
            }

        /// <summary>
        /// Option that indicates this provider can update a schema to handle renamed properties when importing new/updated schema into the store.
        /// </summary>
        public bool SupportsRenamedProperties
            {
            get
                {
                return m_supportsRenamedProperties;
                }
            set
                {
                // False is accepted in every case; true only when Supported is true.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SchemaUpdatePolicyAssertion.SupportsRenamedProperties to true when Supported is false"));

                m_supportsRenamedProperties = value;
                }
            }

        /// <summary>
        /// Option that indicates this provider can update a schema to handle a change of a defined property's value expression when importing new/updated schema into the store.
        /// </summary>
        public bool SupportsPropertyTransformationExpressions
            {
            get
                {
                return m_supportsPropertyTransformationExpressions;
                }
            set
                {
                // Rejects true when Supported is false.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SchemaUpdatePolicyAssertion.SupportsPropertyTransformationExpressions to true when Supported is false"));

                m_supportsPropertyTransformationExpressions = value;
                }
            }

        /// <summary>
        /// Option that indicates this provider can update a schema to handle a change of a defined property's type when importing new/updated schema into the store.
        /// </summary>
        public bool SupportsPropertyTypeChanges
            {
            get
                {
                return m_supportsPropertyTypeChanges;
                }
            set
                {
                // True is accepted only when Supported is true; false always passes.
                if (!this.Supported & value)
                    throw ThrowingPolicy.Apply(new ProgrammerException("You can not set SchemaUpdatePolicyAssertion.SupportsPropertyTypeChanges to true when Supported is false"));

                m_supportsPropertyTypeChanges = value;
                }
            }
        }



    /// <summary>
    /// Provide support for criteria that reference derived properties.
    /// </summary>
    [DataContract]
    public class SupportsCriteriaReferencingDerivedPropertiesPolicyAssertion : PolicyAssertion
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports criteria referencing derived properties</param>
        public SupportsCriteriaReferencingDerivedPropertiesPolicyAssertion(bool supported) : base(supported){ }
    }

    /// <summary>
    /// Provide support for the service to assign a GUID to the instance id upon instance insert
    /// </summary>
    [DataContract]
    public class AssignsIdOnInsertPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service assigns an id on insert</param>
        public AssignsIdOnInsertPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for deleteing instances
    /// </summary>
    [DataContract]
    public class DeleteablePolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a PersisitenceService implementation supporst deleting instances</param>
        public DeleteablePolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for inserting instances
    /// </summary>
    [DataContract]
    public class InsertablePolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a PersisitenceService implementation supporst inserting instances</param>
        public InsertablePolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for schemas that require own schemas
    /// </summary>
    [DataContract]
    public class RequiresOwnSchemasPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports schemas that require own schemas or not</param>
        public RequiresOwnSchemasPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for schema import
    /// </summary>
    [DataContract]
    public class SchemaImportPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports schema import or not</param>
        public SchemaImportPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for polymorphically selecting instancesfrom the persistence service
    /// </summary>
    [DataContract]
    public class SelectablePolymorphicallyPolicyAssertion : PolicyAssertion
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports polymorphism or not</param>
        public SelectablePolymorphicallyPolicyAssertion(bool supported) : base(supported){ }
    }

    /// <summary>
    /// Provide support for sortable queries
    /// </summary>
    [DataContract]
    public class SortableQueriesPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports sortable queries or not</param>
        public SortableQueriesPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for distinct value queries
    /// </summary>
    [DataContract]
    public class DistinctValueQueriesPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports distinct value queries or not</param>
        public DistinctValueQueriesPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for search criteria having a substring pre-filter
    /// </summary>
    [DataContract]
    public class SubstringPreFilterQueriesPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports substring pre filter queries or not</param>
        public SubstringPreFilterQueriesPolicyAssertion (bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for filter queries
    /// </summary>
    [DataContract]
    public class SupportsFilterQueriesPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports filter queries or not</param>
        public SupportsFilterQueriesPolicyAssertion (bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for filter expressions
    /// </summary>
    [DataContract]
    public class SupportsFilterExpressionsPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports filter expressions or not</param>
        public SupportsFilterExpressionsPolicyAssertion (bool supported) : base(supported){ }
        }


    /// <summary>
    /// Provide support for capping the number of results return from a query.
    /// </summary>
    [DataContract]
    public class SupportsMaxResultsPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports candidate caps or not</param>
        public SupportsMaxResultsPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for returning a subset of the total results found in the query.
    /// </summary>
    [DataContract]
    public class SupportsResultRangeOffsetPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports candidate offset or not</param>
        public SupportsResultRangeOffsetPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provides support for class unions
    /// </summary>
    [DataContract]
    public class SupportsMultipleSearchClassesPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports multiple search classes or not</param>
        public SupportsMultipleSearchClassesPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provides support for ordered relationships
    /// </summary>
    [DataContract]
    public class SupportsOrderedRelationshipsPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports ordered relationships or not</param>
        public SupportsOrderedRelationshipsPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provides an indication that the persistence service will respect constraints that have more than one KindOfRelationship in the AppliesToEntityClasses constraint property
    /// </summary>
    [DataContract]
    public class SupportsRelationshipsWithMultipleSourceConstraintsPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports multiple source constraints or not</param>
        public SupportsRelationshipsWithMultipleSourceConstraintsPolicyAssertion (bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for fetching ECInstances in a working directory
    /// </summary>
    [DataContract]
    public class SupportsWorkingDirectoryPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports candidate area fetching or not</param>
        public SupportsWorkingDirectoryPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for service assignment of a GUID to ICCLInstance.GlobalId
    /// </summary>
    [DataContract]
    public class SupportsGlobalIdPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to asser whether or not a particular service provides a global GUID or not</param>
        public SupportsGlobalIdPolicyAssertion(bool supported) : base(supported){ }
        }


    /// <summary>
    /// Provide support for schemas that have replaceable instances. 
    /// </summary>
    [DataContract]
    public class ReplaceablePolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports operations acting on a replacement basis or not</param>
        public ReplaceablePolicyAssertion(bool supported) : base(supported){ }
        }


    /// <summary>
    /// Provide support for anlows instances to be used as read-only, i.e don't allow save operations on the instance or tis underlying resources
    /// </summary>
    [DataContract]
    public class DoNotAllowInsertOrUpdateOperationPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not the instance is restructed to insert or update</param>
        public DoNotAllowInsertOrUpdateOperationPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for schemas that have units information.  If a persistence service does not support this,
    /// it can understand the schemas but ignore all of the units support information.
    /// </summary>
    [DataContract]
    public class SupportsUnitExtensionSchemasPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service supports unit extension properties or not</param>
        public SupportsUnitExtensionSchemasPolicyAssertion(bool supported) : base(supported){ }
        }

    /// <summary>
    /// Provide support for the service to ensure that instance ids are unique
    /// </summary>
    [DataContract]
    public class EnsuresUniqueInstanceIdsPolicyAssertion : PolicyAssertion
        {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="supported">Used to assert whether or not a particular service ensures unique instance ids</param>
        public EnsuresUniqueInstanceIdsPolicyAssertion(bool supported) : base(supported){ }
        }
    }
