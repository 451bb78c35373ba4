/*
 * Builds NavNode objects for schemas, classes, relationship classes and instances, and reads back
 * the extra values stored on relationship-class nodes. Each public factory validates its argument,
 * computes expanded and collapsed image monikers, picks a label and a description, and passes them
 * to one private builder that creates the node and records the display item type in its extended
 * data. Relationship-class nodes also carry the parent schema name, parent class name and
 * direction, which the three getters return only after confirming the item type. Instance nodes
 * also receive a read-only snapshot and a reference to the instance.
 */
using System;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;
using RENRALIO.Collections;
using RENRALIO.EC.Presentation.Image;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Presentation.Navigation
{
    #region RelationshipClassDisplayItemNamedValueGetter
    /// <summary>
    /// These empty accessor types tell apart the values that CreateRelationClassNavigationNode
    /// stores on relationship-class nodes.
    /// </summary>
    internal class ParentCCLNameValueAccessor : NamedValueAccessor<ParentCCLNameValueAccessor, string>
    {
    }

    internal class ParentClassNameValueAccessor : NamedValueAccessor<ParentClassNameValueAccessor, string>
    {
    }

    internal class RelationshipDirectionValueAccessor : NamedValueAccessor<RelationshipDirectionValueAccessor, RelatedInstanceDirection>
    {
    }

    /// <summary>
    /// K is the accessor type that stored the value and T is its value type. The nested Accessor
    /// closes NamedValueAccessor&lt;K, T&gt; exactly as K does, so its inherited static TryGetFrom
    /// is the same member that K exposes.
    /// </summary>
    internal class RelationshipClassDisplayItemNamedValueGetter<K, T>
    {
        private class Accessor : NamedValueAccessor<K, T>
        {
        }

        public static T GetValueFromRelationClassDisplayItem(RENRALIO.EC.AbstractUI.AUIDisplayItem relationClassDisplayItem)
        {
            if (relationClassDisplayItem == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relationClassDisplayItem"));
            }
            
            string itemType = string.Empty;
            StandardDisplayItemType.TryGetFrom(relationClassDisplayItem.ExtendedData, out itemType);
            // A missing type entry, or any type other than CCLRelationshipClassItem, is rejected
            // with ArgumentException, so only nodes tagged as relationship-class items, such as
            // those from CreateRelationClassNavigationNode, are accepted.
            if (string.IsNullOrEmpty(itemType) || itemType != StandardDisplayItemType.CCLRelationshipClassItem )
            {
                throw ThrowingPolicy.Apply(new ArgumentException("relationClassNode is not a relation node"));
            }

            
            T returnValue;
            // The success flag is ignored; when the entry is absent, the result is whatever
            // TryGetFrom assigns to the out parameter.
            Accessor.TryGetFrom(relationClassDisplayItem.ExtendedData, out returnValue);
            return returnValue;
        }
    }
    #endregion

    #region NavigationDisplayItemFactory
    public static class NavigationNodeCreationHelper
    {

        private static NavNode CreateNavigationNode(string displayItemType, string schemaName, 
            string className, string id, 
            string description, string displayLabel,
            bool hasChildren, string expandedImageMoniker, string collapsedImageMoniker)
        {
            // Every node built here uses StandardDisplayItemType.TypeSystemName as its type
            // system; the displayItemType argument is not passed to the constructor but is stored
            // in extended data, where the relationship getters check it.
            NavNode node = new NavNode(StandardDisplayItemType.TypeSystemName,schemaName, className, id);
            node.Description = description;
            node.Label = displayLabel;
            node.HasChildren = hasChildren;
            node.CollapsedImageID = collapsedImageMoniker;
            node.ExpandedImageID = expandedImageMoniker;
            StandardDisplayItemType.SetIn(node.ExtendedDataValueSetter,displayItemType);
            return node;
        }
        
        public static NavNode CreateSchemaNavigationNode(ICCFWork schema, bool hasChildren)
        {
            if (schema == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("schema"));
            }
            // Schema images use the ImageKey state constants, whereas the other factories pass the
            // literal strings Expanded and Collapsed.
            string expandImageMoniker = ImageKey.CreateCCFWorkImageMoniker(schema, ImageKey.IMAGE_STATE_EXPANDED);
            string collapsedImageMoniker = ImageKey.CreateCCFWorkImageMoniker(schema, ImageKey.IMAGE_STATE_COLLAPSED);

            string description = schema.Description;
            string displayLabel = schema.DisplayLabel;
            // When the schema has no display label, the full name is used instead, after
            // DecodeFromValidName rewrites it in place through the ref argument.
            if (string.IsNullOrEmpty(displayLabel))
            {
                displayLabel = schema.FullName;
                ECNameValidation.DecodeFromValidName(ref displayLabel);
            }
            
            // The description falls back to the final label, which may itself be the decoded full
            // name.
            if (string.IsNullOrEmpty(description))
            {
                //If the description is empty then use the label
                description = displayLabel;
            }

            // Schema nodes get a null class name and a null id, so the schema full name alone
            // tells them apart.
            return CreateNavigationNode(StandardDisplayItemType.CCFWorkItem, schema.FullName, null, null, description, displayLabel, hasChildren, expandImageMoniker, collapsedImageMoniker);
        }

        public static NavNode CreateClassNavigationNode(ICCLan ccLan, bool hasChildren)
        {
            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("ccLan"));
            }
            string expandImageMoniker = ImageKey.CreateCCLanImageMoniker(ccLan, "Expanded");
            string collapsedImageMoniker = ImageKey.CreateCCLanImageMoniker(ccLan, "Collapsed");
            // Class nodes use the class's schema full name and name with a null id, and the class
            // description and display label are passed as they are, with no fallback.
            NavNode returnNode = CreateNavigationNode(StandardDisplayItemType.CCLanItem, ccLan.Schema.FullName, 
                ccLan.Name, null,ccLan.Description, ccLan.DisplayLabel, hasChildren, expandImageMoniker, collapsedImageMoniker);
            // The priority entry is written only when the class carries the ClassPriority
            // attribute, so readers of NodePriorityData must allow for it being absent.
            ClassPriority priority = EncapsulatedECCustomAttribute<IExtensibleMetadata, ClassPriority>.Get(ccLan);
            if (priority != null)
            {
                NodePriorityData.SetIn(returnNode.ExtendedDataValueSetter, priority.Priority);
            }

            return returnNode;
        }

        public static NavNode CreateRelationClassNavigationNode(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction,
            string parentSchemaFullName, string parentClassName, string parentInstanceId, bool hasChildren)
        {
            if (relationshipClass == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relationshipClass"));
            }


            string expandImageMoniker = ImageKey.CreateCCLRelationshipClassImageMoniker(relationshipClass, "Expanded");
            string collapsedImageMoniker = ImageKey.CreateCCLRelationshipClassImageMoniker(relationshipClass, "Collapsed");
            // The parent instance id becomes the node's id, and the label is the role label for
            // the given direction, so the same relationship class seen from the other direction
            // can get a different label.
            NavNode returnNode = CreateNavigationNode(StandardDisplayItemType.CCLRelationshipClassItem, relationshipClass.Schema.FullName, relationshipClass.Name,
                parentInstanceId, relationshipClass.Description, CCLRelationshipClass.GetRoleLabel(relationshipClass, direction), hasChildren, expandImageMoniker, collapsedImageMoniker);

            // GetParentClassNameFromRelationClassDisplayItem,
            // GetParentCCLNameFromRelationClassDisplayItem and
            // GetRelationshipDirectionFromRelationClassDisplayItem read these three entries back;
            // the parent names are stored unchecked and may be null.
            ParentClassNameValueAccessor.SetIn(returnNode.ExtendedDataValueSetter, parentClassName);
            ParentCCLNameValueAccessor.SetIn(returnNode.ExtendedDataValueSetter, parentSchemaFullName);
            RelationshipDirectionValueAccessor.SetIn(returnNode, direction);
            return returnNode;
        }

        public static string GetParentCCLNameFromRelationClassDisplayItem(RENRALIO.EC.AbstractUI.AUIDisplayItem relationClassDisplayItem)
        {
            return RelationshipClassDisplayItemNamedValueGetter<ParentCCLNameValueAccessor, string>.GetValueFromRelationClassDisplayItem(relationClassDisplayItem);

        }

        public static string GetParentClassNameFromRelationClassDisplayItem(RENRALIO.EC.AbstractUI.AUIDisplayItem relationClassDisplayItem)
        {
            return RelationshipClassDisplayItemNamedValueGetter<ParentClassNameValueAccessor, string>.GetValueFromRelationClassDisplayItem(relationClassDisplayItem);
        }

        public static RelatedInstanceDirection GetRelationshipDirectionFromRelationClassDisplayItem(RENRALIO.EC.AbstractUI.AUIDisplayItem relationClassDisplayItem)
        {
            return RelationshipClassDisplayItemNamedValueGetter<RelationshipDirectionValueAccessor, RelatedInstanceDirection>.GetValueFromRelationClassDisplayItem(relationClassDisplayItem);
        }

        public static NavNode CreateInstanceNavigationNode(ICCLInstance instance, bool hasChildren)
        {
            // Defaults to the instance's own label rather than the display label of its class.
            return CreateInstanceNavigationNode(instance, hasChildren, true);
        }

        public static NavNode CreateInstanceNavigationNode(ICCLInstance instance, bool hasChildren, bool setInstanceLabel)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            string expandImageMoniker = ImageKey.CreateCCLInstanceImageMoniker(instance, "Expanded");
            string collapsedImageMoniker = ImageKey.CreateCCLInstanceImageMoniker(instance, "Collapsed");
            // With setInstanceLabel false, every instance of a class shows the same class label;
            // in both cases the description is left null.
            string label = setInstanceLabel ? InstanceLabel.Get(instance) : instance.ClassDefinition.DisplayLabel;
            
            NavNode returnNode = CreateNavigationNode(StandardDisplayItemType.CCLInstanceItem, instance.ClassDefinition.Schema.FullName, instance.ClassDefinition.Name,
                instance.InstanceId, null, label, hasChildren, expandImageMoniker, collapsedImageMoniker);
            InstanceAttributesAccessor.SetInInstanceAttributes(returnNode, instance);
            // NaturalSortComparer reads this instance reference to break ties between equal labels
            // by instance id when sub-sorting is on.
            returnNode.ICCLInstance = instance;
            return returnNode;

        }
    }
    #endregion

    #region InstanceAttributesAccessor
    /// <summary>
    /// Defines the logic for the instance attributes accessor object
    /// </summary>
    public class InstanceAttributesAccessor : NamedValueAccessor<InstanceAttributesAccessor, InstanceAttributesAccessor>
    {
        /// <summary>
        /// The read-only flag copied from an instance; the accessor type is also the value type it
        /// stores.
        /// </summary>
        bool isReadOnly;

        public bool IsReadOnly
        {
            get{return isReadOnly;}
            set{isReadOnly = value;}
        }

        /// <summary>
        /// Sets the in instance attributes.
        /// </summary>
        /// <param name="navNode">The nav node.</param>
        /// <param name="instance">The instance.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when navNode is null or instance is null.</exception>
        internal static void SetInInstanceAttributes(NavNode navNode, ICCLInstance instance)
        {
            // These checks throw directly instead of going through ThrowingPolicy as the other
            // methods in this document do.
            if (navNode == null)
            {
                throw new ArgumentNullException("navNode");
            }

            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

           
            InstanceAttributesAccessor accessor = new InstanceAttributesAccessor();         
            
            // A bool is copied, so later changes to the instance's IsReadOnly do not show on the
            // node.
            accessor.IsReadOnly = instance.IsReadOnly;
      
            InstanceAttributesAccessor.SetIn(navNode.ExtendedDataValueSetter, accessor);
        }
    }
    #endregion
}
