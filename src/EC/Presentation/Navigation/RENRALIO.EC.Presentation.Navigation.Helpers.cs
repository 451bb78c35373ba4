/*
 * Stores and reads navigation metadata on display items through their extended data: a node
 * relationship info, a first-repeat flag and a parent-node link, each through its own accessor
 * type. Parent links set here form the chain that CheckForNodeInThePath walks upward to find an
 * ancestor with the same key as the item. IsRootNode asks the navigation service for the root
 * nodes and scans all of them. NodeRelationshipIsRecursive compares two relationship infos and
 * uses GetParentRelationshipCardinality to pick which end's cardinality governs the answer.
 */
using System;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Presentation.Navigation
{
    public static class NavigationHelper
    {
        public static void SetNodeRelationshipInfo(RENRALIO.EC.AbstractUI.AUIDisplayItem item, NodeRelationshipInfo relationshipInfo)
        {
            if (item == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("item"));
            }
            
            if (relationshipInfo == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relationshipInfo"));
            }

            // The value is written through the setter view of the extended data, while
            // GetNodeRelationshipInfo reads the ExtendedData view; both go through
            // NodeRelationshipInfoAccessor, so a value set here can be read back there.
            NodeRelationshipInfoAccessor.SetIn(item.ExtendedDataValueSetter, relationshipInfo);
        }

        public static NodeRelationshipInfo GetNodeRelationshipInfo(RENRALIO.EC.AbstractUI.AUIDisplayItem item)
        {
            if (item == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("item"));
            }

            NodeRelationshipInfo value = null;
            // A missing entry yields null rather than an exception, so callers must handle null.
            if (NodeRelationshipInfoAccessor.TryGetFrom(item.ExtendedData, out value))
            {
                return value;
            }
            else
            {
                return null;
            }
        }

        public static bool GetFirstRepeat(RENRALIO.EC.AbstractUI.AUIDisplayItem item)
        {
            if (item == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("item"));
            }

            bool value = false;
            // The success flag is ignored, and the initial false does not survive because an out
            // argument is always assigned by the callee; the result is whatever the accessor
            // writes when no flag is stored.
            FirstRepeatValueAccessor.TryGetFrom(item.ExtendedData, out value);
            return value;
        }

        public static void SetFirstRepeat(RENRALIO.EC.AbstractUI.AUIDisplayItem item, bool firstRepeat)
        {
            if (item == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("item"));
            }
            FirstRepeatValueAccessor.SetIn(item.ExtendedDataValueSetter, firstRepeat);
        }

        public static void SetParentNode(RENRALIO.EC.AbstractUI.AUIDisplayItem item, RENRALIO.EC.AbstractUI.AUIDisplayItem parentNode)
        {
            if (item == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("item"));
            }

            // A null parent is rejected; to detach an item from its parent, use RemoveParentNode
            // instead.
            if (parentNode == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("parentNode"));
            }

            ParentNodeAccessor.SetIn(item.ExtendedDataValueSetter, parentNode);
        }

        public static RENRALIO.EC.AbstractUI.AUIDisplayItem GetParentNode(RENRALIO.EC.AbstractUI.AUIDisplayItem item)
        {
            if (item == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("item"));
            }

            RENRALIO.EC.AbstractUI.AUIDisplayItem value = null;
            // An item with no parent link gives null, which ends the upward walk in
            // CheckForNodeInThePath.
            if (ParentNodeAccessor.TryGetFrom(item.ExtendedData, out value))
            {
                return value;
            }
            else
            {
                return null;
            }
        }

        
        public static void RemoveParentNode(RENRALIO.EC.AbstractUI.AUIDisplayItem item)
        {
            if (item == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("item"));
            }
            ParentNodeAccessor.RemoveFrom(item.ExtendedData);
        }

        //Returns true if the node is in the current path
        //the function checks for "objects that relate to objects" hierarchy
        public static bool CheckForNodeInThePath(RENRALIO.EC.AbstractUI.AUIDisplayItem item)
        {
            bool retVal = false;
            // The walk starts at the parent, so the item is never compared with itself; a null
            // item throws from GetParentNode.
            RENRALIO.EC.AbstractUI.AUIDisplayItem parent = NavigationHelper.GetParentNode(item);
            while (parent != null)
            {
                // Keys are compared with Compare, not by reference, so a different item for the
                // same object counts as a repeat; e.g. item key K with parent P and grandparent K
                // returns true at the second step.
                if (item.Key.Compare(parent.Key))
                {
                    retVal = true;
                    break;
                }
                parent = NavigationHelper.GetParentNode(parent);
            }

            return retVal;
        }

        //Returns true if the node is in the root nodes
        public static bool IsRootNode(NavNode node, ECSession session)
        {
            bool retVal = false;
            // The using block disposes the container after the scan, and ElementsInAllPages walks
            // every page.
            using (PageableContainer<NavNode> rootNodes = NavigationServiceFactory.GetService().GetRootNodes(session, 10, null))
            {
                foreach (NavNode rootNode in rootNodes.ElementsInAllPages)
                {
                    // Matching uses the == operator on NavNode, not a key comparison, and the loop
                    // keeps scanning after a match because retVal is only ever set to true.
                    if (rootNode == node)
                    {
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        //Returns true if the node is recursive.
        public static bool NodeRelationshipIsRecursive(NodeRelationshipInfo parentNodeRelationshipInfo, NodeRelationshipInfo childrenNodeRelationshipInfo)
        {

            // Without a parent info there is nothing to recurse from, so the result is false; a
            // missing child info throws instead.
            if (parentNodeRelationshipInfo == null)
            {
                return false;
            }

            if (childrenNodeRelationshipInfo == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("childrenNodeRelationshipInfo"));
            }


            ICCLRelationshipClass parentRelationshipClass = parentNodeRelationshipInfo.RelationshipClass;
            RelatedInstanceDirection parentRelationshipDirection = parentNodeRelationshipInfo.RelationshipDirection;

            ICCLRelationshipClass childRelationshipClass = childrenNodeRelationshipInfo.RelationshipClass;
            RelatedInstanceDirection childRelationDirection = childrenNodeRelationshipInfo.RelationshipDirection;

            ICCLRelationshipCardinality parentCardinality = null;

            // Relationship classes are compared with ==, and only the same class can be recursive.
            if (parentRelationshipClass == childRelationshipClass)
            {
                parentCardinality = GetParentRelationshipCardinality(parentRelationshipClass, parentRelationshipDirection);
                bool child_and_parent_same_direction = (parentRelationshipDirection == childRelationDirection);
                // Following the same class again in the same direction is not treated as
                // recursive.
                if (child_and_parent_same_direction)
                {
                    return false;
                }

                // The directions differ at this point, so the method returns true when the
                // selected end's cardinality is OneOne or ZeroOne and false otherwise; e.g. same
                // class, parent Source and child Target, with a ZeroOne source end, gives true.
                if ((parentCardinality == RelationshipCardinality.OneOne) || (parentCardinality == RelationshipCardinality.ZeroOne))
                {
                    return !child_and_parent_same_direction;
                }
                else
                {
                    return child_and_parent_same_direction;
                }
            }
            else
            {
                // the given relationships have different relationship classes,
                // not recursive
                return false;
            }
        }

        /// <summary>
        /// Selects the end of the relationship class whose cardinality applies to the parent step.
        /// </summary>
        private static ICCLRelationshipCardinality GetParentRelationshipCardinality(ICCLRelationshipClass parentRelationClass, RelatedInstanceDirection parentDirection)
        {
            ICCLRelationshipCardinality parentCardinality = null;

            bool isSourceAsDefined = (parentRelationClass.StrengthDirection == RelatedInstanceDirection.Source);
            bool isSourceProvided = (parentDirection == RelatedInstanceDirection.Source);

            // Taken together, the two conditions depend only on the provided direction: Source
            // selects the source end's cardinality and any other direction selects the target
            // end's, whatever StrengthDirection is.
            if ((isSourceAsDefined && isSourceProvided) || (!isSourceAsDefined && isSourceProvided))
            {
                parentCardinality = parentRelationClass.Source.Cardinality;
            }
            else if ((isSourceAsDefined && !isSourceProvided) || (!isSourceAsDefined && !isSourceProvided))
            {

                parentCardinality = parentRelationClass.Target.Cardinality;
            }

            return parentCardinality;
        }
    }
}
