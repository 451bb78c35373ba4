/*
 * Builds and edits ECQuery objects: it resolves search classes from class names, schemas or
 * ECKeys, then adds where criteria, select clauses over related classes, polymorphic flags and
 * sorting. Accessor strings are parsed into RelatedClassSpecifier paths, and those paths are
 * walked down the SelectClause tree, reusing a matching RelatedInstanceSelectCriteria node where
 * one exists and creating the rest. The SelectAllRelatedInstances family recurses over a schema's
 * relationship classes with a depth budget, a shared stack that stops cycles, and a per-schema
 * cache of selectable classes read from the persistence service. String filters are split on '&',
 * '|', '-' and parentheses into nested WhereCriteria of LIKE, NOTLIKE or EQ expressions. Results
 * whose provider cannot sort are sorted in memory and replace the caller's QueryResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Logging;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using RENRALIO.FilterExpressions;
using static RENRALIO.CCLObj.CCLObjException;
using RENRALIO.CCLObj.Standards;
using RENRALIO.Logging;

namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>
    /// Query Helper class used to make creating queries easier
    /// </summary>
    public static class QueryHelper
    {
        #region Static Logger

        /// <summary>
        /// Shared by every method here; the related-instance walks write trace lines through it,
        /// indented four spaces per recursion level.
        /// </summary>
        private static readonly ILogger s_log = LoggerManager.CreateLogger(typeof(QueryHelper).FullName);

        #endregion

        #region CreateQuery

        /// <summary>
        /// Creates query against multiple CCLasses
        /// The query only returns SearchClasses in the order supplied
        /// The query is not polymorphic, returning only direct class instances
        /// </summary>
        /// <param name="schema">CCFWork constraining the search to a single schema context</param>
        /// <param name="searchClassNames">Full names (CCLName::ClassName) of the Search CCLasses.  A single name can be supplied</param>
        public static ECQuery CreateQuery(ICCFWork schema, params string[] searchClassNames)
        {
            // Passes a null schema context and leaves SelectAllProperties false, so a caller must
            // select properties separately.
            return CreateQuery(schema, null, false, searchClassNames);
        }

        /// <summary>
        /// Creates polymorphic query against multiple CCLasses
        /// The query only returns SearchClasses in the order supplied
        /// </summary>
        /// <param name="schema">CCFWork constraining the search to a single schema context</param>
        /// <param name="isPolymorphic">True if the query classes are to be treated polymorphically</param>
        /// <param name="searchClassNames">Full names (CCLName::ClassName) of the Search CCLasses.  A single name can be supplied</param>
        public static ECQuery CreateQuery(ICCFWork schema, bool isPolymorphic, params string[] searchClassNames)
        {
            // Builds the query through the names-only overload first, then overwrites the
            // polymorphic flag on every search class that was created.
            ECQuery retQuery = CreateQuery(schema, searchClassNames);
            SetPolymorphic(retQuery, isPolymorphic);

            return retQuery;
        }

        /// <summary>
        /// Creates polymorphic\non-polymorphic query against multiple CCLasses
        /// The query only returns SearchClasses in the order supplied
        /// </summary>
        /// <param name="schema">CCFWork constraining the search to a single schema context</param>
        /// <param name="isPolymorphic">True if the query classes are to be treated polymorphically</param>
        /// <param name="selectAllProperties">If true all properties will be selected. If false, no property values will be returned</param>
        /// <param name="searchClassNames">Full names (CCLName::ClassName) of the Search CCLasses.  A single name can be supplied</param>
        public static ECQuery CreateQuery(ICCFWork schema, bool isPolymorphic, bool selectAllProperties, params string[] searchClassNames)
        {
            // Same two-step build as the overload above, except SelectAllProperties is set by the
            // builder before the polymorphic flag is applied.
            ECQuery retQuery = CreateQuery(schema, null, selectAllProperties, searchClassNames);
            SetPolymorphic(retQuery, isPolymorphic);

            return retQuery;
        }

        /// <summary>
        /// Create query for searching for multiple classes
        /// </summary>
        /// <param name="schema">CCFWork constraining the search to a single schema context</param>
        /// <param name="FullClassNames">CCLName::ClassName for the searched for classes</param>
        public static ECQuery CreateQuery(ICCFWork schema, object schemaContext, params string[] FullClassNames)
        {
            // Delegates with SelectAllProperties false; schemaContext is handed to class
            // resolution unchanged, and other overloads pass null for it.
            return CreateQuery(schema, schemaContext, false, FullClassNames);
        }

        /// <summary>
        /// Create query for searching for multiple classes
        /// </summary>
        /// <param name="schema">CCFWork constraining the search to a single schema context</param>
        /// <param name="FullClassNames">CCLName::ClassName for the searched for classes</param>
        public static ECQuery CreateQuery(ICCFWork schema, object schemaContext, bool selectAllProperties, params string[] FullClassNames)
        {
            // Both checks run before any name is resolved; calling with no names at all yields an
            // empty params array, which is rejected like a null one.
            if (schema == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("schema"));
            }

            if (FullClassNames == null || FullClassNames.Length == 0)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("FullClassNames"));
            }

            List<ICCLan> searchClasses = new List<ICCLan>();

            foreach (string className in FullClassNames)
            {
                // Each name is resolved against the given schema and context in the order
                // supplied, and the list handed to ECQuery keeps that order.
                var searchClass = CCLObj.CCLObj.ResolveClass(className, schemaContext, schema);
                searchClasses.Add(searchClass);
            }

            // The nested object initializer assigns into the SelectClause the new ECQuery already
            // holds instead of replacing it, so only its SelectAllProperties flag changes.
            return new ECQuery(searchClasses) { SelectClause = { SelectAllProperties  = selectAllProperties} };
        }

        /// <summary>
        /// Creates query against multiple CCLasses using supplied ECKeys
        /// All properties are returned 
        /// </summary>
        /// <param name="schema">CCFWork constraining the search to a single schema context</param>
        public static ECQuery CreateQuery(IList<ECKey> keys, ICCFWork schema)
        {
            // Key-based queries default to selecting all properties, unlike the name-based
            // overloads, which default to none.
            return CreateQuery(keys, schema, true);
        }

        /// <summary>
        /// Creates query against multiple CCLasses using supplied ECKeys
        /// </summary>
        /// <param name="schema">CCFWork constraining the search to a single schema context</param>
        public static ECQuery CreateQuery(IList<ECKey> keys, ICCFWork schema, bool selectAllProperties)
        {
            if (keys == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("keys", "Cannot be null"));
            }

            // An empty list is rejected here because the class name for the whole query is taken
            // from the first key.
            if (keys.Count < 1)
            {
                throw ThrowingPolicy.Apply(new ArgumentOutOfRangeException("keys", "keys.Count should be >=0"));
            }

            // all keys must be of the same class

            string className = keys[0].ClassName;

            // Only the first key's class is looked up; the loop below then requires every other
            // key to carry exactly the same class name, while schema names are not compared.
            ICCLan searchClass = schema.GetClass(className);

            if (searchClass == null)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("CCLan " + className + " was not found in the supplied CCFWork"));
            }

            // Collects instance ids in key order while checking classes. Example: two keys for
            // class A with ids 1 and 2 give ids [1, 2]; a third key for class B would throw a
            // ProgrammerException naming key[2].
            int keyCount = keys.Count;
            string[] ids = new string[keyCount];

            for (int i = 0; i < keyCount; i++)
            {
                if (className != keys[i].ClassName)
                {
                    throw ThrowingPolicy.Apply(new ProgrammerException("key[" + i + "] is has ClassName '" + keys[i].ClassName + "' where ClassName '" + className + "' was expected"));
                }

                ids[i] = keys[i].InstanceId;
            }

            // The query is rebuilt from the class name through the name-resolving overload with a
            // null schema context; the ICCLan found above only serves as an existence check.
            ECQuery retQuery = CreateQuery(schema, new[] { className });
            // The instance id expression limits results to the collected ids, and the select flag
            // is set last so it overrides the builder's default.
            retQuery.WhereClause.Add(new CCLInstanceIdExpression(ids));
            retQuery.SelectClause.SelectAllProperties = selectAllProperties;
            return retQuery;
        }

        /// <summary>
        /// Creates query against multiple CCLasses
        /// This method does not take a schema parameter so the searching CCF Works
        /// are found via the ECKeys CCLName value
        /// </summary>
        /// <param name="schemaContext">Context for querying Schema</param>
        static public ECQuery CreateQuery(object schemaContext, params ECKey[] keys)
        {
            // Defaults to SelectAllProperties false, unlike the schema-taking ECKey overload.
            return CreateQuery(schemaContext, false, keys);
        }

        /// <summary>
        /// Creates query against multiple CCLasses
        /// This method does not take a schema parameter so the searching CCF Works
        /// are found via the ECKeys CCLName value
        /// </summary>
        /// <param name="schemaContext">Context for querying Schema</param>
        /// <param name="selectAllProperties">All properties of the selected class are returned</param>
        static public ECQuery CreateQuery(object schemaContext, bool selectAllProperties, params ECKey[] keys)
        {
            if (keys == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("keys", "Cannot be null"));
            }

            // Stays null when keys is an empty array, in which case no query is built and null is
            // returned.
            ECQuery query = null;

            foreach (ECKey k in keys)
            {
                // Each key finds its own schema from its CCLName with an exact major/minor version
                // match, so keys from different schemas each resolve to their own schema.
                ICCFWork schema = CCLObj.CCLObj.LocateSchema(k.CCLName, SchemaMatchType.Exact_MajorMinor, null, schemaContext);

                if (schema == null)
                {
                    throw ThrowingPolicy.Apply(new ProgrammerException("ECKey " + k + " does not contain valid schema"));
                }

                ICCLan ccLan = schema.GetClass(k.ClassName);

                if (ccLan == null)
                {
                    throw ThrowingPolicy.Apply(new ProgrammerException("CCLan " + k.ClassName + " was not found in the supplied CCFWork"));
                }

                // The first key's class seeds the query; later keys add their class only when the
                // query does not already contain it. Example: three keys for class A and one for
                // class B give two search classes, A then B.
                if (query == null)
                {
                    query = new ECQuery(new[] { ccLan });
                }
                else
                {
                    // skip duplicate search classes
                    if (!query.ContainsSearchClass(ccLan))
                        query.AddSearchClass(ccLan);
                }
            }

            if (query != null)
            {
                // One ECKeyExpression holding every key, repeated keys included, is added after
                // all search classes are known.
                query.WhereClause.Add(new ECKeyExpression(keys));
                query.SelectClause.SelectAllProperties = selectAllProperties;
            }

            return query;
        }

        /// <summary>
        /// Creates query against the CCLan for the specified ICCLInstance
        /// </summary>
        public static ECQuery CreateQueryForInstanceId(ICCLInstance instance)
        {
            // Defaults to selecting no properties.
            return CreateQueryForInstanceId(instance, false);
        }

        /// <summary>
        /// Creates query against the CCLan for the specified ICCLInstance
        /// </summary>
        /// <param name="selectAllProperties">All properties of the selected class are returned</param>
        public static ECQuery CreateQueryForInstanceId(ICCLInstance instance, bool selectAllProperties)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            // Delegates with the instance's class definition and id, so the query has that single
            // class and a single id.
            return CreateQueryForInstanceId(instance.ClassDefinition, instance.InstanceId, selectAllProperties);
        }

        /// <summary>
        /// Creates query against the CCLan for the specified ECClassInstance
        /// </summary>
        public static ECQuery CreateQueryForInstanceId(ICCLan ccLan, string instanceId, bool selectAllProperties)
        {
            // Builds the query straight from the ICCLan, skipping name resolution, and restricts
            // it to the one instance id.
            var retQuery = new ECQuery(new[] { ccLan });
            retQuery.WhereClause.Add(new CCLInstanceIdExpression(new[] { instanceId }));
            retQuery.SelectClause.SelectAllProperties = selectAllProperties;
            return retQuery;
        }

        #endregion

        #region Select Related Properties

        /// <summary>
        /// Returns the matching RelatedInstanceSelectCriteria for the specified relatedClassSpecifier, null if not found
        /// </summary>
        /// <remarks>Can return any sub classes or base classes that implement the specified relationship</remarks>
        public static RelatedInstanceSelectCriteria FindRelatedSelectCriteria(List<RelatedInstanceSelectCriteria> relatedSelectCriteria, RelatedClassSpecifier specifier)
        {
            if (relatedSelectCriteria == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedSelectCriteria"));
            }

            if (specifier == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("specifier"));
            }

            // Linear search returning the first entry that matches. Matching compares schema
            // names, class names and direction rather than object identity, so specifiers built
            // separately for the same relationship still find each other.
            foreach (RelatedInstanceSelectCriteria relatedCriteria in relatedSelectCriteria)
            {
                RelatedClassSpecifier match = relatedCriteria.RelatedClassSpecifier;

                /* Cannot use Equals method because we need Relationships to be inherited as well */
                if (match.RelationshipClass.Schema.Name == specifier.RelationshipClass.Schema.Name &&
                    match.RelationshipClass.Name == specifier.RelationshipClass.Name &&
                    match.RelatedDirection == specifier.RelatedDirection &&
                    match.RelatedClass.Schema.Name == specifier.RelatedClass.Schema.Name &&
                    match.RelatedClass.Name == specifier.RelatedClass.Name)
                {
                    return relatedCriteria;
                }
            }

            return null;
        }


        /// <summary>
        /// Walks specifierPath down from selectClause, reusing each level's matching related
        /// criteria until one is missing, then creates that level and every deeper one; the
        /// property is added to the deepest level reached, or to selectClause itself when the path
        /// is empty. Adding a property clears SelectAllProperties at that level, so the level
        /// switches from all properties to an explicit list.
        /// </summary>
        private static void AddPropertyToSelectClause(SelectCriteria selectClause, List<RelatedClassSpecifier> specifierPath, IECProperty property)
        {
            if (selectClause == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("selectClause"));
            }

            SelectCriteria currentCriteria = selectClause;

            // Once a level is missing, findExisting stays false for the rest of the path, since a
            // freshly created node has no children that could match.
            bool findExisting = true;
            // Traverse related classes
            foreach (RelatedClassSpecifier specifier in specifierPath)
            {
                // add related criteria if I need to
                if (findExisting)
                {
                    RelatedInstanceSelectCriteria relatedCriteria = FindRelatedSelectCriteria(currentCriteria.SelectedRelatedInstances, specifier);

                    if (relatedCriteria == null)
                    {
                        findExisting = false;
                    }
                    else
                    {
                        currentCriteria = relatedCriteria;
                    }
                }

                if (!findExisting)
                {
                    RelatedInstanceSelectCriteria newSelectCriteria = new RelatedInstanceSelectCriteria(
                        new QueryRelatedClassSpecifier(
                        specifier.RelationshipClass,
                        specifier.RelatedDirection,
                        specifier.RelatedClass),
                        false);
                    currentCriteria.SelectedRelatedInstances.Add(newSelectCriteria);
                    currentCriteria = newSelectCriteria;
                }
            }

            // Selecting one property turns this level from select-all into an explicit property
            // list.
            if (currentCriteria.SelectAllProperties)
            {
                currentCriteria.SelectAllProperties = false;
            }

            currentCriteria.SelectedProperties.Add(property);
        }

        /// <summary>
        /// Find related class
        /// </summary>
        /// <remarks>Only supports drilling in one direction only</remarks>
        private static void GetAddPropertyToSelectCriteria(ICCLan contextClass, SelectCriteria selectClause, object schemaContext, string propertyAccessor)
        {
            // The accessor is parsed relative to contextClass into a relationship path and a
            // property; an empty path puts the property straight on selectClause, and an
            // unresolved property throws PropertyNotFound before the select tree is changed.
            List<RelatedClassSpecifier> specifierPath = null;
            IECProperty property = null;

            CCLRelationshipUtility.ParseRelatedPropertyAccessor(propertyAccessor, contextClass, schemaContext, out specifierPath, out property);

            if (property == null)
            {
                throw ThrowingPolicy.Apply(new PropertyNotFound(propertyAccessor));
            }

            AddPropertyToSelectClause(selectClause, specifierPath, property);
        }


        #endregion

        #region SetPolymorphic

        /// <summary>
        /// Sets the polymorphic flag of all search classes in the query
        /// </summary>
        public static void SetPolymorphic(ECQuery query, bool isPolymorphic)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            // Overwrites the flag on every search class, including any set earlier through the
            // per-class overload.
            foreach (SearchClass searchClass in query.SearchClasses)
            {
                searchClass.IsPolymorphic = isPolymorphic;
            }
        }

        /// <summary>
        /// Sets the polymorphic flag of the search classes matching the specified classes
        /// </summary>
        public static void SetPolymorphic(ECQuery query, bool isPolymorphic, params ICCLan[] classes)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (classes == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("classes"));
            }

            // For each class, only the first search class that SearchClass.Equals accepts gets the
            // flag; classes not in the query are passed over without error.
            foreach (ICCLan ccLan in classes)
            {
                foreach (SearchClass searchClass in query.SearchClasses)
                {
                    if (searchClass.Equals(ccLan))
                    {
                        searchClass.IsPolymorphic = isPolymorphic;
                        break;
                    }
                }
            }
        }

        #endregion

        #region SelectProperties

        /// <summary>
        /// Add Property to be selectss in the specified propertyAccessors
        /// </summary>
        public static void SelectProperties(ECQuery query, params string[] propertyAccessors)
        {
            // Delegates with a null schema context.
            SelectProperties(query, null, propertyAccessors);
        }

        /// <summary>
        /// Add Property to be selectss in the specified propertyAccessors
        /// </summary>
        public static void SelectProperties(ECQuery query, object schemaContext, params string[] propertyAccessors)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (propertyAccessors == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyAccessors"));
            }

            List<RelatedClassSpecifier> specifierPath;
            IECProperty property;

            // Each accessor is parsed against the first search class only, with the other search
            // classes checked afterwards; accessors are applied one at a time, so one that throws
            // leaves the earlier ones in the select clause.
            foreach (string propertyAccessor in propertyAccessors)
            {
                CCLRelationshipUtility.ParseRelatedPropertyAccessor(propertyAccessor, query.SearchClasses[0].Class, schemaContext, out specifierPath, out property);

                if (property == null)
                {
                    throw ThrowingPolicy.Apply(new PropertyNotFound(propertyAccessor));
                }

                // An empty path means a property of the search classes themselves; it must pass
                // CCLanHelper.Contains over all query classes, otherwise PropertyNotFound is
                // thrown even though the first class resolved it.
                if (specifierPath.Count == 0)
                {
                    // Select properties from single class
                    if (!CCLanHelper.Contains(query.Classes, property))
                    {
                        throw ThrowingPolicy.Apply(new PropertyNotFound(propertyAccessor));
                    }

                    AddPropertyToSelectClause(query.SelectClause, specifierPath, property);
                }
                else
                {
                    // Select related class properties
                    if (!CCLanHelper.IsRelationshipClassCommon(query.Classes, specifierPath[0]))
                    {
                        throw ThrowingPolicy.Apply(new ProgrammerException("RelationshipClasses must be common to all SearchClasses"));
                    }

                    AddPropertyToSelectClause(query.SelectClause, specifierPath, property);
                }
            }
        }

        #endregion 

        #region SelectRelatedProperties

        /// <summary>
        /// Add related properties to be selected
        /// </summary>
        /// <param name="relatedClassAccessor">[RelationshipClass]:[0/1]:[RelatedClass]</param>
        public static void SelectRelatedProperties(ECQuery query, string relatedClassAccessor, params string[] propertyAccessors)
        {
            // Delegates with a null schema context.
            SelectRelatedProperties(query, null, relatedClassAccessor, propertyAccessors);
        }

        /// <summary>
        /// Construct RelatedCriteria objects
        /// </summary>
        /// <param name="classContext">Class whose context is being drilled into</param>
        /// <param name="currentCriteria">Current select criteria, should be passed in as fresh query.SelectClause instance</param>
        private static void ConstructRelatedSelectCriteria(RelatedClassSpecifier specifier, out ICCLan classContext, ref SelectCriteria currentCriteria)
        {
            // Wraps a single specifier in a one-element path; the recursive walkers add one
            // relationship level at a time through this.
            ConstructRelatedSelectCriteria(new List<RelatedClassSpecifier>(1) { specifier }, out classContext, ref currentCriteria);
        }

        /// <summary>
        /// Same find-or-create walk as AddPropertyToSelectClause, but it also moves currentCriteria
        /// to the deepest level and reports that level's related class in classContext; for an
        /// empty path classContext stays null and currentCriteria is unchanged. Example: path Rel1
        /// then Rel2 where only Rel1 exists under the root reuses Rel1, creates Rel2 beneath it,
        /// and sets classContext to Rel2's related class.
        /// </summary>
        private static void ConstructRelatedSelectCriteria(List<RelatedClassSpecifier> specifierPath, out ICCLan classContext, ref SelectCriteria currentCriteria)
        {
            bool findExisting = true;
            classContext = null;

            // Traverse related classes
            foreach (RelatedClassSpecifier specifier in specifierPath)
            {
                // add related criteria if I need to
                if (findExisting)
                {
                    RelatedInstanceSelectCriteria cr = FindRelatedSelectCriteria(currentCriteria.SelectedRelatedInstances, specifier);

                    if (cr == null)
                    {
                        findExisting = false;
                    }
                    else
                    {
                        classContext = cr.RelatedClassSpecifier.RelatedClass;
                        currentCriteria = cr;
                    }
                }

                if (!findExisting)
                {
                    RelatedInstanceSelectCriteria newSelectCriteria = new RelatedInstanceSelectCriteria(
                        new QueryRelatedClassSpecifier(
                        specifier.RelationshipClass,
                        specifier.RelatedDirection,
                        specifier.RelatedClass),
                        false);
                    currentCriteria.SelectedRelatedInstances.Add(newSelectCriteria);
                    currentCriteria = newSelectCriteria;
                    classContext = newSelectCriteria.RelatedClassSpecifier.RelatedClass;
                }
            }
        }

        /// <summary>
        /// Splits a related class accessor into its relationship class, direction and related class
        /// </summary>
        /// <param name="relatedClassAccessor">[RelationshipClass]:[0/1]:[RelatedClass]</param>
        private static void ParseRelatedClassAccessorString(string relatedClassAccessor, out string relationshipClass, out RelatedInstanceDirection relationshipDirection, out string relatedClass)
        {
            string accessor = relatedClassAccessor;
            relationshipClass = "";
            relatedClass = "";

            // Everything from the first '.' on is dropped, so a trailing property accessor is
            // ignored. Example: "A:0:B.Name" leaves "A:0:B", which gives relationship class "A",
            // direction Forward and related class "B"; with ":1:" the direction would be Backward.
            int dotIndex = relatedClassAccessor.IndexOf(".", StringComparison.Ordinal);

            if (dotIndex > -1)
            {
                accessor = relatedClassAccessor.Substring(0, dotIndex);
            }

            int directionIndex = accessor.IndexOf(":0:", StringComparison.Ordinal);

            // ":0:" is searched first, so it wins when both markers occur; a marker at position 0
            // is not accepted, and ArgumentError is thrown when neither marker is found after at
            // least one character.
            if (directionIndex > 0)
            {
                relationshipDirection = RelatedInstanceDirection.Forward;
            }
            else
            {
                directionIndex = accessor.IndexOf(":1:", StringComparison.Ordinal);

                if (directionIndex > 0)
                {
                    relationshipDirection = RelatedInstanceDirection.Backward;
                }
                else
                {
                    throw new ArgumentError("InvalidRelationshipAccessorExceptionMessage", relatedClassAccessor);
                }
            }

            relationshipClass = accessor.Substring(0, directionIndex);
            // The related class is whatever follows the three-character marker.
            relatedClass = accessor.Substring(directionIndex + 3);
        }

        /// <summary>
        /// Returns the schema with the specified name or the first schema containing the specified class
        /// </summary>
        private static ICCFWork FindSchemaInQuery(IList<ICCFWork> schemas, string schemaName, string className)
        {
            if (className == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("className"));
            }

            // Schemas are tried in list order and the first that either has the requested name or
            // defines the class is returned, so an earlier schema containing the class wins over a
            // later one whose name matches.
            foreach (ICCFWork schema in schemas)
            {
                if (schemaName != null && schema.Name == schemaName)
                {
                    return schema;
                }

                if (schema.GetClass(className) != null)
                {
                    return schema;
                }
            }

            return null;
        }

        /// <summary>
        /// Splits both full names into class and schema parts and resolves each to a schema from
        /// the given list on its own; either output stays null when no schema in the list fits.
        /// </summary>
        private static void GetRelatedClassSpecifierSchemas(IList<ICCFWork> schemas, string fullRelationshipClassName, string fullRelatedClassName, out ICCFWork relationshipSchema, out ICCFWork relatedClassSchema)
        {
            relationshipSchema = null;
            relatedClassSchema = null;

            string relationshipClassName;
            string relatedClassName;
            string relationshipSchemaName;
            CCLObj.CCLObj.ParseClassName(out relationshipClassName, out relationshipSchemaName, fullRelationshipClassName);

            string relatedSchemaName;
            CCLObj.CCLObj.ParseClassName(out relatedClassName, out relatedSchemaName, fullRelatedClassName);

            relationshipSchema = FindSchemaInQuery(schemas, relationshipSchemaName, relationshipClassName);
            relatedClassSchema = FindSchemaInQuery(schemas, relatedSchemaName, relatedClassName);
        }

        /// <summary>
        /// Parses the accessor only for its two class names; the parsed direction is not used.
        /// </summary>
        private static void GetRelatedClassSpecifierSchemas(IList<ICCFWork> schemas, string relatedClassAccessor, out ICCFWork relationshipSchema, out ICCFWork relatedClassSchema)
        {
            relationshipSchema = null;
            relatedClassSchema = null;

            RelatedInstanceDirection direction;
            string relationshipClass;
            string relatedClass;
            ParseRelatedClassAccessorString(relatedClassAccessor, out relationshipClass, out direction, out relatedClass);

            GetRelatedClassSpecifierSchemas(schemas, relationshipClass, relatedClass, out relationshipSchema, out relatedClassSchema);
        }

        /// <summary>
        /// Add related properties to be selected
        /// </summary>
        /// <param name="relatedClassAccessor">[RelationshipClass]:[0/1]:[RelatedClass]</param>
        public static void SelectRelatedProperties(ECQuery query, object schemaContext, string relatedClassAccessor, params string[] propertyAccessors)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (query.SearchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query", "query.SearchClasses can not be null"));
            }

            if (propertyAccessors == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyAccessors"));
            }

            ICCFWork foundSchema = null;

            // Schemas of every search class and of all their base classes, distinct and in order
            // of first appearance, so the first entry is the first search class's own schema.
            IList<ICCFWork> schemaNames = GetSearchClassSchemas(query);

            // With a single search class its own schema is used; otherwise the schema is picked
            // from the accessor's class names, preferring the relationship class's schema and
            // falling back to the related class's.
            if (query.SearchClasses.Count == 1)
            {
                foundSchema = schemaNames[0];
            }
            else
            {
                ICCFWork relationshipSchema;
                ICCFWork relatedClassSchema;
                GetRelatedClassSpecifierSchemas(schemaNames,
                    relatedClassAccessor,
                    out relationshipSchema, out relatedClassSchema);

                if (relationshipSchema != null)
                {
                    foundSchema = relationshipSchema;
                }
                else
                {
                    foundSchema = relatedClassSchema;
                }
            }

            if (foundSchema == null)
            {
                throw ThrowingPolicy.Apply(new SchemaNotFound("RelatedClassAccessorString does not contain schema definition"));
            }

            List<RelatedClassSpecifier> specifierPath;
            // The accessor is resolved in the chosen schema into a path of relationship steps,
            // where specifierPath[0] is the step leaving the search classes.
            CCLRelationshipUtility.ParseRelatedClassAccessor(relatedClassAccessor, foundSchema, schemaContext, out specifierPath);


            if (!CCLanHelper.IsRelationshipClassCommon(query.Classes, specifierPath[0]))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("RelationshipClasses must be common to all SearchClasses"));
            }

            ICCLan finalClassContext;
            SelectCriteria currentCriteria = query.SelectClause;
            // currentCriteria starts at the root select clause and ends at the deepest related
            // level; finalClassContext is that level's related class, against which each property
            // accessor below is resolved.
            ConstructRelatedSelectCriteria(specifierPath, out finalClassContext, ref currentCriteria);

            foreach (string propertyAccessor in propertyAccessors)
            {
                GetAddPropertyToSelectCriteria(finalClassContext, currentCriteria, schemaContext, propertyAccessor);
            }
        }

        public static void SelectRelatedProperties(ECQuery query,
            string relationshipClass,
            RelatedInstanceDirection relationshipDirection,
            string relatedClass,
            params string[] propertyAccessors)
        {
            // Delegates with a null schema context.
            SelectRelatedProperties(query, null, relationshipClass, relationshipDirection, relatedClass, propertyAccessors);
        }

        /// <summary>
        /// Add related properties to be selected
        /// </summary>
        /// <param name="relationshipClass">CCLName::ClassName</param>
        /// <param name="relatedClass">CCLName::ClassName</param>
        public static void SelectRelatedProperties(ECQuery query,
            object schemaContext,
            string relationshipClass,
            RelatedInstanceDirection relationshipDirection,
            string relatedClass,
            params string[] propertyAccessors)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (query.SearchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query", "query.SearchClasses can not be null"));
            }

            if (relationshipClass == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relationshipClass"));
            }

            if (relatedClass == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedClass"));
            }

            if (propertyAccessors == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyAccessors"));
            }

            ICCFWork foundSchema = null;

            IList<ICCFWork> schemaNames = GetSearchClassSchemas(query);

            // Same schema choice as the accessor overload, but taken from the two class-name
            // strings directly.
            if (query.SearchClasses.Count == 1)
            {
                foundSchema = schemaNames[0];
            }
            else
            {
                ICCFWork relationshipSchema;
                ICCFWork relatedClassSchema;
                GetRelatedClassSpecifierSchemas(schemaNames,
                    relationshipClass, relatedClass,
                    out relationshipSchema, out relatedClassSchema);

                if (relationshipSchema != null)
                {
                    foundSchema = relationshipSchema;
                }
                else
                {
                    foundSchema = relatedClassSchema;
                }
            }

            if (foundSchema == null)
            {
                throw ThrowingPolicy.Apply(new SchemaNotFound("RelatedClassAccessorString does not contain schema definition"));
            }

            QueryRelatedClassSpecifier specifier = new QueryRelatedClassSpecifier(foundSchema,
                schemaContext,
                relationshipClass,
                relationshipDirection,
                relatedClass);

            // The commonness check runs only with more than one search class, so with a single
            // class the relationship is not checked here.
            if (query.SearchClasses.Count > 1 && !CCLanHelper.IsRelationshipClassCommon(query.Classes, specifier))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("RelationshipClasses must be common to all SearchClasses"));
            }

            ICCLan finalClassContext;
            SelectCriteria currentCriteria;

            // Only the root's direct related criteria are searched, so this overload works on
            // exactly one level; an equivalent existing node is reused instead of being added
            // twice.
            RelatedInstanceSelectCriteria foundCriteria = FindRelatedSelectCriteria(query.SelectClause.SelectedRelatedInstances, specifier);

            if (foundCriteria != null)
            {
                finalClassContext = foundCriteria.RelatedClassSpecifier.RelatedClass;
                currentCriteria = foundCriteria;
            }
            else
            {
                RelatedInstanceSelectCriteria newSelectCriteria = new RelatedInstanceSelectCriteria(specifier, false);
                query.SelectClause.SelectedRelatedInstances.Add(newSelectCriteria);
                finalClassContext = newSelectCriteria.RelatedClassSpecifier.RelatedClass;
                currentCriteria = newSelectCriteria;
            }

            foreach (string propertyAccessor in propertyAccessors)
            {
                GetAddPropertyToSelectCriteria(finalClassContext, currentCriteria, schemaContext, propertyAccessor);
            }
        }

        /// <summary>
        /// Add related properties to be selected
        /// </summary>
        /// <param name="relatedClassAccessor">[RelationshipClass]:[0/1]:[RelatedClass]</param>
        public static void SelectRelatedProperties(ECQuery query, string relatedClassAccessor, bool selectAllProperties)
        {
            // Delegates with a null schema context.
            SelectRelatedProperties(query, null, relatedClassAccessor, selectAllProperties);
        }

        /// <summary>
        /// Add related properties to be selected
        /// </summary>
        /// <param name="relatedClassAccessor">[RelationshipClass]:[0/1]:[RelatedClass]</param>
        public static void SelectRelatedProperties(ECQuery query, object schemaContext, string relatedClassAccessor, bool selectAllProperties)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (query.SearchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query", "query.SearchClasses can not be null"));
            }

            if (relatedClassAccessor == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedClassAccessor"));
            }

            ICCFWork foundSchema = null;

            IList<ICCFWork> schemaNames = GetSearchClassSchemas(query);

            if (query.SearchClasses.Count == 1)
            {
                foundSchema = schemaNames[0];
            }
            else
            {
                ICCFWork relationshipSchema;
                ICCFWork relatedClassSchema;
                GetRelatedClassSpecifierSchemas(schemaNames,
                    relatedClassAccessor,
                    out relationshipSchema, out relatedClassSchema);

                if (relationshipSchema != null)
                {
                    foundSchema = relationshipSchema;
                }
                else
                {
                    foundSchema = relatedClassSchema;
                }
            }

            if (foundSchema == null)
            {
                throw ThrowingPolicy.Apply(new SchemaNotFound("RelatedClassAccessorString does not contain schema definition"));
            }

            List<RelatedClassSpecifier> specifierPath;
            CCLRelationshipUtility.ParseRelatedClassAccessor(relatedClassAccessor, foundSchema, schemaContext, out specifierPath);

            if (!CCLanHelper.IsRelationshipClassCommon(query.Classes, specifierPath[0]))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("RelationshipClasses must be common to all SearchClasses"));
            }

            ICCLan finalClassContext;
            SelectCriteria currentCriteria = query.SelectClause;
            ConstructRelatedSelectCriteria(specifierPath, out finalClassContext, ref currentCriteria);

            // Only the deepest level of the path gets the flag; intermediate levels the walk
            // created keep the value they were built with.
            currentCriteria.SelectAllProperties = selectAllProperties;
        }

        #endregion

        #region SelectAllRelatedInstances

        public static void SelectAllRelatedInstances(ECQuery query, bool selectAllProperties, int maxDepth)
        {
            // Defaults to removing the inverse JSpace criteria afterwards.
            SelectAllRelatedInstances(query, selectAllProperties, maxDepth, true);
        }

        public static void SelectAllRelatedInstances(ECQuery query, bool selectAllProperties, int maxDepth, bool removeInverseJSpaceRelatedCriteria)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (query.SearchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query", "query.SearchClasses can not be null"));
            }

            // Every schema reachable from the search classes and their bases is walked in turn
            // into the same select clause; each walk gets fresh recursion state, and the optional
            // inverse JSpace clean-up runs after each schema rather than once.
            IList<ICCFWork> schemaSet = GetSearchClassSchemas(query);

            foreach (ICCFWork schema in schemaSet)
            {
                SelectAllRelatedInstances(query, schema,
                    selectAllProperties,
                    maxDepth,
                    removeInverseJSpaceRelatedCriteria);
            }
        }

        /// <summary>
        /// Adds all relationships for a specific schema
        /// </summary>
        public static void SelectAllRelatedInstances(ECQuery query, ICCFWork schema, bool selectAllProperties, int maxDepth)
        {
            // Defaults to removing the inverse JSpace criteria afterwards.
            SelectAllRelatedInstances(query, schema,
                selectAllProperties,
                maxDepth,
                true);
        }

        /// <summary>
        /// Adds all relationships for a specific schema
        /// </summary>
        public static void SelectAllRelatedInstances(ECQuery query, ICCFWork schema, bool selectAllProperties, int maxDepth, bool removeInverseJSpaceRelatedCriteria)
        {
            // No relationship or related-class filters, direction 0 so both directions load, and
            // visibleOnly false.
            SelectAllRelatedInstances(query, null, null, 0, false, schema,
                selectAllProperties,
                maxDepth,
                removeInverseJSpaceRelatedCriteria);
        }

        /// <summary>
        /// Adds specific relationship
        /// </summary>
        public static void SelectAllRelatedInstances(ECQuery query,
            ICollection<ICCLRelationshipClass> relationshipClassesToSelect,
            ICollection<ICCLan> relatedClassesToSelect,
            int requiredDirection,
            bool visibleOnly,
            ICCFWork schema,
            bool selectAllProperties,
            int maxDepth,
            bool removeInverseJSpaceRelatedCriteria)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (query.SearchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query", "query.SearchClasses can not be null"));
            }

            // prevent reentrancy
            Stack<ICCLan> classStack = new Stack<ICCLan>();

            // One classStack is shared by all search classes; it is empty again after each walk
            // because every push in the recursion is matched by a pop. The connection passed down
            // is null, so no selectable-class filtering happens in this overload.
            foreach (SearchClass searchClass in query.SearchClasses)
            {
                SelectAllRelatedInstances(null,
                    relationshipClassesToSelect,
                    relatedClassesToSelect,
                    requiredDirection,
                    visibleOnly,
                    null,
                    searchClass.Class,
                    searchClass.IsPolymorphic,
                    query.SelectClause,
                    schema,
                    selectAllProperties,
                    maxDepth,
                    classStack,
                    String.Empty);
            }

            // The clean-up runs once, after every search class has been walked.
            if (removeInverseJSpaceRelatedCriteria)
            {
                RemoveInverseJSpaceRelatedCriteria(query);
            }
        }

        /// <summary>
        /// Adds all relationships
        /// </summary>
        public static void SelectAllRelatedInstances(ECQuery query, RepositoryConnection connection, bool selectAllProperties, int maxDepth)
        {
            // Defaults to removing the inverse JSpace criteria afterwards.
            SelectAllRelatedInstances(query, connection, selectAllProperties, maxDepth, true);
        }

        /// <summary>
        /// Adds all relationships
        /// </summary>
        public static void SelectAllRelatedInstances(ECQuery query, RepositoryConnection connection, bool selectAllProperties, int maxDepth, bool removeInverseJSpaceRelatedCriteria)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (query.SearchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query", "query.SearchClasses can not be null"));
            }

            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            IList<ICCFWork> schemaSet = GetSearchClassSchemas(query);

            foreach (ICCFWork schema in schemaSet)
            {
                // Each schema goes through the per-schema overload, which builds its own cycle
                // stack and selectable-class cache.
                SelectAllRelatedInstances(query, connection, schema, selectAllProperties, maxDepth, removeInverseJSpaceRelatedCriteria);
            }
        }

        /// <summary>
        /// Selects logical children instances, not visual related instances (ei jspace instances)
        /// </summary>
        public static void SelectLogicalChildInstances(ECQuery query, RepositoryConnection connection, bool selectAllProperties, int depth)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (query.SearchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query", "query.SearchClasses can not be null"));
            }

            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            IList<ICCFWork> schemaSet = GetSearchClassSchemas(query);

            foreach (ICCFWork schema in schemaSet)
            {
                // A fresh cycle stack and selectable-class cache are made for each schema and
                // shared by all search classes within it.
                Stack<ICCLan> classStack = new Stack<ICCLan>();
                Dictionary<ICCFWork, Dictionary<ICCLan, bool>> connectionSelectableClasses = new Dictionary<ICCFWork, Dictionary<ICCLan, bool>>();

                foreach (SearchClass searchClass in query.SearchClasses)
                {
                    SelectLogicalChildInstances(connection,
                        connectionSelectableClasses,
                        searchClass.Class,
                        searchClass.IsPolymorphic,
                        query.SelectClause,
                        schema,
                        selectAllProperties,
                        depth,
                        classStack,
                        String.Empty);
                }
            }

            // Unlike the other entry points, the inverse JSpace clean-up always runs here and runs
            // once, after all schemas.
            RemoveInverseJSpaceRelatedCriteria(query);
        }

        /// <summary>
        /// Selects logical children instances, not visual related instances (ei jspace instances
        /// </summary>
        private static void SelectLogicalChildInstances(RepositoryConnection connection,
            Dictionary<ICCFWork, Dictionary<ICCLan, bool>> connectionSelectableClasses,
            ICCLan ccLan, bool isPolymorphic,
            SelectCriteria selectCriteria,
            ICCFWork schema,
            bool selectAllProperties,
            int maxDepth,
            Stack<ICCLan> classStack,
            string padding)
        {
            // maxDepth 0 stops at once; a positive value is spent one per level, and a negative
            // value is never decremented, so the walk is then bounded only by the cycle checks.
            // Example: depth 1 adds the direct child relationships, and their recursive calls see
            // 0 and return.
            if (maxDepth == 0)
            {
                // we are done!
                return;
            }

            if (maxDepth > 0)
            {
                maxDepth--;
            }

            if (classStack.Count == 0)
            {
                // Only the outermost call logs, because the stack is empty only there.
                s_log.trace("Selecting all related instances for " + ccLan.Name + " to depth " + maxDepth);
            }

            // The class is pushed for the length of the recursion and popped after it, so a
            // circular relationship ends the recursion.
            if (classStack.Contains(ccLan))
            {
                return;
            }

            classStack.Push(ccLan);

            // Null when connection is null, which makes every class pass IsClassSelectable;
            // otherwise fetched once per schema and cached in connectionSelectableClasses.
            Dictionary<ICCLan, bool> selectableClassesForSchema = GetSelectableClassesForSchema(connection, schema, connectionSelectableClasses);

            // get relationship instances

            foreach (ICCLRelationshipClass relClass in schema.GetRelationshipClasses())
            {
                // In this walk only visited classes are pushed, so this skips a relationship class
                // that is already on the path as a visited class.
                if (classStack.Contains(relClass))
                {
                    // this relationship has already been traversed, 
                    // Relationship circular
                    continue;
                }

                if (IsClassSelectable(relClass, selectableClassesForSchema))
                {
                    // Only Holding and Referencing relationships count as logical children. The
                    // strength direction decides both the end ccLan must support and the walk
                    // direction: Forward goes from source to target, anything else from target
                    // back to source.
                    if (relClass.Strength == StrengthType.Holding || relClass.Strength == StrengthType.Referencing)
                    {
                        // we only want logical children

                        if (relClass.StrengthDirection == RelatedInstanceDirection.Forward)
                        {


                            if (CCLanHelper.IsClassSupported(ccLan, isPolymorphic, relClass, RelationshipEndpoint.Source))
                            {
                                // The trailing true routes the recursion back into this
                                // logical-children walk instead of the general one; the null
                                // filters and direction 0 leave filtering to the strength checks
                                // above.
                                SelectAllRelatedInstancesViaRelation(connection,
                                     null,
                                     null,
                                     0,
                                     false,
                                     connectionSelectableClasses,
                                     relClass,
                                     relClass.Target,
                                     RelatedInstanceDirection.Forward,
                                     ccLan,
                                     selectCriteria,
                                     schema,
                                     selectAllProperties,
                                     maxDepth,
                                     classStack,
                                     padding,
                                     true);
                            }
                        }
                        else
                        {
                            if (CCLanHelper.IsClassSupported(ccLan, isPolymorphic, relClass, RelationshipEndpoint.Target))
                            {
                                SelectAllRelatedInstancesViaRelation(connection,
                                     null,
                                     null,
                                     0,
                                     false,
                                     connectionSelectableClasses,
                                     relClass,
                                     relClass.Source,
                                     RelatedInstanceDirection.Backward,
                                     ccLan,
                                     selectCriteria,
                                     schema,
                                     selectAllProperties,
                                     maxDepth,
                                     classStack,
                                     padding,
                                     true);
                            }
                        }
                    }
                }
            }

            classStack.Pop();
        }

        /// <summary>
        /// Adds all relationships
        /// </summary>
        public static void SelectAllRelatedInstances(ECQuery query, RepositoryConnection connection, ICCFWork schema, bool selectAllProperties, int maxDepth)
        {
            // Defaults to removing the inverse JSpace criteria afterwards.
            SelectAllRelatedInstances(query, connection, schema, selectAllProperties, maxDepth, true);
        }

        /// <summary>
        /// Adds all relationships
        /// </summary>
        public static void SelectAllRelatedInstances(ECQuery query, RepositoryConnection connection, ICCFWork schema, bool selectAllProperties, int maxDepth, bool removeInverseJSpaceRelatedCriteria)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (query.SearchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query", "query.SearchClasses can not be null"));
            }

            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            // prevent reentrancy
            Stack<ICCLan> classStack = new Stack<ICCLan>();
            // The cache is shared by all search classes, so the persistence service is asked only
            // on the first lookup of each schema in this call.
            Dictionary<ICCFWork, Dictionary<ICCLan, bool>> connectionSelectableClasses = new Dictionary<ICCFWork, Dictionary<ICCLan, bool>>();

            foreach (SearchClass searchClass in query.SearchClasses)
            {
                SelectAllRelatedInstances(connection,
                    null,
                    null,
                    0,
                    false,
                    connectionSelectableClasses,
                    searchClass.Class,
                    searchClass.IsPolymorphic,
                    query.SelectClause,
                    schema,
                    selectAllProperties,
                    maxDepth,
                    classStack,
                    String.Empty);
            }

            if (removeInverseJSpaceRelatedCriteria)
            {
                RemoveInverseJSpaceRelatedCriteria(query);
            }
        }

        /// <summary>
        /// Returns null when there is no connection; otherwise returns the classes of this schema
        /// that the persistence service reports as Selectable or SelectablePolymorphically, fetched
        /// on first use and cached in connectionSelectableClasses under the schema.
        /// </summary>
        private static Dictionary<ICCLan, bool> GetSelectableClassesForSchema(RepositoryConnection connection, ICCFWork schema, 
            Dictionary<ICCFWork, Dictionary<ICCLan, bool>> connectionSelectableClasses)
        {
            if (connection == null)
            {
                return null;
            }

            Dictionary<ICCLan, bool> selectableClassesForSchema;

            if (!connectionSelectableClasses.TryGetValue(schema, out selectableClassesForSchema))
            {
                selectableClassesForSchema = new Dictionary<ICCLan, bool>();
                connectionSelectableClasses[schema] = selectableClassesForSchema;

                List<ICCFWork> schemas = new List<ICCFWork>();
                schemas.Add(schema);

                foreach (ICCLan cc in PersistenceServiceFactory.GetService().GetClassesSupportingPolicyAssertions(connection, schemas, null,
                    new string[] { PersistenceServicePolicy.PolicyAssertionNames.Selectable, }))
                {
                    selectableClassesForSchema[cc] = true;
                }

                foreach (ICCLan cc in PersistenceServiceFactory.GetService().GetClassesSupportingPolicyAssertions(connection, schemas, null,
                    new string[] { PersistenceServicePolicy.PolicyAssertionNames.SelectablePolymorphically, }))
                {
                    selectableClassesForSchema[cc] = true;
                }
            }

            return selectableClassesForSchema;
        }

        /// <summary>
        /// A null map means no connection was given, and then every class counts as selectable;
        /// only key presence is tested, the bool values are not read.
        /// </summary>
        private static bool IsClassSelectable(ICCLan ccLan, Dictionary<ICCLan, bool> schemaSelectableClsses)
        {
            if (schemaSelectableClsses == null || schemaSelectableClsses.ContainsKey(ccLan))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Adds all relationships except the specified relationship for this query
        /// </summary>
        private static void SelectAllRelatedInstances(RepositoryConnection connection,
            ICollection<ICCLRelationshipClass> relationshipClassesToSelect,
            ICollection<ICCLan> relatedClassesToSelect,
            int requiredDirection,
            bool visibleOnly,
            Dictionary<ICCFWork, Dictionary<ICCLan, bool>> connectionSelectableClasses,
            ICCLan ccLan, bool isPolymorphic,
            SelectCriteria selectCriteria,
            ICCFWork schema,
            bool selectAllProperties,
            int maxDepth,
            Stack<ICCLan> classStack,
            string padding)
        {
            // Same depth rule as the logical walk: 0 stops, positive values count down, negative
            // means no depth limit. After the decrement, maxDepth 0 marks the last level, and only
            // there do the relationship and related-class filters and the visibility checks apply;
            // earlier levels walk every selectable relationship.
            if (maxDepth == 0)
            {
                // we are done
                return;
            }

            if (maxDepth > 0)
            {
                maxDepth--;
            }

            if (classStack.Count == 0)
            {
                s_log.trace("Selecting all related instances for " + ccLan.Name + " to depth " + maxDepth);
            }

            if (classStack.Contains(ccLan))
            {
                return;
            }

            classStack.Push(ccLan);

            Dictionary<ICCLan, bool> selectableClassesForSchema = GetSelectableClassesForSchema(connection, schema, connectionSelectableClasses);

            // get relationship instances

            foreach (ICCLRelationshipClass relClass in schema.GetRelationshipClasses())
            {
                // With a non-empty relationship filter, relationships outside it are skipped only
                // on the last level, so intermediate levels may pass through any relationship on
                // the way to a listed one.
                if (relationshipClassesToSelect != null 
                    && relationshipClassesToSelect.Count > 0
                    && !relationshipClassesToSelect.Contains(relClass)
                    && maxDepth == 0)
                {
                    continue;
                }

                // visibleOnly without a relationship filter drops relationships whose
                // DisplayOptions mark them Hidden, again only on the last level.
                if (((relationshipClassesToSelect == null || relationshipClassesToSelect.Count <= 0)
                     && visibleOnly) && maxDepth == 0)
                {
                    DisplayOptions displayOptions = EncapsulatedECCustomAttribute<IExtensibleMetadata, DisplayOptions>.Get(relClass);

                    if (displayOptions != null && displayOptions.Hidden)
                    {
                        // the class supports display options and the attribute is set to hidden
                        continue;
                    }
                }

                if (classStack.Contains(relClass))
                {
                    // this relationship has already been traversed, 
                    // Relationship circular
                    continue;
                }

                if (IsClassSelectable(relClass, selectableClassesForSchema))
                {
                    // The relationship class stays pushed while both of its ends are explored, so
                    // the same relationship is not walked again inside its own subtree; it is
                    // popped once both directions are done.
                    classStack.Push(relClass);

                    // requiredDirection 1 keeps only the forward direction from the source end, 2
                    // keeps only the backward direction from the target end, and any other value,
                    // such as 0, loads both.
                    bool loadSource = (2 != requiredDirection);
                    bool loadTarget = (1 != requiredDirection);

                    if (loadSource)
                    {
                        // ccLan must be accepted at the source end, with polymorphism taken into
                        // account, before the target constraint classes are added as forward
                        // related classes.
                        if (CCLanHelper.IsClassSupported(ccLan, isPolymorphic, relClass, RelationshipEndpoint.Source))
                        {
                            SelectAllRelatedInstancesViaRelation(connection,
                                relationshipClassesToSelect,
                                relatedClassesToSelect,
                                requiredDirection,
                                visibleOnly,
                                connectionSelectableClasses,
                                relClass,
                                relClass.Target,
                                RelatedInstanceDirection.Forward,
                                ccLan,
                                selectCriteria,
                                schema,
                                selectAllProperties,
                                maxDepth,
                                classStack,
                                padding,
                                false);
                        }
                    }

                    if (loadTarget)
                    {

                        // Mirror of the source case: ccLan must be accepted at the target end
                        // before the source constraint classes are added as backward related
                        // classes.
                        if (CCLanHelper.IsClassSupported(ccLan, isPolymorphic, relClass, RelationshipEndpoint.Target))
                        {
                            SelectAllRelatedInstancesViaRelation(connection,
                                relationshipClassesToSelect,
                                relatedClassesToSelect,
                                requiredDirection,
                                visibleOnly,
                                connectionSelectableClasses,
                                relClass,
                                relClass.Source,
                                RelatedInstanceDirection.Backward,
                                ccLan,
                                selectCriteria,
                                schema,
                                selectAllProperties,
                                maxDepth,
                                classStack,
                                padding,
                                false);
                        }
                    }
                    classStack.Pop();
                }
            }

            classStack.Pop();

            // After a level that is not the last, when any filter or visibleOnly is in use,
            // related criteria directly under selectCriteria that ended up with no nested related
            // criteria are removed, including ones present before the walk. Example: with a
            // relationship filter and maxDepth 2, the top call ends with maxDepth 1 and drops each
            // first-level node whose second level added nothing.
            if (((relationshipClassesToSelect != null && relationshipClassesToSelect.Count > 0) ||
                (relatedClassesToSelect != null && relatedClassesToSelect.Count > 0)  ||
                visibleOnly) && maxDepth > 0)
            {
                // we added all of the required relationships, remove the non required relationships with no related criteria
                for (int i = selectCriteria.SelectedRelatedInstances.Count - 1; i >= 0; i--)
                {
                    // Walking from the end means a removal never shifts an entry that has not been
                    // checked yet.
                    if (selectCriteria.SelectedRelatedInstances[i].SelectedRelatedInstances.Count <= 0)
                    {
                        selectCriteria.SelectedRelatedInstances.Remove(selectCriteria.SelectedRelatedInstances[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Expands one end of a relationship into its constraint classes and hands each selectable
        /// one to the overload that builds the select node. Selectability is checked against the
        /// constraint class's own schema, which may differ from the schema being walked.
        /// </summary>
        private static void SelectAllRelatedInstancesViaRelation(RepositoryConnection connection,
            ICollection<ICCLRelationshipClass> relationshipClassesToSelect,
            ICollection<ICCLan> relatedClassesToSelect, 
            int requiredDirection,
            bool visibleOnly,
            Dictionary<ICCFWork, Dictionary<ICCLan, bool>> connectionSelectableClasses,
            ICCLRelationshipClass relationshipClass,
            ICCLRelationshipConstraint constraint,
            RelatedInstanceDirection relationDirection,
            ICCLan ccLan,
            SelectCriteria selectCriteria,
            ICCFWork schema,
            bool selectAllProperties,
            int maxDepth,
            Stack<ICCLan> classStack,
            string padding,
            bool selectOnlyLogicalChildren
            )
        {
            foreach (ICCLRelationshipConstraintClass constraintClass in constraint.GetClasses())
            {
                Dictionary<ICCLan, bool> target_selectableClassesForSchema = GetSelectableClassesForSchema(connection, constraintClass.Class.Schema, connectionSelectableClasses);

                if (IsClassSelectable(constraintClass.Class, target_selectableClassesForSchema))
                {
                    ICCLan targetClass = constraintClass.Class;

                    // On the last level with a related-class filter, each requested class r is
                    // used in place of the constraint class when the constraint class is AnyClass,
                    // when a polymorphic constraint has r.Is(targetClass), or when a
                    // non-polymorphic constraint class is exactly r; constraint classes no request
                    // matches add nothing.
                    if (relatedClassesToSelect != null 
                        && relatedClassesToSelect.Count > 0
                        && maxDepth == 0)
                    {
                        foreach (ICCLan r in relatedClassesToSelect)
                        {
                            if (StandardClassesHelper.AnyClass == targetClass ||
                                constraint.IsPolymorphic && r.Is(targetClass) ||
                                !constraint.IsPolymorphic && r == targetClass)
                            {
                                SelectAllRelatedInstancesViaRelation(connection,
                                    relationshipClassesToSelect,
                                    relatedClassesToSelect,
                                    requiredDirection,
                                    visibleOnly,
                                    connectionSelectableClasses,
                                    relationshipClass,
                                    r,
                                    constraint,
                                    relationDirection,
                                    ccLan,
                                    selectCriteria,
                                    schema,
                                    selectAllProperties,
                                    maxDepth,
                                    classStack,
                                    padding,
                                    selectOnlyLogicalChildren);
                            }
                        }
                    }
                    else
                    {
                        // visibleOnly on the last level skips constraint classes whose
                        // DisplayOptions set HideRelated.
                        if (visibleOnly && maxDepth == 0)
                        {
                            DisplayOptions displayOptions = EncapsulatedECCustomAttribute<IExtensibleMetadata, DisplayOptions>.Get(targetClass);

                            if (displayOptions != null && displayOptions.HideRelated)
                            {
                                // the class supports display options and the attribute is set to hidden
                                continue;
                            }
                        }

                        SelectAllRelatedInstancesViaRelation(connection,
                            relationshipClassesToSelect,
                            relatedClassesToSelect,
                            requiredDirection,
                            visibleOnly,
                            connectionSelectableClasses,
                            relationshipClass,
                            targetClass,
                            constraint,
                            relationDirection,
                            ccLan,
                            selectCriteria,
                            schema,
                            selectAllProperties,
                            maxDepth,
                            classStack,
                            padding,
                            selectOnlyLogicalChildren
                            );
                    }
                }
            }
        }

        /// <summary>
        /// Adds or reuses the select node for one relationship step under selectCriteria, sets its
        /// SelectAllProperties, marks it related-polymorphic when the constraint is polymorphic,
        /// and recurses from the related class one level deeper with the padding grown by four
        /// spaces; selectOnlyLogicalChildren decides which of the two walks the recursion continues
        /// in.
        /// </summary>
        private static void SelectAllRelatedInstancesViaRelation(RepositoryConnection connection,
            ICollection<ICCLRelationshipClass> relationshipClassesToSelect,
            ICollection<ICCLan> relatedClassesToSelect,
            int requiredDirection,
            bool visibleOnly,
            Dictionary<ICCFWork, Dictionary<ICCLan, bool>> connectionSelectableClasses,
            ICCLRelationshipClass relationshipClass,
            ICCLan relatedClass,
            ICCLRelationshipConstraint constraint,
            RelatedInstanceDirection relationDirection,
            ICCLan ccLan,
            SelectCriteria selectCriteria,
            ICCFWork schema,
            bool selectAllProperties,
            int maxDepth,
            Stack<ICCLan> classStack,
            string padding,
            bool selectOnlyLogicalChildren)
        {
            // build new specifier
            RelatedClassSpecifier newSpecifier = new RelatedClassSpecifier(relationshipClass, relationDirection, relatedClass);
            s_log.trace(padding + newSpecifier.ToString());

            ICCLan finalClassContext = ccLan;
            SelectCriteria currentCriteria = selectCriteria;

            // A one-step path always ends on a RelatedInstanceSelectCriteria, so currentCriteria
            // leaves the root and finalClassContext becomes the step's related class.
            ConstructRelatedSelectCriteria(newSpecifier, out finalClassContext, ref currentCriteria);
            currentCriteria.SelectAllProperties = selectAllProperties;

            bool isRelatedPolyMorphic = false;
            RelatedInstanceSelectCriteria relatedCriteria = currentCriteria as RelatedInstanceSelectCriteria;
            // The flag is passed to the next level, so that level treats the related class
            // polymorphically when it checks which relationship ends the class supports.
            if (constraint.IsPolymorphic && null != relatedCriteria)
            {
                isRelatedPolyMorphic = true;
                relatedCriteria.RelatedClassSpecifier.IsRelatedPolyMorphic = isRelatedPolyMorphic;
            }

            if (selectOnlyLogicalChildren)
            {
                SelectLogicalChildInstances(connection,
                    connectionSelectableClasses,
                    finalClassContext,
                    isRelatedPolyMorphic,
                    currentCriteria,
                    schema,
                    selectAllProperties,
                    maxDepth,
                    classStack,
                    padding + "    ");
            }
            else
            {
                SelectAllRelatedInstances(connection,
                    relationshipClassesToSelect,
                    relatedClassesToSelect,
                    requiredDirection,
                    visibleOnly,
                    connectionSelectableClasses,
                    finalClassContext,
                    isRelatedPolyMorphic,
                    currentCriteria,
                    schema,
                    selectAllProperties,
                    maxDepth,
                    classStack,
                    padding + "    ");
            }
        }

        #endregion

        #region WherePropertyExpressions

        /// <summary>
        /// Returns true only when every key's class name and CCLName equal the name and schema name
        /// of every search class; an empty key set passes.
        /// </summary>
        private static bool ValidECKeyExpression(IList<ICCLan> searchClasses, ECKeyExpression eckeyExpression)
        {
            foreach (ECKey ecKey in eckeyExpression.ECKeySet)
            {
                foreach (ICCLan ccLan in searchClasses)
                {
                    if (ccLan.Name != ecKey.ClassName ||
                        ccLan.Schema.Name != ecKey.CCLName)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads a logical operator at an index and iterates the index variable
        /// </summary>
        private static LogicalOperator ReadLogicalOperator(object[] propertyExpressions, ref int index)
        {
            if (propertyExpressions == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyExpressions"));
            }

            if (index >= propertyExpressions.Length)
            {
                throw ThrowingPolicy.Apply(new ArgumentOutOfRangeException("index"));
            }

            if (!(propertyExpressions[index] is LogicalOperator))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("The object at index " + index + " is not a LogicalOperator"));
            }

            // The element is returned before index advances, so index ends one past the operator.
            return (LogicalOperator)propertyExpressions[index++];
        }

        /// <summary>
        /// Reads a property expression at an index and iterates the index variable
        /// </summary>
        private static PropertyExpression ReadPropertyExpression(IList<ICCLan> searchClasses, object[] propertyExpressions, ref int index)
        {
            if (searchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("searchClasses"));
            }

            if (propertyExpressions == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyExpressions"));
            }

            // A property expression takes three slots, so index may be at most Length - 3.
            // Example: with five elements, index 2 is accepted and index 3 throws.
            if (index > propertyExpressions.Length - 3)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("Index " + index + " can not point to the start of a property expression."));
            }

            /* Expecting [Property Name][RelationalOperator][Value/IProperty] */
            if (!(propertyExpressions[index + 1] is RelationalOperator))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("Index " + index + " does not point to the start of a valid property expression."));
            }

            // The first slot may be an IECProperty used as is; anything else is turned into a
            // string, looked up as a property name on the first search class, and must also pass
            // CCLanHelper.Contains for all search classes.
            IECProperty property = propertyExpressions[index] as IECProperty;

            if (property == null)
            {
                property = searchClasses[0][propertyExpressions[index].ToString()];

                if (property == null)
                {
                    throw ThrowingPolicy.Apply(new PropertyNotFound(propertyExpressions[index].ToString()));
                }

                if (!CCLanHelper.Contains(searchClasses, property))
                {
                    throw ThrowingPolicy.Apply(new ProgrammerException("Property not common to all classes."));
                }
            }

            RelationalOperator op = (RelationalOperator)propertyExpressions[index + 1];
            PropertyExpression retExp;

            object o = propertyExpressions[index + 2];

            // The right-hand side keeps its type when it is a property, a property value, or a
            // double, float, long, int or short; any other value, such as a decimal or bool, is
            // passed as its string form.
            if (o is IECProperty)
            {
                retExp = new PropertyExpression(op, property, (IECProperty)o);
            }
            else if (o is IECPropertyValue)
            {
                retExp = new PropertyExpression(op, property, (IECPropertyValue)o);
            }
            else if (o is double || o is float || o is long || o is int || o is short)
            {
                retExp = new PropertyExpression(op, property, o);
            }
            else
            {
                retExp = new PropertyExpression(op, property, o.ToString());
            }

            // Moves past the name, operator and value slots.
            index = index + 3;
            return retExp;
        }

        /// <summary>
        /// Reads propertyExpressions as a flat list: an optional leading LogicalOperator, then
        /// items that are an ECKeyExpression, a CCLInstanceIdExpression, a MonikerExpression or a
        /// three-slot property expression. A property expression that is not last must be followed
        /// by a LogicalOperator, which is set before the next property expression added. Example:
        /// ["Name", EQ, "x", OR, "Size", GT, 5] adds two expressions with OR before the second.
        /// </summary>
        private static void WherePropertyExpressions(IList<ICCLan> searchClasses, WhereCriteria whereClause, params object[] propertyExpressions)
        {
            if (searchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("searchClasses"));
            }

            if (whereClause == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("whereClause"));
            }

            if (propertyExpressions == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyExpressions"));
            }

            /* Step through propertyExpressions one at a time */
            int i = 0;
            LogicalOperator? logicalOp = null;

            // A leading operator is held and set before the first property expression added.
            if (propertyExpressions[0] is LogicalOperator)
            {
                logicalOp = ReadLogicalOperator(propertyExpressions, ref i);
            }

            while (i < propertyExpressions.Length)
            {
                if (propertyExpressions[i] is ECKeyExpression)
                {
                    if (ValidECKeyExpression(searchClasses, propertyExpressions[i] as ECKeyExpression))
                    {
                        whereClause.Add(propertyExpressions[i] as ECKeyExpression);
                        i++;
                    }
                    else
                    {
                        throw ThrowingPolicy.Apply(new ProgrammerException(" This ECKeyExpression is not valid for this ECQuery."));
                    }

                }
                else if (propertyExpressions[i] is CCLInstanceIdExpression)
                {
                    // Instance id expressions are accepted only when there is exactly one search
                    // class.
                    if (searchClasses.Count == 1)
                    {
                        whereClause.Add(propertyExpressions[i] as CCLInstanceIdExpression);
                        i++;
                    }
                    else
                    {
                        throw ThrowingPolicy.Apply(new ProgrammerException(" CCLInstanceIdExpressions not valid for multi-class queries."));
                    }
                }
                else if (propertyExpressions[i] is MonikerExpression)
                {
                    // Moniker expressions are added without any check against the search classes.
                    whereClause.Add(propertyExpressions[i] as MonikerExpression);
                    i++;
                }
                else
                {
                    PropertyExpression pe = ReadPropertyExpression(searchClasses, propertyExpressions, ref i);
                    whereClause.Add(pe);

                    if (logicalOp != null)
                    {
                        whereClause.SetLogicalOperatorBefore(whereClause.Count - 1, logicalOp.Value);
                    }

                    if (i < propertyExpressions.Length)
                    {
                        /* Expect logical operator next */
                        logicalOp = ReadLogicalOperator(propertyExpressions, ref i);
                    }
                }
            }
        }

        /// <summary>
        /// Adds criteria to the query where the objectOfClass instances are related to the related instance ids
        /// </summary>
        /// <param name="relatedVia">The related via relationship class.  The class can be a class base class not defined in any of the constraint classes</param>
        /// <param name="isRelationshipPolymorphic">True if the relation ship class (and derived classes) are to be considered when finding the where instances</param>
        /// <param name="objectOfClass">The class whose instance or instance derived instances are to be considered (Left hand side)</param>
        /// <param name="isRelatedPolyMorphic">True if polymorphism is to be considered for the related class. only true from the target</param>
        /// <param name="relatedInstanceIds">Instance ids of the related instances used to restrict the search</param>
        public static void WhereRelatedToSpecificInstances(
            ECQuery query,
            ICCLRelationshipClass relatedVia,
            bool isRelationshipPolymorphic,
            RelatedInstanceDirection instanceRelationshipDirection,
            ICCLan objectOfClass,
            bool isRelatedPolyMorphic,
            params string[] relatedInstanceIds)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            if (relatedVia == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedVia"));
            }

            if (objectOfClass == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("objectOfClass"));
            }

            if (relatedInstanceIds == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedInstanceIds"));
            }

            // This plain specifier is built only for the commonness check; the criterion itself
            // uses a QueryRelatedClassSpecifier that also carries both polymorphism flags.
            RelatedClassSpecifier newSpecifier = new RelatedClassSpecifier(relatedVia,
                instanceRelationshipDirection,
                objectOfClass);

            if (!CCLanHelper.IsRelationshipClassCommon(query.Classes, newSpecifier))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("RelationshipClasses must be common to all SearchClasses"));
            }

            QueryRelatedClassSpecifier qryRelatedClassSpecifier = new QueryRelatedClassSpecifier(relatedVia,
                isRelationshipPolymorphic,
                instanceRelationshipDirection,
                objectOfClass,
                isRelatedPolyMorphic);

            /* Where Set */
            WhereCriteria whereSet = new WhereCriteria();
            // The related side is narrowed to the given instance ids through a nested where set;
            // an empty id array is not rejected.
            whereSet.Add(new CCLInstanceIdExpression(relatedInstanceIds));

            RelatedCriterion relatedCriterion = new RelatedCriterion(qryRelatedClassSpecifier, whereSet);
            query.WhereClause.Add(relatedCriterion);
        }

        /// <summary>
        /// Adds criteria to the query where the objectOfClass instances are related to the related instance ids.
        /// The where expression instances will only be of the objectOfClass type, even if polymorphism is specified for the related class
        /// </summary>
        /// <param name="relatedVia">The related via relationship class.  The class can be a class base class not defined in any of the constraint classes</param>
        /// <param name="objectOfClass">The class whose instance or instance derived instances are to be considered (Left hand side)</param>
        /// <param name="relatedInstanceIds">Instance ids of the related instances used to restrict the search</param>
        public static void WhereRelatedToSpecificInstances(
            ECQuery query,
            ICCLRelationshipClass relatedVia,
            RelatedInstanceDirection instanceRelationshipDirection,
            ICCLan objectOfClass,
            params string[] relatedInstanceIds)
        {
            // Both polymorphism flags are false.
            WhereRelatedToSpecificInstances(query, relatedVia, false, instanceRelationshipDirection, objectOfClass, false, relatedInstanceIds);
        }

        /// <summary>
        /// Add criteria to query
        /// </summary>
        public static void WherePropertyExpressions(ECQuery query, params object[] propertyExpressions)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            // A copy of query.Classes serves as the search class list, and expressions are
            // appended to the query's own where clause.
            WherePropertyExpressions(new List<ICCLan>(query.Classes), query.WhereClause, propertyExpressions);
        }

        /// <summary>
        /// To append where criteria to the last related class in the accessor
        /// </summary>
        public static RelatedCriterion WhereRelatedAccessorPropertyExpressions(ECQuery query, object schemaContext, ICCFWork defaultSchema, string relatedClassAccessor, params object[] propertyExpressions)
        {
            List<RelatedClassSpecifier> specifiers;
            CCLRelationshipUtility.ParseRelatedClassAccessor(relatedClassAccessor, defaultSchema, schemaContext, out specifiers);

            if (specifiers.Count == 0)
            {
                throw ThrowingPolicy.Apply(new ArgumentException("Relationship specifiers could not be parsed", "relatedClassAccessor"));
            }

            RelatedCriterion relatedCriterion = null;
            WhereCriteria whereCriteria = query.WhereClause;

            // Each step becomes a RelatedCriterion nested inside the previous one's
            // RelatedWhereCriteria, starting at the query's where clause, and relatedCriterion
            // ends as the deepest step. Example: a two-step accessor gives a where clause holding
            // step 1, which holds step 2, and the expressions go into step 2.
            foreach (RelatedClassSpecifier specifier in specifiers)
            {
                relatedCriterion = new RelatedCriterion(
                    new QueryRelatedClassSpecifier(specifier.RelationshipClass, specifier.RelatedDirection, specifier.RelatedClass),
                    new WhereCriteria());
                whereCriteria.Add(relatedCriterion);

                whereCriteria = relatedCriterion.RelatedWhereCriteria;
            }

            if (!CCLanHelper.IsRelationshipClassCommon(query.Classes, specifiers[0]))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("RelationshipClasses must be common to all SearchClasses"));
            }

            // Property names in the expressions are resolved against the last step's related class
            // only.
            List<ICCLan> searchClasses = new List<ICCLan>();
            searchClasses.Add(specifiers[specifiers.Count - 1].RelatedClass);
            WherePropertyExpressions(searchClasses, relatedCriterion.RelatedWhereCriteria, propertyExpressions);

            return relatedCriterion;
        }

        /// <summary>
        /// To append where criteria to the last related class in the accessor
        /// </summary>
        public static RelatedCriterion WhereRelatedAccessorPropertyExpressions(ECQuery query, ICCFWork defaultSchema, string relatedClassAccessor, params object[] propertyExpressions)
        {
            return WhereRelatedAccessorPropertyExpressions(query, null, defaultSchema, relatedClassAccessor, propertyExpressions);
        }

        /// <summary>
        /// Builds a single related step from class names resolved through defaultSchema and
        /// schemaContext, fills its nested where criteria from expressions resolved against the
        /// related class, and only then adds it to criteria, so a failing check or expression
        /// leaves criteria unchanged.
        /// </summary>
        private static RelatedCriterion WhereRelatedPropertyExpressions(WhereCriteria criteria, ICCFWork defaultSchema, object schemaContext, string relationshipClass, RelatedInstanceDirection relationshipDirection, string relatedClass, IEnumerable<ICCLan> searchClasses, params object[] propertyExpressions)
        {
            QueryRelatedClassSpecifier specifier = new QueryRelatedClassSpecifier(
                defaultSchema,
                schemaContext,
                relationshipClass,
                relationshipDirection,
                relatedClass);

            RelatedCriterion relatedCriterion = new RelatedCriterion(specifier, new WhereCriteria());

            if (!CCLanHelper.IsRelationshipClassCommon(searchClasses, specifier))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("RelationshipClasses must be common to all SearchClasses"));
            }

            List<ICCLan> related = new List<ICCLan>();
            related.Add(specifier.RelatedClass);

            WherePropertyExpressions(related, relatedCriterion.RelatedWhereCriteria, propertyExpressions);
            criteria.Add(relatedCriterion);

            return relatedCriterion;
        }

        /// <param name="relationshipClass">ClassName::CCLanName of the related class</param>
        /// <param name="relatedClass">ClassName::CCLanName of the related class</param>
        public static RelatedCriterion WhereRelatedPropertyExpressions(ECQuery query, ICCFWork defaultSchema, string relationshipClass, RelatedInstanceDirection relationshipDirection, string relatedClass, params object[] propertyExpressions)
        {
            // Delegates with a null schema context.
            return WhereRelatedPropertyExpressions(query, defaultSchema, null, relationshipClass, relationshipDirection, relatedClass, propertyExpressions);
        }

        public static RelatedCriterion WhereRelatedPropertyExpressions(ECQuery query, ICCFWork defaultSchema, object schemaContext, string relationshipClass, RelatedInstanceDirection relationshipDirection, string relatedClass, params object[] propertyExpressions)
        {
            // The query's classes are used only for the commonness check; the step is added to the
            // query's top-level where clause.
            return WhereRelatedPropertyExpressions(query.WhereClause, defaultSchema, schemaContext, relationshipClass, relationshipDirection, relatedClass, query.Classes, propertyExpressions);
        }
        #endregion

        #region General Helper Methods

        /// <summary>
        /// Finds any and all empty SelectCriteria instances in the query and expands them to all properties
        /// </summary>
        /// <param name="expandNestedSelectAll">If true then sub select criteria instances will be expanded as well if they were empty</param>
        public static void ExpandSelectAllCriteria(ECQuery query, bool expandNestedSelectAll)
        {
            // Defaults to expanding polymorphic classes too.
            ExpandSelectAllCriteria(query, expandNestedSelectAll, false);
        }

        /// <summary>
        /// Finds any and all empty SelectCriteria instances in the query and expands them to all properties
        /// </summary>
        /// <param name="expandNestedSelectAll">If true then sub select criteria instances will be expanded as well if they were empty</param>
        /// <param name="skipPolymorphicClasses">For polymorphic searches do not expand the select criteria</param>
        public static void ExpandSelectAllCriteria(ECQuery query, bool expandNestedSelectAll, bool skipPolymorphicClasses)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            // The root's flag is read and then cleared whatever happens next, so it is false
            // afterwards even when every class is skipped as polymorphic.
            bool selectAllProperties = query.SelectClause.SelectAllProperties;
            query.SelectClause.SelectAllProperties = false;

            SelectCriteria currentCriteria = query.SelectClause;

            if (selectAllProperties)
            {
                List<string> propertyCollector = new List<string>();

                foreach (SearchClass searchClass in query.SearchClasses)
                {
                    if (searchClass.IsPolymorphic && skipPolymorphicClasses)
                    {
                        // skip this class
                        continue;
                    }

                    foreach (IECProperty p in searchClass.Class)
                    {
                        // Properties are deduplicated by upper-cased name across search classes,
                        // so when two classes both define Name only the first class's Name
                        // property is added.
                        if (!propertyCollector.Contains(p.Name.ToUpperInvariant()))
                        {
                            propertyCollector.Add(p.Name.ToUpperInvariant());
                            currentCriteria.SelectedProperties.Add(p);
                        }
                    }
                }
            }

            // expand and ExpandableSelectCriteria instances deeper in the select criteria hierarchy
            if (expandNestedSelectAll)
            {
                // Nested levels are expanded through the RelatedInstanceSelectCriteria overload,
                // which uses each node's related class and IsRelatedPolyMorphic flag.
                foreach (RelatedInstanceSelectCriteria relatedCriteria in currentCriteria.SelectedRelatedInstances)
                {
                    ExpandSelectAllCriteria(relatedCriteria, expandNestedSelectAll, skipPolymorphicClasses);
                }
            }
        }


        /// <summary>
        /// Finds any and all empty SelectCriteria instances in the query and expands them to all properties
        /// </summary>
        /// <param name="expandNestedSelectAll">If true then sub select criteria instances will be expanded as well if they were empty</param>
        public static void ExpandSelectAllCriteria(RelatedInstanceSelectCriteria relatedCriteria, bool expandNestedSelectAll)
        {
            if (relatedCriteria == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedCriteria"));
            }

            // Uses the node's related class and IsRelatedPolyMorphic, with skipPolymorphicClasses
            // false, so every select-all node is expanded.
            ExpandSelectAllCriteria(relatedCriteria.RelatedClassSpecifier.RelatedClass,
                relatedCriteria.RelatedClassSpecifier.IsRelatedPolyMorphic,
                relatedCriteria,
                expandNestedSelectAll,
                false);
        }


        /// <summary>
        /// Finds any and all empty SelectCriteria instances in the query and expands them to all properties
        /// </summary>
        /// <param name="expandNestedSelectAll">If true then sub select criteria instances will be expanded as well if they were empty</param>
        public static void ExpandSelectAllCriteria(RelatedInstanceSelectCriteria relatedCriteria, bool expandNestedSelectAll, bool skipPolymorphicClasses)
        {
            if (relatedCriteria == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedCriteria"));
            }

            ExpandSelectAllCriteria(relatedCriteria.RelatedClassSpecifier.RelatedClass,
                relatedCriteria.RelatedClassSpecifier.IsRelatedPolyMorphic,
                relatedCriteria,
                expandNestedSelectAll,
                skipPolymorphicClasses);
        }


        /// <summary>
        /// Private
        /// </summary>
        private static void ExpandSelectAllCriteria(ICCLan ccLan, bool isClassPolymorphic, SelectCriteria criteria, bool expandNestedSelectAll, bool skipPolymorphicClasses)
        {
            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("ccLan"));
            }

            if (criteria == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("criteria"));
            }

            // A node is expanded when it selects all properties, unless it is polymorphic and
            // skipping was asked; the expanded node then lists ccLan's properties, with no name
            // deduplication, and no longer selects all.
            if (criteria.SelectAllProperties && !(isClassPolymorphic && skipPolymorphicClasses))
            {
                criteria.SelectAllProperties = false;

                foreach (IECProperty p in ccLan)
                {
                    criteria.SelectedProperties.Add(p);
                }
            }

            // expand and ExpandableSelectCriteria instances deeper in the select criteria hierarchy
            if (expandNestedSelectAll)
            {
                foreach (RelatedInstanceSelectCriteria relatedCriteria in criteria.SelectedRelatedInstances)
                {
                    ExpandSelectAllCriteria(relatedCriteria, expandNestedSelectAll, skipPolymorphicClasses);
                }
            }
        }

        /// <summary>
        /// Helper method to get search classes schemas
        /// </summary>
        private static IList<ICCFWork> GetSearchClassSchemas(ECQuery query)
        {
            IList<ICCFWork> schemaNames = new List<ICCFWork>();

            // look for related classes in search classes
            foreach (SearchClass searchClass in query.SearchClasses)
            {
                // Each search class adds its own schema first, then its base classes' schemas
                // depth first, skipping any already present.
                AddBaseClassSchemaToList(searchClass.Class, schemaNames);
            }
            return schemaNames;
        }

        /// <summary>
        /// Recursively goes through the base classes and adds their schemas to the list
        /// </summary>
        private static void AddBaseClassSchemaToList(ICCLan ccLan, IList<ICCFWork> schemaList)
        {
            // Null inputs end the recursion without error.
            if (schemaList == null || ccLan == null)
            {
                return;
            }

            if (!schemaList.Contains(ccLan.Schema))
            {
                schemaList.Add(ccLan.Schema);
            }

            if (ccLan.BaseClasses != null)
            {
                foreach (ICCLan baseClass in ccLan.BaseClasses)
                {
                    AddBaseClassSchemaToList(baseClass, schemaList);
                }
            }
        }

        #endregion

        #region JSpace Helpers

        /// <summary>
        /// Only top-level related criteria are examined. For each one not already marked, the
        /// JSpace inverse relationship name of its relationship class is read, and up to two other
        /// unmarked top-level criteria whose relationship class name ends with "_HAS_" plus that
        /// name are marked. Marked entries are never used as sources and are removed after the
        /// loops, so the list is not changed while it is enumerated.
        /// </summary>
        private static void RemoveInverseJSpaceRelatedCriteria(ECQuery query)
        {
            List<RelatedInstanceSelectCriteria> selectedRelatedInstances = query.SelectClause.SelectedRelatedInstances;
            // Used as a set of marked criteria; the string values are always null.
            Dictionary<RelatedInstanceSelectCriteria, string> filter = new Dictionary<RelatedInstanceSelectCriteria, string>();

            foreach (RelatedInstanceSelectCriteria criteria in selectedRelatedInstances)
            {
                if(filter.ContainsKey(criteria))
                {
                    continue;
                }

                string inverseRelationshipName = GetInverseJSpaceRelationshipName(criteria.RelatedClassSpecifier.RelationshipClass);

                if (!string.IsNullOrEmpty(inverseRelationshipName))
                {
                    int inverseCount = 0;

                    foreach (RelatedInstanceSelectCriteria inverseCriteria in selectedRelatedInstances)
                    {
                        if (!filter.ContainsKey(inverseCriteria))
                        {
                            if (criteria != inverseCriteria && inverseCriteria.RelatedClassSpecifier.RelationshipClass.Name.EndsWith("_HAS_" + inverseRelationshipName, StringComparison.Ordinal))
                            {
                                filter.Add(inverseCriteria, null);
                                inverseCount++;

                                if (inverseCount >= 2)
                                {
                                    break;
                                }
                            }
                        }
                    }

                }
            }

            foreach (RelatedInstanceSelectCriteria criteria in filter.Keys)
            {
                selectedRelatedInstances.Remove(criteria);
            }
        }


        /// <summary>
        /// Reads InverseName from the Relationship struct of the custom attributes instance fetched
        /// with the two names below; a missing attribute, struct or value returns null.
        /// </summary>
        private static string GetInverseJSpaceRelationshipName(ICCLRelationshipClass relClass)
        {
            if (relClass == null)
            {
                return null;
            }

            ICCLInstance jSpaceNavigator;

            jSpaceNavigator = relClass.GetCustomAttributes("RENRALIO_JSpace_CustomAttributes", "JS_ClassProperties");

            if (jSpaceNavigator == null)
            {
                return null;
            }

            IECStructValue relationshipAspect = jSpaceNavigator["Relationship"] as IECStructValue;

            if (relationshipAspect == null)
            {
                return null;
            }

            IECPropertyValue inverseName = relationshipAspect["InverseName"];

            if (inverseName == null)
            {
                return null;
            }

            return inverseName.StringValue;
        }

        #endregion

        #region SortQueryResults

        /// <summary>
        /// Sorts the query
        /// </summary>
        public static void SortQueryResults(RepositoryConnection connection, ECQuery query, ref QueryResults results, string providerId)
        {
            // Uses the persistence service from the factory.
            SortQueryResults(PersistenceServiceFactory.GetService(), connection, query, ref results, providerId);
        }

        internal static void SortQueryResults(PersistenceService service, RepositoryConnection connection, ECQuery query, ref QueryResults results, string providerId)
        {
            // Without any ORDER BY entries there is nothing to sort.
            if (query == null || query.OrderBy == null || query.OrderBy.Count == 0)
            {
                return;
            }

            // When the provider reports SortableQueries support, the results are left as they are;
            // only otherwise are they sorted in memory.
            if (service.GetProviderPolicy(providerId, null, new string[] { PersistenceServicePolicy.PolicyAssertionNames.SortableQueries }).SortableQueries.Supported)
            {
                return;
            }

            SortQueryResultsInMemory(connection, query, ref results);
        }

        internal static void SortQueryResultsInMemory(RepositoryConnection connection, ECQuery query, ref QueryResults results)
        {
            // Enumerates all results into a list first; the resulting count decides whether
            // sorting is needed.
            IList<ICCLInstance> unsortedInstances = new List<ICCLInstance>(results);

            if (unsortedInstances.Count <= 1)
            {
                // sorting is irrelevant
                return;
            }

            // The schema context comes from the persistence service for this connection and is
            // handed to the comparer.
            object context = PersistenceServiceFactory.GetService().GetSchemaContext(connection);

            unsortedInstances = SortQueryResultsInMemory(unsortedInstances, context, query);

            // The sorted list is wrapped in a new QueryResults with the old settings and query;
            // the old results are disposed and the caller's reference replaced, so any other
            // reference to the old object now sees a disposed instance.
            QueryResults sortedQueryResults = new QueryResults(connection, unsortedInstances.Count, results.QuerySettings, 
                new ListBasedRandomCursorDataSupplier<ICCLInstance>(unsortedInstances), query);
            results.Dispose();
            results = sortedQueryResults;
        }

        internal static IList<ICCLInstance> SortQueryResultsInMemory(IList<ICCLInstance> unsortedInstances, object schemaContext, ECQuery query)
        {
            if (query == null || query.OrderBy == null || query.OrderBy.Count == 0 || unsortedInstances == null || unsortedInstances.Count <= 1)
            {
                return unsortedInstances;
            }

            // LINQ OrderBy is a stable sort, so instances the comparer ranks equal keep their
            // original order; the comparer is built from the query's OrderBy list, the schema
            // context and the query's natural-sort flag.
            return unsortedInstances.OrderBy(x => x, new OrderByCriterionComparer(query.OrderBy, schemaContext, query.IsNaturalSortedQuery, true)).ToList();
        }

        #endregion

        #region CreateWhereCriteriaForStringFilter Methods

        /// <summary>
        /// This method returns a list of WhereCriterion instances that is a split of the supplied string filter
        /// The operators '&' (and), '|' (or) and '-' (not) are supported.  These characters can be escaped with a '\'
        /// </summary>
        private static List<string> SplitFilterStringIntoSubFiltersAndOperators(string filterString)
        {
            // Produces a flat list of items: whole parenthesized groups with their braces, single
            // operator characters, and the text runs between them. Example: "a&(b|c)" gives "a",
            // "&" and "(b|c)".
            List<string> subCriteria = new List<string>();
            List<Match> rangeExprMatches = null;

            // Range expressions are swapped for placeholders first, so their characters are not
            // taken as operators or braces; they are put back into the items afterwards in the
            // same order.
            filterString = StringFilter.ExtractRangeExpressions(filterString, out rangeExprMatches);

            for (int i = 0; i < filterString.Length; i++)
            {
                char currentChar = filterString[i];

                if (currentChar == '(' && !IsEscaped(i, filterString))
                {
                    // Find matching close brace

                    int matchingCloseBrace = GetMatchingCloseBrace(i, filterString);
                    subCriteria.Add(filterString.Substring(i, (matchingCloseBrace - i) + 1));

                    // Jumps to the closing brace so the loop's increment moves to the character
                    // after the group.
                    i = matchingCloseBrace;
                }
                else if (IsStringFilterOperator(currentChar) && !IsEscaped(i, filterString))
                {
                    subCriteria.Add(currentChar.ToString());
                }
                else
                {
                    // A text run ends just before the next unescaped operator or '('; stepping
                    // back one lets the loop's increment land on that character.
                    int filterStartIndex = i;
                    i++;

                    for (; i < filterString.Length; i++)
                    {
                        if ((IsStringFilterOperator(filterString[i]) || filterString[i] == '(') && !IsEscaped(i, filterString))
                        {
                            break;
                        }
                    }

                    subCriteria.Add(filterString.Substring(filterStartIndex, (i - filterStartIndex)));
                    i--;
                }
            }

            if (rangeExprMatches != null && rangeExprMatches.Count > 0)
            {
                int matchIndexer = 0;
                for (int i = 0; i < subCriteria.Count; i++)
                {
                    bool wasMatchReplaced = false;
                    string newString = string.Empty;
                    int lastIndxFound = 0;
                    // Each placeholder takes the next match in order, counting across all items,
                    // and the text around it is kept. Example: with matches m1 and m2 and one
                    // placeholder in the first item and one in the third, m1 goes into the first
                    // item and m2 into the third.
                    int indxOfMatch = subCriteria[i].IndexOf(StringFilter.PlaceHolderString, lastIndxFound, StringComparison.Ordinal);
                    while (indxOfMatch > -1)
                    {
                        wasMatchReplaced = true;

                        // Get all the text between the last match index and now
                        int strLength = indxOfMatch - lastIndxFound;
                        if (strLength > 0)
                        {
                            newString = newString + subCriteria[i].Substring(lastIndxFound, strLength);
                        }

                        // Get the corresponding match for this index of a placeholder and replace the placeholder
                        newString = newString + rangeExprMatches[matchIndexer].Value;
                        matchIndexer++;
                        lastIndxFound = indxOfMatch + StringFilter.PlaceHolderString.Length;
                        indxOfMatch = subCriteria[i].IndexOf(StringFilter.PlaceHolderString, lastIndxFound, StringComparison.Ordinal);
                    }

                    // Get the rest of the string if any exists
                    if (lastIndxFound < subCriteria[i].Length)
                    {
                        newString = newString + subCriteria[i].Substring(lastIndxFound);
                    }

                    if (wasMatchReplaced)
                    {
                        subCriteria[i] = newString;
                    }

                    // Stops once every match has been put back.
                    if(matchIndexer >= rangeExprMatches.Count)
                    {
                        break;
                    }
                }
            }

            return subCriteria;
        }

        /// <summary>
        /// Only a one-character string made of '&amp;', '|' or '-' counts as an operator item.
        /// </summary>
        private static bool IsStringFilterOperator(string filterOperator)
        {
            if (string.IsNullOrEmpty(filterOperator) || filterOperator.Length != 1)
            {
                return false;
            }

            return IsStringFilterOperator(filterOperator[0]);
        }

        private static bool IsStringFilterOperator(char filterOperator)
        {
            if ('&' == filterOperator || '|' == filterOperator || '-' == filterOperator)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the matching close brace closing the open brace at the specified index
        /// </summary>
        private static int GetMatchingCloseBrace(int openBrace, string stringToSearch)
        {
            // Counts nesting from the opening brace, which raises the level to 1, and returns the
            // unescaped ')' that closes level 1, or -1 if there is none. Example: for "(a(b))"
            // starting at index 0 the result is 5.
            int hierarchyLevel = 0;

            for (int i = openBrace; i < stringToSearch.Length; i++)
            {
                char currentChar = stringToSearch[i];

                /*This occurs if we get an open brace*/
                if (currentChar == '(' && !IsEscaped(i, stringToSearch))
                {
                    hierarchyLevel++;
                }
                /*This occurs when we find a close brace*/
                else if (currentChar == ')' && !IsEscaped(i, stringToSearch))
                {
                    /*Compare against hierarchy level (else is for catching mismatched open and close braces)*/
                    if (hierarchyLevel == 1)
                    {
                        /*Return found brace*/
                        return i;
                    }
                    else
                    {
                        /*We have found a closing brace for a level(or so we've been assuming)*/
                        hierarchyLevel--;
                    }
                }
            }
            /*Matching close brace not found*/

            return -1;
        }

        /// <summary>
        /// Returns string without starting and ending extraniouse parenthesis
        /// For example, passing "(view=8000))" will return "view=8000)"
        /// </summary>
        private static string StripExtraParenthesis(string filterString)
        {
            // Tracks unescaped '(' positions on a list used as a stack. A ')' with no open brace
            // is removed; a matched pair is removed when its ')' is followed by a non-operator
            // character or the pair spans the whole string, but kept when its '(' follows an
            // operator; '(' left unmatched are removed at the end. Examples: "(a)" gives "a",
            // "(a)&b" and "x&(a)" come back unchanged, and "(a" gives "a".
            List<int> parenthsisLocations = new List<int>();
            for (int i = 0; i < filterString.Length; i++)
            {
                char currentChar = filterString[i];

                /*This occurs if we get an open brace*/
                if (currentChar == '(' && !IsEscaped(i, filterString))
                {
                    parenthsisLocations.Add(i);
                }
                else if (currentChar == ')' && !IsEscaped(i, filterString))
                {
                    bool isMatch = false;
                    int openBrace = -1;
                    if (parenthsisLocations.Count <= 0)
                    {
                        isMatch = true;
                    }
                    else
                    {
                        // Last instance in the list would correspond to this closing parenthesis
                        openBrace = parenthsisLocations[parenthsisLocations.Count - 1];
                    }

                    if(!isMatch)
                    {
                        if(filterString.Length > i+1 && !IsStringFilterOperator(filterString[i+1]))
                        {
                            isMatch = true;
                        }

                        if (openBrace - 1 > -1)
                        {
                            if (IsStringFilterOperator(filterString[openBrace - 1]))
                            {
                                isMatch = false;
                            }
                        }
                        else if(i == filterString.Length - 1)
                        {
                            isMatch = true;
                        }
                    }

                    if(isMatch)
                    {
                        if (i > -1 && i < filterString.Length)
                        {
                            filterString = filterString.Remove(i,1);
                        }
                        if (openBrace > -1 && openBrace < filterString.Length)
                        {
                            filterString = filterString.Remove(openBrace,1);
                        }

                        // After characters are removed, the scan steps back so the characters that
                        // shifted left are still visited.
                        i = i - 2;
                    }

                    // The pair's '(' leaves the stack whether or not it was removed; for a ')'
                    // without an open brace, removing -1 finds nothing.
                    parenthsisLocations.Remove(openBrace);
                }
            }

            int parenthLeft = parenthsisLocations.Count;
            while (parenthLeft > 0)
            {
                // Remove any left over parenthesis
                int paranIndex = parenthsisLocations[parenthLeft - 1];
                if (paranIndex > -1 && paranIndex < filterString.Length)
                {
                    filterString = filterString.Remove(paranIndex, 1);
                }

                parenthsisLocations.RemoveAt(parenthLeft-1);
                parenthLeft = parenthsisLocations.Count;
            }

            return filterString;
        }

        /// <summary>
        /// Indicates whether the charcter at the specified indexOfCharacterToCheck is escaped
        /// </summary>
        private static bool IsEscaped(int indexOfCharacterToCheck, string stringToCheck)
        {
            // Only the single preceding character is checked, so a backslash directly before a
            // character escapes it, and the first character is never escaped.
            if (indexOfCharacterToCheck == 0)
            {
                /*If the first character is an escape character by itself*/
                return false;
            }

            if (stringToCheck[indexOfCharacterToCheck - 1] == '\\')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses the filter string and returns and array of WhereCriteria instances, one for each subfilter
        /// </summary>
        private static WhereCriterion ProcessStringFilter(IECProperty property, string filterString, bool notOperator)
        {
            // Extra parentheses are stripped, then the result is split. With more than one item, a
            // WhereCriteria group is built by recursing into each non-operator item, so a
            // parenthesized item is stripped and split again one level deeper.
            filterString = StripExtraParenthesis(filterString);
            List<string> subCriteria = SplitFilterStringIntoSubFiltersAndOperators(filterString);

            if (subCriteria.Count > 1)
            {
                // process subCriteria
                WhereCriteria retVal = new WhereCriteria();

                for (int i = 0; i < subCriteria.Count; i++)
                {
                    string filter = subCriteria[i];

                    if (IsStringFilterOperator(filter))
                    {
                        // skip operators
                        continue;
                    }

                    bool modifiedNotOperator = notOperator;

                    bool addLogicalOp = false;
                    char logicalOp = '\0';

                    // Only the item directly before decides: '|' sets OR, '&' sets AND, and '-'
                    // negates the item instead of setting an operator. Example: "a&b|c" gives LIKE
                    // a, LIKE b with AND before it, and LIKE c with OR before it.
                    if (i > 0 && IsStringFilterOperator(subCriteria[i - 1]))
                    {
                        // The last character was an operator so add it between the WhereCriterion instances
                        addLogicalOp = true;
                        logicalOp = subCriteria[i - 1][0];

                        if ('-' == logicalOp)
                        {
                            // invert the not
                            modifiedNotOperator = true;
                        }
                    }

                    retVal.Add(ProcessStringFilter(property, filter, modifiedNotOperator));

                    // No operator is set before the first entry, before a negated entry, or
                    // anywhere inside a group that is negated as a whole.
                    if (retVal.Count > 1 && !modifiedNotOperator && addLogicalOp)
                    {
                        if (logicalOp == '|')
                        {
                            retVal.SetLogicalOperatorBefore(retVal.Count - 1, LogicalOperator.OR);
                        }
                        else
                        {
                            retVal.SetLogicalOperatorBefore(retVal.Count - 1, LogicalOperator.AND);
                        }
                    }
                }

                return retVal;
            }
           
            FilterExpression filterExpression = null;

            // A single item becomes one LIKE or NOTLIKE expression on the property, with the item
            // text, escape backslashes included, as the pattern.
            if (notOperator)
            {
                filterExpression = new FilterExpression(RelationalOperator.NOTLIKE, property, filterString);
            }
            else
            {
                filterExpression = new FilterExpression(RelationalOperator.LIKE, property, filterString);
            }

            return filterExpression;
        }

        /// <summary>
        /// This method returns a list of WhereCriterion instances that is a split of the supplied string filter
        /// The operators '&' (and), '|' (or) and '-' (not) are supported.  These characters can be escaped with a '\'
        /// </summary>
        public static WhereCriteria CreateWhereCriteriaForStringFilter(IECProperty property, string filterValue, RelationalOperator relationalOperator)
        {
            if (filterValue == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("filterValue"));
            }
            // Only LIKE and NOTLIKE are accepted; NOTLIKE negates the whole parsed filter.
            if (RelationalOperator.NOTLIKE != relationalOperator &&
                RelationalOperator.LIKE != relationalOperator)
            {
                throw ThrowingPolicy.Apply(new ArgumentException("Expecting RelationalOperator.LIKE or RelationalOperator.NOTLIKE", "relationalOperator"));
            }

            WhereCriteria retVal = new WhereCriteria();

            // A value wrapped in double quotes becomes an exact EQ match with the quotes cut off.
            // For "\"abc\"" the value is "abc". A lone quote character is not treated as wrapped.
            if (filterValue.Length > 1 && filterValue.StartsWith("\"",StringComparison.CurrentCulture) && filterValue.EndsWith("\"",StringComparison.CurrentCulture))
            {
                // Do exact match

                var filExp= new FilterExpression(RelationalOperator.EQ, property,
                                                filterValue.Substring(1, filterValue.Length - 2));
                retVal.Add(filExp);
            }
            else
            {
                // ProcessStringFilter returns either a single FilterExpression or a nested
                // WhereCriteria group, which is added as one entry.
                WhereCriterion whereCriterion = ProcessStringFilter(property, filterValue, (RelationalOperator.NOTLIKE == relationalOperator));

                if (whereCriterion != null)
                {
                    retVal.Add(whereCriterion);
                }
            }

            return retVal;
        }

        /// <summary>
        /// This method returns a list of WhereCriterion instances that is a split of the supplied string filter
        /// The operators '&' (and), '|' (or) and '-' (not) are supported.  These characters can be escaped with a '\'
        /// </summary>
        public static WhereCriteria CreateWhereCriteriaForStringFilter(IECProperty property, string filterValue)
        {
            // Defaults to a LIKE filter.
            return CreateWhereCriteriaForStringFilter(property, filterValue, RelationalOperator.LIKE);
        }
        #endregion
    }
}
