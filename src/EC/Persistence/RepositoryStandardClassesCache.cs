/*
 * Caches, per connection, the repository's standard classes: the folder, project and document base
 * classes and their parent relationship classes. They are read from the standard-classes custom
 * attribute of the first schema that carries it. GetInstance builds the cache once and stores it
 * on the connection through the NamedValueAccessor base, so later calls reuse the resolved classes
 * until RepositoryStandardClassesHelper.ClearCache removes it. The constructor must set the schema
 * field before resolving any class, because GetStandardClass looks names up in that schema.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RENRALIO.Collections;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
    internal class RepositoryStandardClassesCache : NamedValueAccessor<RepositoryStandardClassesCache, RepositoryStandardClassesCache>
    {
        private ECSystem.Repository.RepositoryConnection m_connection;
        /// <summary>
        /// The schema that carried the standard-classes attribute. It stays null when no schema has
        /// the attribute, and every class field below then stays null too.
        /// </summary>
        private ICCFWork m_repositoryCCFWork;

        private const string PROPERTY_PROJECT_BASE_CLASS = "ProjectBaseClass";
        private const string PROPERTY_FOLDER_BASE_CLASS = "FolderBaseClass";
        private const string PROPERTY_DOCUMENT_BASE_CLASS = "DocumentBaseClass";
        private const string PROPERTY_FOLDER_PARENT_RELATIONSHIP_CLASS = "FolderParentRelationshipClass";
        private const string PROPERTY_PROJECT_PARENT_RELATIONSHIP_CLASS = "ProjectParentRelationshipClass";
        private const string PROPERTY_DOCUMENT_PARENT_RELATIONSHIP_CLASS = "DocumentParentRelationshipClass";

        private ICCLan m_folderBaseClass;
        private ICCLan m_projectBaseClass;
        private ICCLan m_documentBaseClass;

        private ICCLRelationshipClass m_folderParentRelationshipClass;
        private ICCLRelationshipClass m_projectParentRelationshipClass;
        private ICCLRelationshipClass m_documentParentRelationshipClass;


        // ------------ instance constructor -----------
        private RepositoryStandardClassesCache(ECSystem.Repository.RepositoryConnection connection) {
            m_connection = connection;

            // Schema names come from the persistence service for this connection, and each name is
            // located as its latest read-compatible version using the service's schema context.
            PersistenceService service = PersistenceServiceFactory.GetService();
            string[] schemaNames = service.GetSchemaFullNames(m_connection);
            object serviceContext = service.GetSchemaContext(m_connection);
            bool found = false;

            // Schemas are scanned in the order the service returns them. The first one holding the
            // standard-classes attribute wins, and any later schema with the same attribute is
            // ignored.
            foreach (string schemaName in schemaNames)
            {
                ICCFWork schema = CCLObj.CCLObj.LocateSchema(schemaName, SchemaMatchType.LatestReadCompatible, null, serviceContext);
                if (null != schema)
                {
                    ICCLInstance[] customAttributes = schema.GetCustomAttributes();
                    // A schema that is not located, or that has no custom attributes, is skipped.
                    if (customAttributes != null)
                    {
                        foreach (ICCLInstance customAttribute in customAttributes)
                        {
                            if (customAttribute.ClassDefinition.Name == RepositoryStandardClassesHelper.CUSTOM_ATTRIBUTE_STANDARD_CLASSES)
                            {
                                    // Stored before the GetStandardClass calls, because they
                                    // resolve class names against RepositoryCCFWork.
                                    m_repositoryCCFWork = schema;
                                    m_folderBaseClass = GetStandardClass(customAttribute, PROPERTY_FOLDER_BASE_CLASS);
                                    m_projectBaseClass = GetStandardClass(customAttribute, PROPERTY_PROJECT_BASE_CLASS);
                                    m_documentBaseClass = GetStandardClass(customAttribute, PROPERTY_DOCUMENT_BASE_CLASS);
                                    // The relationship entries are cast directly. A missing entry
                                    // stays null, but a named class that is not a relationship
                                    // class raises InvalidCastException and the constructor fails.
                                    m_folderParentRelationshipClass = (ICCLRelationshipClass)GetStandardClass(customAttribute, PROPERTY_FOLDER_PARENT_RELATIONSHIP_CLASS);
                                    m_projectParentRelationshipClass = (ICCLRelationshipClass)GetStandardClass(customAttribute, PROPERTY_PROJECT_PARENT_RELATIONSHIP_CLASS);
                                    m_documentParentRelationshipClass = (ICCLRelationshipClass)GetStandardClass(customAttribute, PROPERTY_DOCUMENT_PARENT_RELATIONSHIP_CLASS);
                                    found = true;
                                    break;
                            }
                        }
                    }
                }

                // The inner break only leaves the attribute loop; this flag ends the schema loop
                // as well.
                if (found) 
                {
                    break;
                }
            }

        }

        /// <summary>
        /// Throws for a null connection. Otherwise it creates and stores a cache only when the
        /// connection holds none yet, and then returns whatever cache is stored on the connection.
        /// </summary>
        internal static RepositoryStandardClassesCache GetInstance(ECSystem.Repository.RepositoryConnection connection)
        {
            if (null == connection)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            // if not already there, 'install' in connection
            if (!IsContainedIn(connection)) 
            {
                RepositoryStandardClassesCache cache = new RepositoryStandardClassesCache(connection);
                SetIn(connection, cache);
            }

            return GetFrom(connection);
        }

        internal ICCFWork RepositoryCCFWork
        {
        	get { return m_repositoryCCFWork; }
        }
 
        internal ICCLan FolderClass
        {
        	get { return m_folderBaseClass; }
        }

        internal ICCLan ProjectClass
        {
        	get { return m_projectBaseClass; }
        }

        internal ICCLan DocumentClass
        {
        	get { return m_documentBaseClass; }
        }

        internal ICCLRelationshipClass DocumentParentRelationshipClass
        {
            get { return m_documentParentRelationshipClass; }
        }

        internal ICCLRelationshipClass ProjectParentRelationshipClass
        {
            get { return m_projectParentRelationshipClass; }
        }

        internal ICCLRelationshipClass FolderParentRelationshipClass
        {
            get { return m_folderParentRelationshipClass; }
        }

        /// <summary>
        /// Returns null when the attribute has no such property or its string value is null.
        /// Otherwise it returns what the repository schema's indexer yields for that full class
        /// name.
        /// </summary>
        private ICCLan GetStandardClass(ICCLInstance customAttribute, string propertyname)
        {
            ICCLan aCCLan = null;
            IECPropertyValue aProperty = customAttribute.GetPropertyValue(propertyname);
            if (null != aProperty)
            {
                string classFullName = aProperty.StringValue;
                if (classFullName != null)
                {
                    aCCLan = RepositoryCCFWork[classFullName];
                }
            }
            return aCCLan;
        }
    }
}
