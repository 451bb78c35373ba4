// Part of the stand-in repository plug-in: the folder hierarchy of a repository as its presentation providers show it.
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.ECSystem.Repository;

namespace StandInRepository
{
    /// <summary>
    /// The hierarchy of the repository of a connection, read from its <see cref="RepositoryStore"/>:
    /// a folder holds the folders and documents whose folder or document parent relationship leads
    /// to it; the top level holds every instance no folder holds. Callers lock the store while
    /// they read through it.
    /// </summary>
    internal class RepositoryHierarchy
    {
        #region Fields

        private readonly RepositoryConnection m_connection;
        private readonly RepositoryStore m_store;
        private readonly ICCLRelationshipClass m_folderParentClass;
        private readonly ICCLRelationshipClass m_documentParentClass;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the hierarchy of the repository a connection of this plug-in carries.
        /// </summary>
        internal RepositoryHierarchy(RepositoryConnection connection, RepositoryStore store)
        {
            m_connection = connection;
            m_store = store;
            m_folderParentClass = RepositoryStandardClassesHelper.FolderParentRelationshipClass(connection);
            m_documentParentClass = RepositoryStandardClassesHelper.DocumentParentRelationshipClass(connection);
        }

        /// <summary>
        /// Gets the hierarchy of the repository of a connection of this plug-in; gives false for a
        /// connection of another plug-in.
        /// </summary>
        internal static bool TryCreate(RepositoryConnection connection, out RepositoryHierarchy hierarchy)
        {
            RepositoryStore store;
            hierarchy = RepositoryStore.TryGetFrom(connection, out store) ? new RepositoryHierarchy(connection, store) : null;
            return hierarchy != null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the store, which callers lock while they read.
        /// </summary>
        internal RepositoryStore Store
        {
            get { return m_store; }
        }

        #endregion

        #region Instances

        /// <summary>
        /// Returns the stored instance the key names by its id and, when it has one, its class
        /// name; null when the repository holds none.
        /// </summary>
        internal StoredInstance Find(IECKey key)
        {
            StoredInstance stored = key == null || key.InstanceId == null ? null : m_store.FindInstance(key.InstanceId);
            if (stored == null || (key.ClassName != null && key.ClassName != stored.Instance.ClassDefinition.Name))
            {
                return null;
            }
            return stored;
        }

        /// <summary>
        /// Tells whether the instance is of the repository's folder class.
        /// </summary>
        internal bool IsFolder(StoredInstance stored)
        {
            return InstanceDescriptors.IsFolder(m_connection, stored);
        }

        /// <summary>
        /// Tells whether the instance is of the repository's document class.
        /// </summary>
        internal bool IsDocument(StoredInstance stored)
        {
            ICCLan documentClass = RepositoryStandardClassesHelper.DocumentClass(m_connection);
            return documentClass != null && stored.Instance.ClassDefinition.Is(documentClass);
        }

        /// <summary>
        /// Returns the folder holding the instance, or null when it is at the top level.
        /// </summary>
        internal StoredInstance GetParent(StoredInstance child)
        {
            return InstanceDescriptors.GetParent(m_store, child, m_folderParentClass)
                ?? InstanceDescriptors.GetParent(m_store, child, m_documentParentClass);
        }

        /// <summary>
        /// Returns the instances the folder holds, or the top-level instances when the folder is
        /// null, in the order the repository holds them.
        /// </summary>
        internal List<StoredInstance> GetChildren(StoredInstance folder)
        {
            List<StoredInstance> children = new List<StoredInstance>();
            foreach (StoredInstance stored in m_store.Instances)
            {
                StoredInstance parent = GetParent(stored);
                if (folder == null ? parent == null : parent == folder)
                {
                    children.Add(stored);
                }
            }
            return children;
        }

        /// <summary>
        /// Returns the contents of a selection: for each selected item naming a folder, the
        /// instances the folder holds; for an item naming another instance, that instance. Without
        /// a selection, the top-level instances. Items naming no instance of the repository add
        /// nothing; an instance is listed once.
        /// </summary>
        internal List<StoredInstance> GetContents(IAUISelectionControl selectionControl)
        {
            if (selectionControl == null || selectionControl.SelectedDisplayItems == null)
            {
                return GetChildren(null);
            }

            List<StoredInstance> contents = new List<StoredInstance>();
            foreach (AUIDisplayItem item in selectionControl.SelectedDisplayItems)
            {
                StoredInstance stored = item == null ? null : Find(item.Key);
                if (stored == null)
                {
                    continue;
                }
                foreach (StoredInstance content in IsFolder(stored) ? GetChildren(stored) : new List<StoredInstance> { stored })
                {
                    if (!contents.Contains(content))
                    {
                        contents.Add(content);
                    }
                }
            }
            return contents;
        }

        #endregion

        #region Presentation

        /// <summary>
        /// Returns the label of an instance: the name of a folder or document as its standard
        /// name property holds it, or else its instance label.
        /// </summary>
        internal static string GetLabel(StoredInstance stored)
        {
            ICCLan ccLan = stored.Instance.ClassDefinition;
            FolderPropertiesDescriptor folderProperties = StandardPropertiesHelper.GetFolderPropertiesDescriptor(ccLan);
            FilePropertiesDescriptor fileProperties = StandardPropertiesHelper.GetFilePropertiesDescriptor(ccLan);
            string nameProperty = folderProperties != null ? folderProperties.FolderName : fileProperties != null ? fileProperties.FileName : null;
            IECPropertyValue name = nameProperty == null ? null : stored.Instance.GetPropertyValue(nameProperty);
            return name == null || name.IsNull ? InstanceLabel.Get(stored.Instance) : name.StringValue;
        }

        #endregion
    }
}
