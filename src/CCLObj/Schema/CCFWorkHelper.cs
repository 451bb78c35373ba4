using System.Collections;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Questions about the relationship classes of schemas, and the schemas a schema refers to.
    /// </summary>
    public static class CCFWorkHelper
    {
        /// <summary>
        /// Returns the relationship classes of the schemas that have at the endpoint (at either
        /// end for <see cref="RelationshipEndpoint.Both"/>) one of the classes or a class they
        /// derive from, each once.
        /// </summary>
        public static IList<ICCLRelationshipClass> GetRelationships(ICCFWork[] schemas, List<ICCLan> classes, RelationshipEndpoint endpoint)
        {
            List<ICCLRelationshipClass> relationships = new List<ICCLRelationshipClass>();
            foreach (ICCFWork schema in schemas)
            {
                foreach (ICCLRelationshipClass relationshipClass in schema.GetRelationshipClasses())
                {
                    if (relationships.Contains(relationshipClass))
                    {
                        continue;
                    }
                    foreach (ICCLan ccLan in classes)
                    {
                        if (CCLanHelper.IsClassSupported(ccLan, false, relationshipClass, endpoint))
                        {
                            relationships.Add(relationshipClass);
                            break;
                        }
                    }
                }
            }
            return relationships;
        }

        /// <summary>
        /// Returns the relationship classes of the schemas that every one of the classes can take
        /// part in at the same end, each once.
        /// </summary>
        public static IList<ICCLRelationshipClass> GetCommonRelationships(IEnumerable<ICCFWork> schemas, IEnumerable<ICCLan> classes)
        {
            List<ICCLRelationshipClass> relationships = new List<ICCLRelationshipClass>();
            foreach (ICCFWork schema in schemas)
            {
                foreach (ICCLRelationshipClass relationshipClass in schema.GetRelationshipClasses())
                {
                    if (!relationships.Contains(relationshipClass)
                        && (SupportsAll(classes, relationshipClass, RelationshipEndpoint.Source)
                            || SupportsAll(classes, relationshipClass, RelationshipEndpoint.Target)))
                    {
                        relationships.Add(relationshipClass);
                    }
                }
            }
            return relationships;
        }

        private static bool SupportsAll(IEnumerable<ICCLan> classes, ICCLRelationshipClass relationshipClass, RelationshipEndpoint endpoint)
        {
            bool any = false;
            foreach (ICCLan ccLan in classes)
            {
                if (!CCLanHelper.IsClassSupported(ccLan, false, relationshipClass, endpoint))
                {
                    return false;
                }
                any = true;
            }
            return any;
        }

        /// <summary>
        /// Returns the schemas that the schema refers to, directly or through others: the schemas
        /// of base classes, of struct property types, of relationship constraint classes and of
        /// custom attributes. A schema comes after the schemas it refers to; the schema itself is
        /// not listed.
        /// </summary>
        internal static IList<ICCFWork> GetReferencedSchemas(ICCFWork schema)
        {
            List<ICCFWork> referenced = new List<ICCFWork>();
            List<ICCFWork> visiting = new List<ICCFWork>();
            AddReferencedSchemas(schema, referenced, visiting);
            referenced.Remove(schema);
            return referenced;
        }

        /// <summary>
        /// Adds the schemas the schema refers to, then the schema itself, to the list unless they
        /// are in it already. A schema being visited is not entered again, so references in a
        /// cycle end there.
        /// </summary>
        internal static void AddReferencedSchemas(ICCFWork schema, List<ICCFWork> schemas, List<ICCFWork> visiting)
        {
            if (schema == null || schemas.Contains(schema) || visiting.Contains(schema))
            {
                return;
            }

            visiting.Add(schema);
            foreach (ICCFWork direct in GetDirectlyReferencedSchemas(schema))
            {
                AddReferencedSchemas(direct, schemas, visiting);
            }
            visiting.Remove(schema);
            schemas.Add(schema);
        }

        private static List<ICCFWork> GetDirectlyReferencedSchemas(ICCFWork schema)
        {
            List<ICCFWork> direct = new List<ICCFWork>();
            AddSchemasOfAttributes(schema.GetCustomAttributes(), schema, direct);
            foreach (ICCLan ccLan in schema.GetClasses())
            {
                foreach (ICCLan baseClass in ccLan.BaseClasses)
                {
                    AddSchema(baseClass.Schema, schema, direct);
                }

                AddSchemasOfAttributes(ccLan.GetCustomAttributes(), schema, direct);

                IEnumerator properties = ccLan.GetEnumerator(false);
                while (properties.MoveNext())
                {
                    IECProperty property = (IECProperty)properties.Current;
                    IECType type = property.Type;
                    IECArrayType arrayType = type as IECArrayType;
                    if (arrayType != null)
                    {
                        type = arrayType.ElementType;
                    }
                    ICCLan structClass = type as ICCLan;
                    if (structClass != null)
                    {
                        AddSchema(structClass.Schema, schema, direct);
                    }
                    AddSchemasOfAttributes(property.GetLocalCustomAttributes(), schema, direct);
                }

                ICCLRelationshipClass relationshipClass = ccLan as ICCLRelationshipClass;
                if (relationshipClass != null)
                {
                    foreach (ICCLRelationshipConstraintClass constraintClass in relationshipClass.Source.GetClasses())
                    {
                        AddSchema(constraintClass.Class.Schema, schema, direct);
                    }
                    foreach (ICCLRelationshipConstraintClass constraintClass in relationshipClass.Target.GetClasses())
                    {
                        AddSchema(constraintClass.Class.Schema, schema, direct);
                    }
                }
            }
            return direct;
        }

        private static void AddSchemasOfAttributes(IEnumerable<ICCLInstance> attributes, ICCFWork schema, List<ICCFWork> direct)
        {
            foreach (ICCLInstance attribute in attributes)
            {
                if (attribute.ClassDefinition != null)
                {
                    AddSchema(attribute.ClassDefinition.Schema, schema, direct);
                }
            }
        }

        private static void AddSchema(ICCFWork referenced, ICCFWork schema, List<ICCFWork> direct)
        {
            if (referenced != null && referenced != schema && !direct.Contains(referenced))
            {
                direct.Add(referenced);
            }
        }
    }
}
