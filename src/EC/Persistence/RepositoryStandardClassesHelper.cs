/*
 * Public static entry point for a connection's standard classes and its extended-property
 * relationships. The class accessors and the Supports methods all go through
 * RepositoryStandardClassesCache.GetInstance. The first call on a connection therefore scans its
 * schemas and fills the cache, and later calls only read it. ClearCache drops the cache so that
 * the next call rescans. The extended-property helpers bypass the cache: each call scans every
 * schema of the connection again for relationship classes marked with the
 * RelatesToExtendedPropertyObject attribute.
 */
using System.Diagnostics.CodeAnalysis;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;

using ECCustomAttributeContainer=RENRALIO.CCLObj.Schema.IECCustomAttributeContainer;
using ECNamedValueContainer=RENRALIO.CCLObj.Instance.IECNamedValueContainer;
using CCLInstance=RENRALIO.CCLObj.Instance.ICCLInstance;

using System.Collections.Generic;
using RENRALIO.EC.Persistence.Query;
using RelatedInstanceDirection=RENRALIO.CCLObj.Instance.RelatedInstanceDirection;

namespace RENRALIO.EC.Persistence
{
    public class RepositoryStandardClassesHelper
    {
        public const string SCHEMA_NAME_STANDARD_CUSTOM_ATTRIBUTES = "RENRALIO_Standard_CustomAttributes";
        /// <summary>
        /// Class name of the schema-level custom attribute that RepositoryStandardClassesCache
        /// searches for when resolving the standard classes.
        /// </summary>
        public const string CUSTOM_ATTRIBUTE_STANDARD_CLASSES = "IdentificationOfStandardClasses";
        private const string CUSTOM_ATTRIBUTE_RELATES_TO_EXTENDED_PROPERTY_OBJECT = "RelatesToExtendedPropertyObject";
        // ------------- public methods ------------
#region RepositoryCCFWork
        public static ICCFWork RepositoryCCFWork(RepositoryConnection connection)
        {
            // Each accessor passes the connection to GetInstance, which throws for a null
            // connection before any lookup.
            return RepositoryStandardClassesCache.GetInstance(connection).RepositoryCCFWork;
        }
#endregion
#region FolderClass
        public static ICCLan FolderClass(RepositoryConnection connection)
        {
            return RepositoryStandardClassesCache.GetInstance(connection).FolderClass;
        }
#endregion
#region ProjectClass
        public static ICCLan ProjectClass(RepositoryConnection connection)
        {
            return RepositoryStandardClassesCache.GetInstance(connection).ProjectClass;
        }
#endregion
#region DocumentClass
        public static ICCLan DocumentClass(RepositoryConnection connection)
        {
            return RepositoryStandardClassesCache.GetInstance(connection).DocumentClass;
        }
#endregion
#region DocumentParentRelationshipClass
        public static ICCLRelationshipClass DocumentParentRelationshipClass(RepositoryConnection connection)
        {
            return RepositoryStandardClassesCache.GetInstance(connection).DocumentParentRelationshipClass;
        }
#endregion
#region ProjectParentRelationshipClass
        public static ICCLRelationshipClass ProjectParentRelationshipClass(RepositoryConnection connection)
        {
            return RepositoryStandardClassesCache.GetInstance(connection).ProjectParentRelationshipClass;
        }
#endregion
#region FolderParentRelationshipClass
        public static ICCLRelationshipClass FolderParentRelationshipClass(RepositoryConnection connection)
        {
            return RepositoryStandardClassesCache.GetInstance(connection).FolderParentRelationshipClass;
        }
#endregion

#region Convinience methods
        /// <summary>
        /// True only when the cached document base class resolved to a non-null class. A repository
        /// whose schemas lack the standard-classes attribute, or whose attribute names no document
        /// class, reports false. SupportsFolders and SupportsProjects below follow the same rule
        /// for their classes.
        /// </summary>
        public static bool SupportsDocuments(RepositoryConnection connection)
        {
            if (RepositoryStandardClassesCache.GetInstance(connection).DocumentClass == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        public static bool SupportsFolders(RepositoryConnection connection)
        {
            if (RepositoryStandardClassesCache.GetInstance(connection).FolderClass == null)
            {
                return false;
            }
            else
            {
                return true;
            }

        }
        public static bool SupportsProjects(RepositoryConnection connection)
        {
            if (RepositoryStandardClassesCache.GetInstance(connection).ProjectClass == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
#endregion

#region Extended Property Helpers

        /// <summary>
        /// For each marked relationship class, checks whether pfdCCLan is supported by the source
        /// or the target constraint, and adds one specifier per class on the opposite end. Example:
        /// if R has source {F} and target {A, B} and pfdCCLan is F, the result holds (R, Forward,
        /// A) and (R, Forward, B). With no match the result is an empty list, not null.
        /// </summary>
        public static IEnumerable<QueryRelatedClassSpecifier> GetExtendedPropertiesRelationships(RepositoryConnection connection, ICCLan pfdCCLan)
        {
            List<QueryRelatedClassSpecifier> aList = new List<QueryRelatedClassSpecifier>();
            PersistenceService service = PersistenceServiceFactory.GetService();
            string[] schemaNames = service.GetSchemaFullNames(connection);
            object serviceContext = service.GetSchemaContext(connection);

            // Each located schema contributes its own relationship classes, and schemas that
            // cannot be located are skipped.
            foreach (string schemaName in schemaNames)
            {
                ICCFWork schema = CCLObj.CCLObj.LocateSchema(schemaName, SchemaMatchType.LatestReadCompatible, null, serviceContext);
                if (null != schema)
                {
                    foreach (ICCLRelationshipClass rClass in schema.GetRelationshipClasses())
                    {
                        if (IsExtendedPropertyRelationship(rClass))
                        {
                            // Either is only a starting value; every specifier actually added
                            // carries Forward or Backward.
                            RelatedInstanceDirection otherDirection = RelatedInstanceDirection.Either; 
                            ICCLan contentClass = null;
                            // Source is tested first. A relationship whose two ends both support
                            // pfdCCLan therefore yields only Forward specifiers for its target
                            // classes.
                            if (rClass.Source.SupportsClass(pfdCCLan))
                            {
                                otherDirection = RelatedInstanceDirection.Forward;
                                foreach (ICCLRelationshipConstraintClass relClass in rClass.Target.GetClasses())
                                {
                                    contentClass = relClass.Class;
                                    QueryRelatedClassSpecifier specifier = new QueryRelatedClassSpecifier(rClass, 
                                                                                                        otherDirection,
                                                                                                        contentClass);
                                    aList.Add(specifier);
                                }
                            }
                            else if (rClass.Target.SupportsClass(pfdCCLan))
                            {
                                otherDirection = RelatedInstanceDirection.Backward;
                                foreach (ICCLRelationshipConstraintClass relClass in rClass.Source.GetClasses())
                                {
                                    contentClass = relClass.Class;
                                    QueryRelatedClassSpecifier specifier = new QueryRelatedClassSpecifier(rClass, 
                                                                                                        otherDirection,
                                                                                                        contentClass);
                                    aList.Add(specifier);
                                }
                            }
                        }
                    }

                }

            }


            return aList;
        }

        /// <summary>
        /// True as soon as any custom attribute on the class has the class name
        /// RelatesToExtendedPropertyObject. False when none does or when GetCustomAttributes
        /// returns null. Any ICCLan is accepted, though the caller here passes relationship
        /// classes.
        /// </summary>
        public static bool IsExtendedPropertyRelationship(ICCLan relationshipClass)
        {
            CCLInstance[] customAttributes = relationshipClass.GetCustomAttributes();
            if (null != customAttributes)
            {
                foreach (CCLInstance customAttribute in customAttributes)
                {
                    if (customAttribute.ClassDefinition.Name == CUSTOM_ATTRIBUTE_RELATES_TO_EXTENDED_PROPERTY_OBJECT)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


#endregion


#region Static methods
#region ClearCache
        /// <summary>
        /// Removes the cached standard classes from the connection, so the next accessor call
        /// rebuilds them from the connection's schemas.
        /// </summary>
        public static void ClearCache(RepositoryConnection connection)
        {
            RepositoryStandardClassesCache.RemoveFrom(connection);
        }
#endregion
#endregion
    }
}
