using System.Collections;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Questions about classes and their properties. Two classes are equal when they have the
    /// same name in schemas of the same full name; two properties when they have the same name
    /// and type.
    /// </summary>
    public static class CCLanHelper
    {
        #region Properties

        /// <summary>
        /// Returns the properties of all the classes, inherited ones included: those of the first
        /// class, then those of the others whose name has not appeared yet.
        /// </summary>
        public static List<IECProperty> GetProperties(IEnumerable<ICCLan> classes)
        {
            List<IECProperty> properties = new List<IECProperty>();
            foreach (ICCLan ccLan in classes)
            {
                foreach (IECProperty property in ccLan)
                {
                    if (!properties.Exists(delegate(IECProperty present) { return present.Name == property.Name; }))
                    {
                        properties.Add(property);
                    }
                }
            }
            return properties;
        }

        /// <summary>
        /// Returns the properties of the first class, inherited ones included, that every other
        /// class has too (an equal property of the same name).
        /// </summary>
        public static List<IECProperty> GetCommonProperties(IEnumerable<ICCLan> classes)
        {
            List<IECProperty> properties = new List<IECProperty>();
            List<ICCLan> classList = new List<ICCLan>(classes);
            if (classList.Count == 0)
            {
                return properties;
            }

            foreach (IECProperty property in classList[0])
            {
                if (Contains(classList, property))
                {
                    properties.Add(property);
                }
            }
            return properties;
        }

        /// <summary>
        /// Returns the number of properties of the class, inherited ones included.
        /// </summary>
        public static int CountECProperties(ICCLan ccLan)
        {
            int count = 0;
            IEnumerator properties = ccLan.GetEnumerator(true);
            while (properties.MoveNext())
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Returns the classes that have the property (an equal property of the same name).
        /// </summary>
        public static List<ICCLan> FilterClassesByProperty(List<ICCLan> classes, IECProperty property)
        {
            return classes.FindAll(delegate(ICCLan ccLan) { return HasProperty(ccLan, property); });
        }

        /// <summary>
        /// Tells whether every one of the classes has the property (an equal property of the same
        /// name).
        /// </summary>
        public static bool Contains(IEnumerable<ICCLan> classes, IECProperty property)
        {
            foreach (ICCLan ccLan in classes)
            {
                if (!HasProperty(ccLan, property))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool HasProperty(ICCLan ccLan, IECProperty property)
        {
            IECProperty own = ccLan[property.Name];
            return own != null && AreEqual(own, property);
        }

        /// <summary>
        /// Returns the property an access string names on the class, or null. A related property
        /// accessor ("Relationship:0:Class.Property") is resolved through
        /// <see cref="CCLRelationshipUtility.ParseRelatedPropertyAccessor"/> with the schema
        /// context (or instance); otherwise the names separated by '.' lead through struct
        /// properties, an array index ("[n]") after a name being ignored.
        /// </summary>
        public static IECProperty FindECProperty(ICCLan ccLan, string accessor, object schemaContext)
        {
            if (CCLRelationshipUtility.IsRelationshipAccessor(accessor))
            {
                List<RelatedClassSpecifier> specifiers;
                IECProperty relatedProperty;
                CCLRelationshipUtility.ParseRelatedPropertyAccessor(accessor, ccLan, schemaContext, out specifiers, out relatedProperty);
                return relatedProperty;
            }

            return FindProperty(ccLan, accessor);
        }

        /// <summary>
        /// Returns the property an access string names on the class, or null: the names separated
        /// by '.' lead through struct properties, an array index ("[n]") after a name being
        /// ignored.
        /// </summary>
        internal static IECProperty FindProperty(ICCLan ccLan, string accessString)
        {
            IECProperty property = null;
            ICCLan current = ccLan;
            foreach (string part in accessString.Split('.'))
            {
                if (current == null)
                {
                    return null;
                }
                int bracket = part.IndexOf('[');
                property = current[bracket < 0 ? part : part.Substring(0, bracket)];
                if (property == null)
                {
                    return null;
                }

                IECType type = property.Type;
                IECArrayType arrayType = type as IECArrayType;
                current = (arrayType != null ? arrayType.ElementType : type) as ICCLan;
            }
            return property;
        }

        #endregion

        #region Relationships

        /// <summary>
        /// Tells whether every one of the classes can be at the end of the specifier's
        /// relationship that the related class is not at: the target end when the related
        /// direction is backward, either end when it is either, otherwise the source end.
        /// Constraint classes derived from a class count, as a polymorphic search of the class
        /// finds their instances.
        /// </summary>
        public static bool IsRelationshipClassCommon(IEnumerable<ICCLan> classes, RelatedClassSpecifier specifier)
        {
            RelationshipEndpoint endpoint = RelationshipEndpoint.Source;
            if (specifier.RelatedDirection == RelatedInstanceDirection.Backward)
            {
                endpoint = RelationshipEndpoint.Target;
            }
            else if (specifier.RelatedDirection == RelatedInstanceDirection.Either)
            {
                endpoint = RelationshipEndpoint.Both;
            }
            foreach (ICCLan ccLan in classes)
            {
                if (!IsClassSupported(ccLan, true, specifier.RelationshipClass, endpoint))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tells whether the class can be at the endpoint of the relationship class (at either
        /// end for <see cref="RelationshipEndpoint.Both"/>). When polymorphic, a constraint class
        /// derived from the class counts too.
        /// </summary>
        public static bool IsClassSupported(ICCLan ccLan, bool polymorphic, ICCLRelationshipClass relationshipClass, RelationshipEndpoint endpoint)
        {
            if (endpoint != RelationshipEndpoint.Target && IsClassSupported(ccLan, polymorphic, relationshipClass.Source))
            {
                return true;
            }
            return endpoint != RelationshipEndpoint.Source && IsClassSupported(ccLan, polymorphic, relationshipClass.Target);
        }

        private static bool IsClassSupported(ICCLan ccLan, bool polymorphic, ICCLRelationshipConstraint constraint)
        {
            if (constraint.SupportsClass(ccLan))
            {
                return true;
            }
            if (polymorphic)
            {
                foreach (ICCLRelationshipConstraintClass constraintClass in constraint.GetClasses())
                {
                    if (constraintClass.Class.Is(ccLan))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Equality

        /// <summary>
        /// Tells whether two properties have the same name and equal types: the same primitive
        /// type name, equal struct classes, or arrays of equal element types.
        /// </summary>
        public static bool AreEqual(IECProperty first, IECProperty second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first == null || second == null || first.Name != second.Name)
            {
                return false;
            }
            return AreEqual(first.Type, second.Type);
        }

        private static bool AreEqual(IECType first, IECType second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first == null || second == null)
            {
                return false;
            }

            IECArrayType firstArray = first as IECArrayType;
            IECArrayType secondArray = second as IECArrayType;
            if (firstArray != null || secondArray != null)
            {
                return firstArray != null && secondArray != null && AreEqual(firstArray.ElementType, secondArray.ElementType);
            }

            ICCLan firstClass = first as ICCLan;
            ICCLan secondClass = second as ICCLan;
            if (firstClass != null || secondClass != null)
            {
                return firstClass != null && secondClass != null && AreEqual(firstClass, secondClass);
            }
            return first.Name == second.Name;
        }

        /// <summary>
        /// Tells whether two classes have the same name and belong to schemas of the same full
        /// name (or both to none).
        /// </summary>
        public static bool AreEqual(ICCLan first, ICCLan second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first == null || second == null || first.Name != second.Name)
            {
                return false;
            }
            if (first.Schema == null || second.Schema == null)
            {
                return first.Schema == null && second.Schema == null;
            }
            return first.Schema.FullName == second.Schema.FullName;
        }

        #endregion
    }
}
