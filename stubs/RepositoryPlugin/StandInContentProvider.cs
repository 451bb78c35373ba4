// Part of the stand-in repository plug-in: the instances a selection of a repository shows.
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Plugin;
using RENRALIO.EC.Presentation.Content;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace StandInRepository
{
    /// <summary>
    /// The content provider of the stand-in plug-in. The contents of a selection are the instances
    /// a selected folder holds and the other selected instances themselves (without a selection,
    /// the top-level instances); a content group gets those of the classes its queries search, as
    /// copies the caller may edit and commit. Groups without queries and connections of other
    /// plug-ins get nothing.
    /// </summary>
    [ECExtension]
    public class StandInContentProvider : ContentProvider
    {
        #region Identity and policy

        /// <summary>
        /// Returns the identifier of the stand-in plug-in.
        /// </summary>
        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
        {
            return StandInPlugin.GetIdentifier();
        }

        /// <summary>
        /// Tells that the provider updates the contents it gives.
        /// </summary>
        public override void GetProviderPolicy(ContentServicePolicy policy, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
            if (policyAssertions.Contains(ContentServicePolicy.PolicyAssertionNames.SupportsUpdate))
            {
                policy.SupportsUpdate = new SupportsUpdatePolicyAssertion(true);
            }
        }

        #endregion

        #region Contents

        /// <summary>
        /// Adds a container of the group's instances among the contents of the selection, when
        /// there are any, and returns their number.
        /// </summary>
        public override int GetContents(RepositoryConnection connection, IList<ContentProviderPageableContainer> contentProviderPageableContainers,
            ContentGroup contentGroup, IAUISelectionControl selectionControl, int pageSize, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            if (contentGroup.Queries == null || !RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return 0;
            }
            lock (hierarchy.Store)
            {
                return AddContainer(connection, contentProviderPageableContainers, contentGroup, hierarchy.GetContents(selectionControl), pageSize);
            }
        }

        /// <summary>
        /// Reads the group's contents of the selection again when a change record names a
        /// selected instance, an instance among the contents or an instance the repository no
        /// longer holds, or when a relationship record has such an instance at an end.
        /// </summary>
        public override ContentUpdateStatus UpdateContents(RepositoryConnection connection, IList<ContentProviderPageableContainer> updatedContentProviderPageableContainers,
            out int totalNumberOfElementsInUpdatedContainer, ContentGroup contentGroup, IAUISelectionControl selectionControl, int pageSize,
            IDictionary<IECKey, InstanceChangeRecord> instanceChangeRecords, IDictionary<IECKey, RelationshipChangeRecord> relationshipChangeRecords,
            IExtendedParameters extendedParameters)
        {
            totalNumberOfElementsInUpdatedContainer = 0;
            RepositoryHierarchy hierarchy;
            if (contentGroup.Queries == null || !RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return ContentUpdateStatus.NothingToUpdate;
            }
            lock (hierarchy.Store)
            {
                List<StoredInstance> contents = hierarchy.GetContents(selectionControl);
                List<string> ids = new List<string>();
                foreach (StoredInstance stored in contents)
                {
                    ids.Add(stored.Id);
                }
                if (selectionControl != null && selectionControl.SelectedDisplayItems != null)
                {
                    foreach (AUIDisplayItem item in selectionControl.SelectedDisplayItems)
                    {
                        if (item != null && item.Key != null)
                        {
                            ids.Add(item.Key.InstanceId);
                        }
                    }
                }

                bool concerned = false;
                foreach (InstanceChangeRecord record in instanceChangeRecords.Values)
                {
                    concerned = concerned || IsConcerned(hierarchy, ids, record.InstanceIdBeforeChange)
                        || (record.InstanceAfterChange != null && IsConcerned(hierarchy, ids, record.InstanceAfterChange.InstanceId));
                }
                foreach (RelationshipChangeRecord record in relationshipChangeRecords.Values)
                {
                    concerned = concerned || IsConcerned(hierarchy, ids, record.SourceInstanceIdBeforeChange) || IsConcerned(hierarchy, ids, record.TargetInstanceIdBeforeChange);
                }
                if (!concerned)
                {
                    return ContentUpdateStatus.NothingToUpdate;
                }

                totalNumberOfElementsInUpdatedContainer = AddContainer(connection, updatedContentProviderPageableContainers, contentGroup, contents, pageSize);
                return ContentUpdateStatus.Update;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Adds a container of copies of the contents of the group's classes, when there are
        /// any, and returns their number.
        /// </summary>
        private static int AddContainer(RepositoryConnection connection, IList<ContentProviderPageableContainer> containers, ContentGroup contentGroup,
            List<StoredInstance> contents, int pageSize)
        {
            List<object> elements = new List<object>();
            foreach (StoredInstance stored in contents)
            {
                if (IsInGroup(stored, contentGroup))
                {
                    elements.Add(InstanceValues.Copy(stored.Instance));
                }
            }
            if (elements.Count > 0)
            {
                containers.Add(new ContentProviderPageableContainer(contentGroup, connection, elements.Count, pageSize,
                    new ListBasedRandomCursorDataSupplier<object>(elements)));
            }
            return elements.Count;
        }

        /// <summary>
        /// Tells whether an instance is of a class a query of the group searches.
        /// </summary>
        private static bool IsInGroup(StoredInstance stored, ContentGroup contentGroup)
        {
            foreach (ECQuery query in contentGroup.Queries)
            {
                foreach (SearchClass searchClass in query.SearchClasses)
                {
                    if (RepositoryStore.IsOfClass(stored.Instance.ClassDefinition, searchClass.Class, searchClass.IsPolymorphic))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool IsConcerned(RepositoryHierarchy hierarchy, List<string> ids, string instanceId)
        {
            return instanceId != null && (ids.Contains(instanceId) || hierarchy.Store.FindInstance(instanceId) == null);
        }

        #endregion
    }
}
