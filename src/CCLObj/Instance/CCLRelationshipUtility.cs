using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Reads and follows relationship accessors. A relationship accessor is a chain of
    /// "[RelationshipClass]:[0/1]:[RelatedClass]" steps separated by '.', optionally followed by a
    /// property access string of the last related class, for example
    /// "DocumentParent:0:Folder.Name" or "R1:1:A.R2:0:B.Struct.Member". 0 follows the relationship
    /// forward (to its target), 1 backward (to its source). Class names are resolved with
    /// CCLObj.ResolveClass, so they may be qualified as "SchemaName::ClassName"; unqualified names
    /// are looked up in the schema of the class the step starts from.
    /// </summary>
    public static class CCLRelationshipUtility
    {
        private const string ForwardMarker = ":0:";
        private const string BackwardMarker = ":1:";
        private const string InvalidAccessorMessageId = "InvalidRelationshipAccessorExceptionMessage";

        /// <summary>
        /// One step of a relationship accessor, with its class names not yet resolved.
        /// </summary>
        private struct AccessorStep
        {
            internal string RelationshipClassName;
            internal RelatedInstanceDirection Direction;
            internal string RelatedClassName;
        }

        #region Parsing

        /// <summary>
        /// Gets whether the accessor starts with a relationship step.
        /// </summary>
        public static bool IsRelationshipAccessor(string accessor)
        {
            string propertyAccessor;
            return accessor != null && SplitAccessor(accessor, out propertyAccessor).Count > 0;
        }

        /// <summary>
        /// Resolves the relationship steps of an accessor; a property part after them is ignored.
        /// </summary>
        /// <param name="accessor">The accessor.</param>
        /// <param name="schema">The schema unqualified names of the first step are looked up in.</param>
        /// <param name="schemaContext">The schema context for CCLObj.ResolveClass.</param>
        /// <param name="specifiers">One specifier per step; empty when the accessor has no step.</param>
        public static void ParseRelatedClassAccessor(string accessor, ICCFWork schema, object schemaContext, out List<RelatedClassSpecifier> specifiers)
        {
            string propertyAccessor;
            specifiers = ResolveSteps(SplitAccessor(accessor, out propertyAccessor), schema, schemaContext);
        }

        /// <summary>
        /// Resolves the relationship steps of an accessor and the property its property part names
        /// in the last related class (or in the context class when there is no step). For a nested
        /// access string such as "Struct.Member" the property is the member.
        /// </summary>
        /// <param name="accessor">The accessor.</param>
        /// <param name="contextClass">The class the accessor starts from.</param>
        /// <param name="schemaContext">The schema context for CCLObj.ResolveClass.</param>
        /// <param name="specifiers">One specifier per step.</param>
        /// <param name="property">The property, or null when the accessor names none that exists.</param>
        public static void ParseRelatedPropertyAccessor(string accessor, ICCLan contextClass, object schemaContext, out List<RelatedClassSpecifier> specifiers, out IECProperty property)
        {
            string propertyAccessor;
            List<AccessorStep> steps = SplitAccessor(accessor, out propertyAccessor);
            specifiers = ResolveSteps(steps, contextClass.Schema, schemaContext);

            ICCLan propertyClass = (specifiers.Count == 0) ? contextClass : specifiers[specifiers.Count - 1].RelatedClass;
            property = String.IsNullOrEmpty(propertyAccessor) ? null : CCLanHelper.FindProperty(propertyClass, propertyAccessor);
        }

        /// <summary>
        /// Gets the constraint of the parent end of a parent relationship. A child is related to its
        /// parent in the forward direction (the child is the source), so this is the target
        /// constraint.
        /// </summary>
        public static ICCLRelationshipConstraint GetParentConstraint(ICCLRelationshipClass relationshipClass)
        {
            return relationshipClass.Target;
        }

        /// <summary>
        /// Splits an accessor into its relationship steps and the property access string after
        /// them (null when there is none).
        /// </summary>
        private static List<AccessorStep> SplitAccessor(string accessor, out string propertyAccessor)
        {
            List<AccessorStep> steps = new List<AccessorStep>();
            string rest = accessor;
            while (rest != null)
            {
                int dot = rest.IndexOf('.');
                string step = (dot < 0) ? rest : rest.Substring(0, dot);

                RelatedInstanceDirection direction = RelatedInstanceDirection.Forward;
                int marker = step.IndexOf(ForwardMarker, StringComparison.Ordinal);
                if (marker <= 0)
                {
                    direction = RelatedInstanceDirection.Backward;
                    marker = step.IndexOf(BackwardMarker, StringComparison.Ordinal);
                }
                if (marker <= 0)
                {
                    break;
                }

                AccessorStep accessorStep;
                accessorStep.RelationshipClassName = step.Substring(0, marker);
                accessorStep.Direction = direction;
                accessorStep.RelatedClassName = step.Substring(marker + ForwardMarker.Length);
                steps.Add(accessorStep);

                rest = (dot < 0) ? null : rest.Substring(dot + 1);
            }

            propertyAccessor = rest;
            return steps;
        }

        /// <summary>
        /// Resolves the classes of the steps. Each step after the first looks unqualified names up
        /// in the schema of the related class of the step before.
        /// </summary>
        private static List<RelatedClassSpecifier> ResolveSteps(List<AccessorStep> steps, ICCFWork schema, object schemaContext)
        {
            List<RelatedClassSpecifier> specifiers = new List<RelatedClassSpecifier>(steps.Count);
            foreach (AccessorStep step in steps)
            {
                ICCLRelationshipClass relationshipClass = CCLObj.ResolveClass(step.RelationshipClassName, schemaContext, schema) as ICCLRelationshipClass;
                if (relationshipClass == null)
                {
                    throw ThrowingPolicy.Apply(new CCLObjException.ClassNotFound(step.RelationshipClassName));
                }

                ICCLan relatedClass = CCLObj.ResolveClass(step.RelatedClassName, schemaContext, schema);
                specifiers.Add(new RelatedClassSpecifier(relationshipClass, step.Direction, relatedClass));
                schema = relatedClass.Schema;
            }
            return specifiers;
        }

        #endregion

        #region Values

        /// <summary>
        /// Gets the value an accessor names from an instance, following its relationship steps
        /// through the first related instance of each step. A plain access string is read from the
        /// instance itself.
        /// </summary>
        /// <returns>The value, or null when the instance is null, a related instance is missing or the
        /// value is not allocated.</returns>
        public static IECPropertyValue GetRelatedPropertyValue(ICCLInstance instance, string accessor, object schemaContext)
        {
            ICCLInstance resultInstance = null;
            return GetRelatedPropertyValue(instance, accessor, schemaContext, false, false, ref resultInstance);
        }

        /// <summary>
        /// Gets the value an accessor names from an instance, following its relationship steps.
        /// </summary>
        /// <param name="instance">The instance the accessor starts from.</param>
        /// <param name="accessor">The accessor.</param>
        /// <param name="schemaContext">The schema context for resolving the classes of the steps.</param>
        /// <param name="create">Whether missing related instances and values are created: a missing
        /// related instance is created with a new relationship from the instance before it.</param>
        /// <param name="multiple">Whether all related instances of a step are searched for one that has
        /// the value, instead of only the first.</param>
        /// <param name="resultInstance">Receives the instance holding the value; left unchanged when
        /// there is no value.</param>
        /// <returns>The value, or null.</returns>
        public static IECPropertyValue GetRelatedPropertyValue(ICCLInstance instance, string accessor, object schemaContext, bool create, bool multiple, ref ICCLInstance resultInstance)
        {
            if (instance == null)
            {
                return null;
            }

            string propertyAccessor;
            List<AccessorStep> steps = SplitAccessor(accessor, out propertyAccessor);
            List<RelatedClassSpecifier> specifiers = ResolveSteps(steps, instance.ClassDefinition.Schema, schemaContext);
            return FindRelatedValue(instance, specifiers, 0, propertyAccessor, create, multiple, ref resultInstance);
        }

        /// <summary>
        /// Makes the instance related to another through the last step of a relationship accessor:
        /// relationships of that step to other instances are removed, and a relationship to the
        /// related instance is added unless one exists. A null related instance only removes. The
        /// steps before the last are followed through their first related instances, which are
        /// created when missing.
        /// </summary>
        public static void SetRelatedInstance(ICCLInstance instance, string accessor, ICCLInstance relatedInstance, object schemaContext)
        {
            string propertyAccessor;
            List<AccessorStep> steps = SplitAccessor(accessor, out propertyAccessor);
            if (steps.Count == 0)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ArgumentError(InvalidAccessorMessageId, "accessor"));
            }

            List<RelatedClassSpecifier> specifiers = ResolveSteps(steps, instance.ClassDefinition.Schema, schemaContext);
            ICCLInstance current = instance;
            for (int i = 0; i < specifiers.Count - 1; i++)
            {
                current = GetFirstRelatedInstance(current, specifiers[i]);
            }

            RelatedClassSpecifier last = specifiers[specifiers.Count - 1];
            ICCLRelationshipInstanceCollection relationships = current.GetRelationshipInstances();
            bool related = false;
            foreach (ICCLRelationshipInstance relationship in new List<ICCLRelationshipInstance>(relationships.GetRelationshipInstances(last.RelationshipClass, last.RelatedDirection, last.RelatedClass)))
            {
                ICCLInstance otherEnd = ReferenceEquals(relationship.Source, current) ? relationship.Target : relationship.Source;
                if (!related && relatedInstance != null && CCLInstanceHelper.AreEqual(otherEnd, relatedInstance))
                {
                    related = true;
                }
                else
                {
                    relationships.Remove(relationship);
                }
            }

            if (!related && relatedInstance != null)
            {
                relationships.Add(last.RelationshipClass, last.RelatedDirection, relatedInstance, Guid.NewGuid().ToString());
            }
        }

        private static IECPropertyValue FindRelatedValue(ICCLInstance current, List<RelatedClassSpecifier> specifiers, int step, string propertyAccessor, bool create, bool multiple, ref ICCLInstance resultInstance)
        {
            if (step == specifiers.Count)
            {
                IECPropertyValue value = String.IsNullOrEmpty(propertyAccessor) ? null : current.FindPropertyValue(propertyAccessor, create, false, false);
                if (value != null)
                {
                    resultInstance = current;
                }
                return value;
            }

            RelatedClassSpecifier specifier = specifiers[step];
            ICCLInstance first = null;
            foreach (ICCLInstance related in current.GetRelationshipInstances().GetRelatedInstances(specifier.RelationshipClass, specifier.RelatedDirection, specifier.RelatedClass))
            {
                if (!multiple)
                {
                    first = related;
                    break;
                }

                IECPropertyValue value = FindRelatedValue(related, specifiers, step + 1, propertyAccessor, false, true, ref resultInstance);
                if (value != null)
                {
                    return value;
                }
                if (first == null)
                {
                    first = related;
                }
            }

            if (first == null)
            {
                if (!create)
                {
                    return null;
                }
                first = CreateRelatedInstance(current, specifier);
            }
            else if (multiple && !create)
            {
                return null;
            }

            return FindRelatedValue(first, specifiers, step + 1, propertyAccessor, create, multiple, ref resultInstance);
        }

        /// <summary>
        /// Gets the first instance related through a step, creating one when there is none.
        /// </summary>
        private static ICCLInstance GetFirstRelatedInstance(ICCLInstance current, RelatedClassSpecifier specifier)
        {
            foreach (ICCLInstance related in current.GetRelationshipInstances().GetRelatedInstances(specifier.RelationshipClass, specifier.RelatedDirection, specifier.RelatedClass))
            {
                return related;
            }
            return CreateRelatedInstance(current, specifier);
        }

        /// <summary>
        /// Creates an instance of the related class of a step and relates the instance to it with a
        /// new relationship.
        /// </summary>
        private static ICCLInstance CreateRelatedInstance(ICCLInstance current, RelatedClassSpecifier specifier)
        {
            ICCLInstance related = specifier.RelatedClass.CreateInstance();
            current.GetRelationshipInstances().Add(specifier.RelationshipClass, specifier.RelatedDirection, related, Guid.NewGuid().ToString());
            return related;
        }

        #endregion
    }
}
