/*
 * Serves paged ContentServiceElement items to the presentation layer and turns them into editable
 * instances or DataSets. Every constructor ends in a session or repository-connection base
 * constructor. Each then sets the change-set baseline flag, builds the presentation adapter and
 * keeps the content group, and finally marks the container instance-backed if its first element
 * wraps an ICCLInstance. Instances handed out for editing are merged into one lazily created
 * ChangeSet. Its commit and revert events, and the value and array-count events of its instances,
 * are re-raised as container events. DataSet export uses an optional per-element mapper extension,
 * otherwise one result table with columns from the content group's field display infos; most
 * public members throw ObjectDisposedException after Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Data;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Standards;
using RENRALIO.CCLObj.UI;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation.View;

namespace RENRALIO.EC.Presentation.Content
{
    /// <summary>
    /// Only the content group is a data member; the change set, adapter, cached flags and event
    /// handlers are not serialized, and AttachToRemoteService rebuilds the adapter after
    /// attachment.
    /// </summary>
    [DataContract]
    public class ContentServicePageableContainer : PageableContainer<ContentServiceElement>,
                                                   IPageableContainerExposingDataSets,
                                                   IDisposable
    {
        /// <summary>
        /// Name of the single table filled by the generic instance mapping; PopulateResultSet
        /// creates it once per DataSet and reuses it for later rows.
        /// </summary>
        internal const string RESULTS_TABLENAME = "ContentServiceResultsTable";

        /// <summary>
        /// Supplies the field display infos that define the result columns and the HasRelatedFields
        /// setting; set to null on dispose.
        /// </summary>
        [DataMember]
        private ContentGroup m_contentGroup;

        /// <summary>
        /// Created on first use by GetPersistenceChangeSet, directly or through AddToChangeSet, and
        /// disposed with the container; until then it stays null and RevertChanges does nothing.
        /// </summary>
        private ChangeSet m_changeSet = null;

        /// <summary>
        /// Set once by CheckInstanceBacked at construction; IsReadOnly returns its negation.
        /// </summary>
        private bool m_isInstanceBacked = false;

        // Cache whether the view uses relationships because
        // the Instance GetRelationshipInstances GetRelatedInstances method
        // actually retrieves instances from BaseData backing.  If BaseData
        // isn't used and a page of instances has already been cached then 
        // this caches unnecessary relationship information.
        private Nullable<bool> m_hasRelatedFields;


        /// <summary>
        /// Converts elements into presentation instances; replaced when the container attaches to a
        /// remote service.
        /// </summary>
        private ContentGroupToPresentationInstanceAdapter m_adapter;

        /// <summary>
        /// The commit and revert events pass this container to their handlers, not the change set
        /// that fired them.
        /// </summary>
        public event ContainerEventHandler ContainerChangesCommitted;
        public event ContainerModificationHandler ContainerModified;
        public event ContainerEventHandler ContainerChangesReverted;

        /// <summary>
        /// Hooked to the change set in GetPersistenceChangeSet and unhooked in Dispose; it drops
        /// the change set argument and reports this container.
        /// </summary>
        private void ChangeSetComitted(ChangeSet changeSet)
        {
            if(ContainerChangesCommitted != null)
                ContainerChangesCommitted(this);
        }

        private void ChangeSetReverted(ChangeSet changeSet)
        {
            if(ContainerChangesReverted != null)
                ContainerChangesReverted(this);
        }

        /// <summary>
        /// Hooked on each instance handed out by the list getters; events without a property value
        /// are dropped, so these handlers never raise ContainerModified with null.
        /// </summary>
        private void InstancePropertyValueChanged(object sender, ECPropertyValueChangedEventArgs args)
        {
            if(args != null && args.PropertyValue != null)
                RaiseContainerModified(args.PropertyValue);
        }

        private void InstanceArrayCountChanged(object sender, ECArrayCountChangedEventArgs args)
        {
            if (args != null && args.Array != null)
                RaiseContainerModified(args.Array);
        }

        /// <summary>
        /// Session constructor that the other session overloads reach; the adapter and content
        /// group are stored before CheckInstanceBacked reads the first element through the base
        /// class.
        /// </summary>
        public ContentServicePageableContainer(ECSession session, int elementCount, int pageSize,IPageableContainerDataSupplier<ContentServiceElement> supplier, ContentGroup contentGroup)
             : base(session, elementCount, pageSize, supplier)
        {
            PersistenceChangeSetBaselineEnabled = true;
            m_adapter = new ContentGroupToPresentationInstanceAdapter(this);
            m_contentGroup = contentGroup;

            CheckInstanceBacked();
        }

        /// <summary>
        /// Connection constructor that every connection overload reaches; it repeats the session
        /// constructor's setup.
        /// </summary>
        public ContentServicePageableContainer(RepositoryConnection connection, int elementCount, int pageSize, int numberOfPreviousPagesToCache, IPageableContainerDataSupplier<ContentServiceElement> supplier, ContentGroup contentGroup)
            : base(connection, elementCount, pageSize, numberOfPreviousPagesToCache, supplier)
        {
            PersistenceChangeSetBaselineEnabled = true;
            m_adapter = new ContentGroupToPresentationInstanceAdapter(this);
            m_contentGroup = contentGroup;

            CheckInstanceBacked();
        }

        public ContentServicePageableContainer(RepositoryConnection connection, int elementCount, int pageSize, IPageableContainerDataSupplier<ContentServiceElement> supplier, ContentGroup contentGroup)
            : this(connection, elementCount, pageSize, -1, supplier, contentGroup)
        { }

        /// <summary>
        /// A plain enumerable is read as a forward cursor, and each item is wrapped with no mapper
        /// assembly or type, so GetAsDataSet maps it generically.
        /// </summary>
        public ContentServicePageableContainer(RepositoryConnection connection, int elementCount, int pageSize, IEnumerable supplier, ContentGroup contentGroup)
            : this(connection, elementCount, pageSize, new ForwardCursorDataSupplier<ContentServiceElement>(ConvertToContentServiceElement(supplier)), contentGroup)
        { }

        public ContentServicePageableContainer(ECSession session, int elementCount, int pageSize, IEnumerable supplier, ContentGroup contentGroup)
            : this(session, elementCount, pageSize, new ForwardCursorDataSupplier<ContentServiceElement>(ConvertToContentServiceElement(supplier)), contentGroup)
        { }

        /// <summary>
        /// Random-access instance suppliers are wrapped so the base container receives
        /// ContentServiceElement items.
        /// </summary>
        public ContentServicePageableContainer(ECSession session, int elementCount, int pageSize, IPageableContainerRandomAccessDataSupplier<ICCLInstance> supplier, ContentGroup contentGroup)
            : this(session, elementCount, pageSize, new InstanceToContentServiceElementDataSupplier(supplier), contentGroup)
        { }

        public ContentServicePageableContainer(RepositoryConnection connection, int elementCount, int pageSize, IPageableContainerRandomAccessDataSupplier<ICCLInstance> supplier, ContentGroup contentGroup)
            : this(connection, elementCount, pageSize, new InstanceToContentServiceElementDataSupplier(supplier), contentGroup)
        { }

        public ContentServicePageableContainer(RepositoryConnection connection, int elementCount, int pageSize, int numberOfPreviousPagesToCache, IPageableContainerRandomAccessDataSupplier<ICCLInstance> supplier, ContentGroup contentGroup)
            : this(connection, elementCount, pageSize, numberOfPreviousPagesToCache, new InstanceToContentServiceElementDataSupplier(supplier), contentGroup)
        { }

        /// <summary>
        /// Iterator: items are wrapped only as the cursor enumerates them, and the source is not
        /// read until then.
        /// </summary>
        private static IEnumerable<ContentServiceElement> ConvertToContentServiceElement(IEnumerable supplier)
        {
            foreach(object o in supplier)
            {
                yield return new ContentServiceElement(o, null, null);
            }
        }

        /// <summary>
        /// Unhooks the change set handlers and the instance handlers before disposing the change
        /// set so a late commit, revert or edit cannot raise container events on a disposed
        /// container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Returns at once when Disposed is already true, so a second call unhooks and disposes
            // nothing.
            if(Disposed)
                return;

            if(disposing)
            {
                if(m_changeSet != null)
                {
                    m_changeSet.ChangeSetCommitted -= ChangeSetComitted;
                    m_changeSet.ChangeSetReverted -= ChangeSetReverted;
                    // Every instance the list getters hooked was first passed to AddToChangeSet,
                    // so walking the change set reaches each hooked instance.
                    foreach(ICCLInstance instance in m_changeSet)
                    {
                        instance.ECPropertyValueChanged -= InstancePropertyValueChanged;
                        instance.ECArrayCountChanged -= InstanceArrayCountChanged;
                    }

                    m_changeSet.Dispose();
                }

                m_contentGroup = null;
            }
            base.Dispose(disposing);
        }

        public override void AttachToRemoteService()
        {
            base.AttachToRemoteService();

            m_adapter = new ContentGroupToPresentationInstanceAdapter(this); // the adapter gets the correct repository connection if available.
        }

        /// <summary>
        /// Keeps the supplier while a service client is attached; only a local container allows
        /// early disposal.
        /// </summary>
        protected override bool CanDisposeSupplierEarly
        {
            get
            {
                if(ServiceClient != null)
                    return false;

                return true;
            }
        }

        public void RevertChanges()
        {
            if(Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");

            // Any revert event the change set raises is forwarded by ChangeSetReverted as
            // ContainerChangesReverted.
            if(m_changeSet != null)
                m_changeSet.RevertToBaseline();
        }

        /// <summary>
        /// Index overload: a missing element gives null; otherwise the element overload converts
        /// it.
        /// </summary>
        public ICCLInstance GetElementAsCCLInstance(int index)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");
        
            ContentServiceElement critter = GetElement(index);
        
            if(critter == null)
                return null;
        
            return GetElementAsCCLInstance(critter);
        }
        
        public ICCLInstance GetElementAsCCLInstance(ContentServiceElement element)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");
        
            if(element == null)
                return null;
        
            // The adapter does the conversion; unlike the list getters, nothing is added to the
            // change set or hooked here.
            return m_adapter.GetElementAsCCLInstance(element);
        }

        /// <summary>
        /// Same disposal and null rules as GetElementAsCCLInstance, but the adapter returns its
        /// flyweight form.
        /// </summary>
        public ICCLInstance GetElementAsFlyweightAdapterInstance(ContentServiceElement element)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");
        
            if (element == null)
                return null;
        
            return m_adapter.GetElementAsFlyweightAdapterInstance(element);
        }
        
        public ICCLInstance GetElementAsFlyweightAdapterInstance(int index)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");
        
            ContentServiceElement critter = GetElement(index);
            if (critter == null)
                return null;
        
            return GetElementAsFlyweightAdapterInstance(critter);
        }


        /// <summary>
        /// Every instance in the list joins the change set and gets handlers that raise
        /// ContainerModified, once however often the list is asked for.
        /// </summary>
        public CCLInstanceList GetElementAsCCLInstanceList(int index)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");

            ContentServiceElement element = GetElement(index);
            
            if(element == null)
                return null;

            // Elements that do not hold a CCLInstanceList give null here, while the lightweight
            // variant returns an empty list.
            CCLInstanceList list = element.Element as CCLInstanceList;
            if(list != null)
            {
                foreach(ICCLInstance li in list)
                {
                    // Joining the change set first lets Dispose find and unhook this instance
                    // later.
                    AddToChangeSet(li);

                    // Removed first, so a list asked for again does not report each edit twice.
                    li.ECPropertyValueChanged -= InstancePropertyValueChanged;
                    li.ECPropertyValueChanged += InstancePropertyValueChanged;

                    li.ECArrayCountChanged -= InstanceArrayCountChanged;
                    li.ECArrayCountChanged += InstanceArrayCountChanged;
                }
            }
            return list;
        }

        public CCLInstanceList GetElementAsLightweightCCLInstanceList(int index)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");

            ContentServiceElement element = GetElement(index);
            
            if(element == null)
                return null;

            CCLInstanceList list = element.Element as CCLInstanceList;
            // A new list is returned even when the element holds no CCLInstanceList, so callers
            // get an empty list instead of null.
            CCLInstanceList lightweightList = new CCLInstanceList();
            if(list != null)
            {
                lightweightList.Has2DData = list.Has2DData;
                lightweightList.Has3DData = list.Has3DData;
                foreach(ICCLInstance li in list)
                {
                    // The returned list holds adapter instances, but the change set and the
                    // handlers track the original li, not the adapter instance.
                    lightweightList.Add(m_adapter.GetElementAsCCLInstance(new ContentServiceElement(li, null, null)));
                    AddToChangeSet(li);

                    // Removed first, so a list asked for again does not report each edit twice.
                    li.ECPropertyValueChanged -= InstancePropertyValueChanged;
                    li.ECPropertyValueChanged += InstancePropertyValueChanged;

                    li.ECArrayCountChanged -= InstanceArrayCountChanged;
                    li.ECArrayCountChanged += InstanceArrayCountChanged;
                }
            }

            return lightweightList;
        }

        /// <summary>
        /// Returns false with a null instance for a missing element; otherwise reports whether the
        /// element wraps an ICCLInstance.
        /// </summary>
        public bool TryGetBackedICCLInstance(int index, out ICCLInstance instance)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");

            instance = null;

            ContentServiceElement element = GetElement(index);

            if(element == null)
                return false;

            return element.TryGetBackedICCLInstance(out instance);
        }

        /// <summary>
        /// Walks every page's elements, skipping null slots; each non-null element must hold an
        /// ICCLInstance, as the direct cast throws InvalidCastException otherwise. The disposal
        /// check happens in the first AddToChangeSet call.
        /// </summary>
        public void AddAllToChangeSet()
        {
            foreach(ContentServiceElement e in ElementsInAllPages)
            {
                if (e != null)
                    AddToChangeSet((ICCLInstance)e.Element);
            }
        }

        public void AddToChangeSet(ICCLInstance instance)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");

            // Creating the change set through GetPersistenceChangeSet also hooks its commit and
            // revert handlers.
            if (m_changeSet == null)
                m_changeSet = GetPersistenceChangeSet();

            // The membership check ends the recursion below: an instance is added before its
            // related instances are visited, so a cycle of relationships stops when it comes back
            // to one already present.
            if(!m_changeSet.InChangeSet(instance))
            {
                m_changeSet.Add(instance, ChangeSetElementState.Existing, HasRelatedFields);

                // Must now add related instances to changeset.  We can not call AddAllToChangeSet because this is a merge only to 
                // the current changeset.
                if (HasRelatedFields)
                {
                    // Related instances are followed only when HasRelatedFields is true, each
                    // through this same method.
                    foreach (ICCLInstance relatedInstance in instance.GetRelationshipInstances().GetRelatedInstances())
                        AddToChangeSet(relatedInstance);
                }
            }
        }

        /// <summary>
        /// Computed on first read and then fixed; a null content group counts as having related
        /// fields, so relationships are followed unless the group says otherwise.
        /// </summary>
        private bool HasRelatedFields
        {
            get
            {
                if(m_hasRelatedFields == null)
                    m_hasRelatedFields = (ContentGroup == null) ? true : ContentGroup.HasRelatedFields;

                return m_hasRelatedFields.Value;
            }
        }

        public DataSet GetAllAsDataSet()
        {
            return GetAllAsDataSet(false);
        }
        
        public DataSet GetAllAsDataSet(bool getFormattedValues)
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");
        
            IEnumerable<ContentServiceElement> elements;
            // With a service client the elements of all pages come from the server; otherwise from
            // this container's own pages.
            if(ServiceClient != null) // Get it from the server
                elements = EnumerableAdapter.Create<ContentServiceElement>(ServiceClient.ElementsInAllPages());
            else // get it locally
                elements = ElementsInAllPages;
        
            return GetAsDataSet(elements, getFormattedValues);
        }
        
        public DataSet GetPageAsDataSet()
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");
        
            if(ServiceClient != null)
            {
                // If the container retrieval was initiated to check this, make sure the page loads to check the count.
                if (Count > 0)
                    ServiceClient.GotoPage(CurrentPage);

                IEnumerable<ContentServiceElement> elements = EnumerableAdapter.Create<ContentServiceElement>(ServiceClient.ElementsInCurrentPage());

                return GetAsDataSet(elements, false);
            }
            else
                return GetAsDataSet(ElementsInCurrentPage, false);
        }


        /// <summary>
        /// Builds one DataSet from the elements, skipping nulls and creating the DataSet on the
        /// first non-null one. The mapper is resolved again only when an element's assembly or type
        /// differs from the previous element's, so a run with the same names reuses it. For
        /// example, elements with null assembly and type match the initial nulls, skip resolution
        /// and use the generic mapping.
        /// </summary>
        private DataSet GetAsDataSet(IEnumerable<ContentServiceElement> elements, bool useFormattedValues)
        {
            DataSet retval = null;

            string lastMapperAssembly = null;
            string lastMapperType = null;

            IElementToDatasetMapper elementToDatasetMapper = null;
            Type mapperImplementationType = null;
            Array extensionObjects = null;

            ECPropertyValueDisplayStringGetter displayStringGetter = null;
            if (useFormattedValues)
                displayStringGetter = new ECPropertyValueDisplayStringGetter();

            foreach(ContentServiceElement e in elements)
            {
                if(e == null)
                    continue;

                if (retval == null)
                    retval = new DataSet();

                // Type.GetType is called with throwOnError and ignoreCase true, so a name that
                // cannot be resolved throws rather than giving null.
                if (lastMapperAssembly != e.ElementToDatasetMapperAssembly || lastMapperType != e.ElementToDatasetMapperType)
                {
                    // Extension point for mapping elements to the data set.
                    mapperImplementationType = Type.GetType(e.ElementToDatasetMapperType + ", " + e.ElementToDatasetMapperAssembly, true, true);
                        
                    if (mapperImplementationType != null)
                    {
                        // Get sharable instance of extension.
                        extensionObjects = ExtensionDirectory.GetSharedImplementationsOf(mapperImplementationType);
                        // The mapper is reset when a new type has no shared implementation, so
                        // those elements use the generic mapping.
                        elementToDatasetMapper = null;
                        // Only the first shared implementation is used, and only if it implements
                        // IElementToDatasetMapper; otherwise the mapper stays null.
                        if (extensionObjects.Length > 0)
                            elementToDatasetMapper = extensionObjects.GetValue(0) as IElementToDatasetMapper;
                    }

                    // Recorded even when no mapper was found, so later elements with the same
                    // names skip the lookup and keep the generic mapping.
                    lastMapperAssembly = e.ElementToDatasetMapperAssembly;
                    lastMapperType = e.ElementToDatasetMapperType;
                }

                // If there isn't an extension, use the generic instances-to-result set approach
                if (elementToDatasetMapper == null)
                {
                    // Without a mapper, elements that do not hold an ICCLInstance are left out of
                    // the DataSet.
                    if (e.Element is ICCLInstance)
                    {
                        MapInstanceToDataSet(e, retval, displayStringGetter);
                    }
                }
                // Otherwise, we're relying on the a consuming extension.
                else
                {
                    // The extension receives this container's connection and content group and
                    // writes into the DataSet itself, choosing its own tables.
                    elementToDatasetMapper.AddElementToDataset(Connection, m_contentGroup, e.Element, retval);
                }
            }
        
            // An empty container gets an empty result table with the field columns only.
            if (retval == null)
                PopulateResultSet(ref retval, useFormattedValues); // flag to override since headers are used only here, and not for editing
        
            // Never null: empty input yields a DataSet holding the field-column table, or no
            // tables when the content group is missing or has no field infos.
            return retval;
        }

        /// <summary>
        /// Creates the DataSet if needed even when it then returns null, so the caller's reference
        /// is always set. The table is built once per DataSet, so ignoreFieldType from the first
        /// call fixes its column types.
        /// </summary>
        private DataTable PopulateResultSet(ref DataSet resultSet, bool ignoreFieldType)
        {
            if (resultSet == null)
                resultSet = new DataSet();

            if (m_contentGroup == null)
                return null;

            if(m_contentGroup.FieldDisplayInfos == null || m_contentGroup.FieldDisplayInfos.Count == 0)
                return null;

            DataTable table = null;
            if (!resultSet.Tables.Contains(RESULTS_TABLENAME))
            {
                table = new DataTable(RESULTS_TABLENAME);
                AddColumnsByFieldInfo(table, m_contentGroup.FieldDisplayInfos, ignoreFieldType);
                resultSet.Tables.Add(table);
            }
            else
                table = resultSet.Tables[RESULTS_TABLENAME];

            return table;
        }

        private void MapInstanceToDataSet(ContentServiceElement csElement, DataSet resultSet, ECPropertyValueDisplayStringGetter displayStringGetter)
        {
            if (csElement == null)
                return;

            // Formatting is on exactly when a display-string getter was passed, and the same flag
            // gives the result table string columns, the DataColumn default.
            bool useFormattedValue = (displayStringGetter != null);

            DataTable resultTable = PopulateResultSet(ref resultSet, useFormattedValue);
            if (resultTable == null)
                return;
        
            ICCLInstance inst = csElement.Element as ICCLInstance;
        
            DataRow row = resultTable.NewRow();
        
            // The schema context is looked up once per element and only with a connection; without
            // one, null is passed to the property lookup.
            object schemaContext = null;
            if (Connection != null)
                schemaContext = PersistenceServiceFactory.GetService().GetSchemaContext(Connection);
        
            // Set values for instance
            string accessor;
            IECPropertyValue value;
            object rawValue;
            // Label and custom fields are filled only for an instance and skip the accessor
            // lookup; other fields use PropertyAccessor, and a null property value leaves the cell
            // DBNull.
            foreach (FieldDisplayInfo fieldInfo in m_contentGroup.FieldDisplayInfos)
            {
                if (fieldInfo.IsInstanceLabelField)
                {
                    if (inst != null)
                        row[fieldInfo.Name] = InstanceLabel.Get(inst);

                    continue;
                }
                if (fieldInfo.IsCustomField)
                {
                    if (inst != null)
                        row[fieldInfo.Name] = fieldInfo.GetCustomFieldValue(inst);

                    continue;
                }

                accessor = fieldInfo.PropertyAccessor;

                value = CCLRelationshipUtility.GetRelatedPropertyValue(inst, accessor, schemaContext);

                if (value == null)
                    continue;

                if (useFormattedValue)
                    row[fieldInfo.Name] = displayStringGetter.GetDisplayString(value);
                else
                {
                    // In native mode a value with no native form also leaves the cell DBNull.
                    if (value.TryGetNativeValue(out rawValue))
                        row[fieldInfo.Name] = rawValue;
                }
            }
        
            resultTable.Rows.Add(row);
        }

        /// <summary>
        /// Typed variant: each column takes the field's Type.
        /// </summary>
        public static void AddColumnsByFieldInfo(DataTable dataTable, List<FieldDisplayInfo> fieldDisplayInfos)
        {
            AddColumnsByFieldInfo(dataTable, fieldDisplayInfos, false);
        }
        /// <summary>
        /// Columns are named by field Name with Label as caption. A name already present keeps its
        /// first column, so duplicates add one column; with ignoreFieldType the DataType stays the
        /// DataColumn default, string.
        /// </summary>
        public static void AddColumnsByFieldInfo(DataTable dataTable, List<FieldDisplayInfo> fieldDisplayInfos, bool ignoreFieldType)
        {
            DataColumn column = null;

            foreach (FieldDisplayInfo fieldInfo in fieldDisplayInfos)
            {
                column = new DataColumn(fieldInfo.Name);
                column.Caption = fieldInfo.Label;

                // ignore the type when getting formated values because we want them as strings
                if (!ignoreFieldType)
                    column.DataType = fieldInfo.Type;

                // Populate the column names
                if (!dataTable.Columns.Contains(column.ColumnName))
                    dataTable.Columns.Add(column);
            }
        }

        /// <summary>
        /// Read only when the change set is first created, so a later change does not affect an
        /// existing change set; every constructor sets it to true.
        /// </summary>
        public bool PersistenceChangeSetBaselineEnabled { get; set; }

        /// <summary>
        /// Creates the change set once and hooks its commit and revert events; later calls return
        /// the same instance.
        /// </summary>
        public ChangeSet GetPersistenceChangeSet()
        {
            if (Disposed)
                throw new ObjectDisposedException("ContentServicePageableContainer");

            if(m_changeSet == null)
            {
                m_changeSet = new ChangeSet(PersistenceChangeSetBaselineEnabled);
                m_changeSet.ChangeSetCommitted += ChangeSetComitted;
                m_changeSet.ChangeSetReverted += ChangeSetReverted;
            }

            return m_changeSet;
        }

        /// <summary>
        /// True exactly when the first element at construction did not wrap an ICCLInstance, which
        /// includes an empty container.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (Disposed)
                    throw new ObjectDisposedException("ContentServicePageableContainer");

                return (!IsCCLInstanceBacked); 
            }
        }

        public ContentGroup ContentGroup
        {
            get
            {
                if (Disposed)
                    throw new ObjectDisposedException("ContentServicePageableContainer");

                return m_contentGroup;
            }
        }

        public bool IsCCLInstanceBacked
        {
            get
            {
                if (Disposed)
                    throw new ObjectDisposedException("ContentServicePageableContainer");

                return m_isInstanceBacked;
            }
            protected set
            {
                m_isInstanceBacked = value;
            }
        }

        /// <summary>
        /// Only index 0 is inspected, once, at construction; later pages or elements do not change
        /// the flag.
        /// </summary>
        private void CheckInstanceBacked()
        {
            bool result = false;
            if(Count > 0)
            {
                int index = 0;
                ICCLInstance instance;
                result = TryGetBackedICCLInstance(index, out instance);
            }

            IsCCLInstanceBacked = result;
        }

        /// <summary>
        /// Passes the changed value along with this container; with no handler attached nothing is
        /// raised.
        /// </summary>
        internal void RaiseContainerModified(IECPropertyValue args)
        {
            if (ContainerModified != null)
                ContainerModified(this, args);
        }

        public delegate void ContainerEventHandler(ContentServicePageableContainer container);
        public delegate void ContainerModificationHandler(ContentServicePageableContainer container, IECPropertyValue propValue);
    }
}
