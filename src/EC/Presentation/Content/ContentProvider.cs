/*
 * Gathers tree content from content providers and exposes it to callers as pages of
 * ContentServiceElement. LightweightCustomPrimitiveType sends every typed read and write through
 * three delegates given at construction. ContentProviderPageableContainer is a pageable container
 * of raw objects that also carries a content group, mapper assembly and type names, and a
 * change-set state. ContentServiceInProcess asks each provider that passes a pre-dataset event for
 * such containers, then wraps their items lazily into ContentServiceElements stamped with those
 * values. A single container is served by random access; several are chained through a
 * forward-cursor aggregator, and the adapter feeding that aggregator disposes the containers and
 * their suppliers together.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RENRALIO.EC.Plugin;
using RENRALIO.CCLObj.Lightweight;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj;
using RENRALIO.GeometryNET.Common;
using System.Globalization;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.Presentation.Content
{
    #region private class

    /// <summary>
    /// Primitive type with no storage of its own. The Get methods convert whatever the value
    /// delegate returns, the Try methods rely on the try delegate, and the Set methods pass the
    /// value on boxed. If the set delegate is null, the type is read-only.
    /// </summary>
    internal class LightweightCustomPrimitiveType : LightweightPrimitiveType
    {
        /// <summary>
        /// Returns the raw value for one instance, property and array index. Every non-Try getter
        /// calls it and then converts the result.
        /// </summary>
        public delegate object ValueDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);
        /// <summary>
        /// Returns false when no value is available. Callers read the out value only when it
        /// returns true.
        /// </summary>
        public delegate bool TryValueDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out object actualValue);
        /// <summary>
        /// Receives the value boxed as whatever the setter was called with (string, int, double,
        /// IGeometry or object), so the delegate must do any conversion itself.
        /// </summary>
        public delegate void SetDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, object value);

        private ValueDelegate m_valueDelegate;
        private SetDelegate m_setDelegate;
        private TryValueDelegate m_tryValueDelegate;
        /// <summary>
        /// Reported through NativeCLRType only; nothing here checks the delegate's values against
        /// it.
        /// </summary>
        private Type m_clrType;

        public LightweightCustomPrimitiveType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate, string typeName, Type nativeCLRType)
            : base(typeName)
        {
            m_valueDelegate = valueDelegate;
            m_setDelegate = setDelegate;
            m_tryValueDelegate = tryValueDelegate;
            m_clrType = nativeCLRType;
        }

        public override Type NativeCLRType
        {
            get
            {
                return m_clrType;
            }
        }

        public override string GetStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            // ToString is called on the delegate result directly, so a null value throws
            // NullReferenceException instead of yielding a string.
            return m_valueDelegate(instanceData, propertyData, arrayIndex, propVal).ToString();
        }

        public override int GetIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            // Invariant culture keeps string parsing independent of the user's locale. For
            // example, "42" gives 42, a double 2.5 rounds to 2 by banker's rounding, and a null
            // object gives 0.
            return Convert.ToInt32(m_valueDelegate(instanceData, propertyData, arrayIndex, propVal), CultureInfo.InvariantCulture);
        }

        public override double GetDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            // With invariant culture, the string "1.5" always parses as 1.5, even where the
            // current culture uses a comma as decimal separator.
            return Convert.ToDouble(m_valueDelegate(instanceData, propertyData, arrayIndex, propVal), CultureInfo.InvariantCulture);
        }

        public override object GetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return m_valueDelegate(instanceData, propertyData, arrayIndex, propVal);
        }

        public override IGeometry GetGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            // The 'as' cast turns a non-geometry value into null, whereas TryGetGeometryValue uses
            // a direct cast that throws InvalidCastException.
            return m_valueDelegate(instanceData, propertyData, arrayIndex, propVal) as IGeometry;
        }

        public override bool TryGetStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out string stringValue)
        {
            object value;
            if (m_tryValueDelegate(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                // A true result with a null out value throws here, because ToString is called
                // without a null check.
                stringValue = value.ToString();
                return true;
            }
            else
            {
                stringValue = null;
                return false;
            }
        }

        public override bool TryGetIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out int intValue)
        {
            object value;
            if (m_tryValueDelegate(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                // Conversion failures such as FormatException propagate to the caller; they do not
                // turn into a false result.
                intValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                return true;
            }
            else
            {
                intValue = 0;
                return false;
            }
        }

        public override bool TryGetDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out double doubleValue)
        {
            object value;
            if (m_tryValueDelegate(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                doubleValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            else
            {
                doubleValue = 0;
                return false;
            }
        }

        public override bool TryGetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out object objectValue)
        {
            // The out parameter is filled by the delegate directly and reset to null on failure,
            // so callers never see a partial value.
            if (m_tryValueDelegate(instanceData, propertyData, arrayIndex, propVal, out objectValue))
            {
                return true;
            }
            else
            {
                objectValue = null;
                return false;
            }
        }

        public override bool TryGetGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out IGeometry geometryValue)
        {
            object value;
            if (m_tryValueDelegate(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                // The direct cast throws InvalidCastException when the delegate succeeds with a
                // non-geometry value.
                geometryValue = (IGeometry)value;
                return true;
            }
            else
            {
                geometryValue = null;
                return false;
            }
        }

        public override void SetStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, string value)
        {
            // Every setter makes this same check, so a single null set delegate at construction
            // makes all five setters throw ReadOnly for propVal.
            if (m_setDelegate == null) { throw new CCLObjException.ReadOnly(propVal); }
            m_setDelegate(instanceData, propertyData, arrayIndex, propVal, value);
        }

        public override void SetIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, int value)
        {
            if (m_setDelegate == null) { throw new CCLObjException.ReadOnly(propVal); }
            m_setDelegate(instanceData, propertyData, arrayIndex, propVal, value);
        }

        public override void SetDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, double value)
        {
            if (m_setDelegate == null) { throw new CCLObjException.ReadOnly(propVal); }
            m_setDelegate(instanceData, propertyData, arrayIndex, propVal, value);
        }

        public override void SetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, object value)
        {
            if (m_setDelegate == null) { throw new CCLObjException.ReadOnly(propVal); }
            m_setDelegate(instanceData, propertyData, arrayIndex, propVal, value);
        }

        public override void SetGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, IGeometry value)
        {
            if (m_setDelegate == null) { throw new CCLObjException.ReadOnly(propVal); }
            m_setDelegate(instanceData, propertyData, arrayIndex, propVal, value);
        }
    }
    #endregion


    /// <summary>
    /// Pageable container that contract implementations use to 
    /// return their results from the GetRootContents and GetContents methods of IContentService
    /// </summary>
    public class ContentProviderPageableContainer : PageableContainer<object>
    {
        /// <summary>
        /// The content group the container was built for, exposed so consumers know which group
        /// produced the items.
        /// </summary>
        private ContentGroup m_contentGroup;
        /// <summary>
        /// Copied, together with m_mapperType, into every ContentServiceElement made from this
        /// container. It stays null when a constructor without mapper names is used.
        /// </summary>
        private string m_mapperAssemblyName;
        private string m_mapperType;
        /// <summary>
        /// Starts as New in every constructor. The value is read when each element is converted,
        /// not when the container is built, so a change made before enumeration affects all
        /// elements produced afterwards.
        /// </summary>
        private ChangeSetElementState m_changeSetElementState;

        /// <summary>
        /// Constructor providing the required parameters as well as the numberOfPreviousPagesToCache
        /// </summary>
        public ContentProviderPageableContainer(ContentGroup contentGroup, RepositoryConnection connection, Int32 elementCount, Int32 pageSize, Int32 numberOfPreviousPagesToCache,
                                                IPageableContainerDataSupplier<object> supplier, String mapperAssemblyName, String mapperType)
            : base(connection, elementCount, pageSize, numberOfPreviousPagesToCache, supplier)
        {
            m_contentGroup = contentGroup;
            m_mapperAssemblyName = mapperAssemblyName;
            m_mapperType = mapperType;
            m_changeSetElementState = ChangeSetElementState.New;
        }

        /// <summary>
        /// Constructor providing the required parameters 
        /// </summary>
        public ContentProviderPageableContainer(ContentGroup contentGroup, RepositoryConnection connection, Int32 elementCount, Int32 pageSize,
                                                IPageableContainerDataSupplier<object> supplier, String mapperAssemblyName, String mapperType)
            : this(contentGroup, connection, elementCount, pageSize, -1, supplier, mapperAssemblyName, mapperType)
        {
        }

        /// <summary>
        /// This constructor takes no mapper names, so MapperAssembyName and MapperType stay null,
        /// and so do the mapper fields of every element converted from it.
        /// </summary>
        public ContentProviderPageableContainer(ContentGroup contentGroup, RepositoryConnection connection, Int32 elementCount, Int32 pageSize,
                                                IPageableContainerDataSupplier<object> supplier)
            : base(connection, elementCount, pageSize, supplier)
        {
            m_contentGroup = contentGroup;
            m_changeSetElementState = ChangeSetElementState.New;
        }

        /// <summary>
        /// Constructor providing the required parameters
        /// </summary>
        public ContentProviderPageableContainer(ContentGroup contentGroup, ECSession session, Int32 elementCount, Int32 pageSize,
                                                IPageableContainerDataSupplier<object> supplier, String mapperAssemblyName, String mapperType)
            : base(session, elementCount, pageSize, supplier)
        {
            m_contentGroup = contentGroup;
            m_mapperAssemblyName = mapperAssemblyName;
            m_mapperType = mapperType;
            m_changeSetElementState = ChangeSetElementState.New;
        }

        public ContentGroup ContentGroup
        {
            get { return m_contentGroup; }
        }

        public String MapperAssembyName
        {
            get { return m_mapperAssemblyName; }
        }

        public String MapperType
        {
            get { return m_mapperType; }
        }

        /// <summary>
        /// If the container is for an editing session you can set the element state value
        /// to enable smooth updates.
        /// </summary>
        public ChangeSetElementState ChangeSetElementState
        {
            get { return m_changeSetElementState; }
            set { m_changeSetElementState = value; }
        }
    }

    /// <summary>
    /// This service encapsulates the loading of multiple ContentProvider providers
    /// and their use to provide the tree structure
    /// 
    /// This is actually a wrapper/facade around multiple ContentProvider plugins.  The work is done
    /// in ContentProvider and the Service is reponsible for retrieving the plugins and
    /// calling their GetContents, etc.
    /// </summary>
    [ECExtension]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [ErrorHandlerBehavior]
    [ChannelInitializerBehavior]
    [LocalizationBehavior]
    public class ContentServiceInProcess : ContentService, IContentServiceContract, IECServiceContract<ContentServicePolicy>
    {
        #region Constructors
        #region public ContentServiceInProcess constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public ContentServiceInProcess() : base()
        {
        }
        #endregion

        #region public ContentServiceInProcess constructor (providers)
        /// <summary>
        /// Constructor that takes a list of providers and initializes the private instance
        /// of ContentService with just those providers (rather than the default set loaded
        /// by referencing the Registry)
        /// </summary>
        public ContentServiceInProcess(IList<ContentProvider> providers)
            : base(providers)
        {
        }
        #endregion
        #endregion

        #region ECServiceBasicImpl overrides
        /// <summary>
        /// Returns the service policy for the underlying content service against which all callers
        /// are evaluated
        /// </summary>
        public sealed override ContentServicePolicy DefaultPolicy
        {
            // Every instance returns the same shared static default policy.
            get { return ContentServicePolicy.DefaultPolicy; }
        }
        #endregion



        #region Helpers

        /// <summary>
        /// Lazy iterator: each item is wrapped only when enumerated, and the container's mapper
        /// names and change-set state are read at that moment. Every page is walked through
        /// ElementsInAllPages.
        /// </summary>
        private static IEnumerable<ContentServiceElement> ConvertToContentServiceElement(ContentProviderPageableContainer cpContainer)
        {
            foreach (object item in cpContainer.ElementsInAllPages)
            {
                yield return new ContentServiceElement(item, cpContainer.MapperAssembyName, cpContainer.MapperType, cpContainer.ChangeSetElementState);
            }
        }
        #endregion



        #region IContentService implementation
        /// <summary>
        /// AutoDisposeParameters = false stops WCF from disposing the session and extended
        /// parameters after the call, because the returned container still uses them while it is
        /// paged.
        /// </summary>
        [OperationBehavior(AutoDisposeParameters = false)]
        public sealed override ContentServicePageableContainer GetRootContents(ECSession session, ContentGroup contentGroup, Int32 pageSize, IExtendedParameters extendedParameters)
        {
            // Both arguments are checked before any navigation or provider work starts.
            if (session == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));
            if (contentGroup == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("contentGroup"));

            Int32 elementCount = 0;
            IPageableContainerDataSupplier<Object> dataSupplier;

            //Retrieve the Navigation nodes from the NavigationService
            //instead of Providers
            if (contentGroup.Name == "RENRALIO.EC.Presentation:NavNodeContentGroup")
            {
                // Only the navigation-node group is served here. Root nodes come from the
                // navigation service, and their container is passed to the supplier along with the
                // adapted NavNode sequence.
                PageableContainer<NavNode> containerObj = NavigationServiceFactory.GetService().GetRootNodes(session, 0, extendedParameters);
                // EnumerableAdapter presents each NavNode as an object so that it fits the
                // object-typed provider container.
                dataSupplier = new ForwardCursorDataSupplier<Object>(EnumerableAdapter.Create<object, NavNode>(containerObj.ElementsInAllPages), containerObj);
                // Taking the count from the navigation container makes the outer container report
                // the same total as the navigation result.
                elementCount = containerObj.Count;
            }
            else
            {
                // Any other group gets an empty supplier and a count of 0. It is still wrapped
                // below, so callers receive an empty container, not null.
                dataSupplier = new ForwardCursorDataSupplier<Object>(new List<Object>(0));
                elementCount = 0;
            }

            // Mapper names always come from NavNodeViewMapper, whichever branch supplied the data.
            ContentProviderPageableContainer cpContainer = new ContentProviderPageableContainer(contentGroup, session, elementCount, pageSize,
                                                                                                dataSupplier, typeof(NavNodeViewMapper).Assembly.GetName().Name,
                                                                                                typeof(NavNodeViewMapper).FullName);

            // Second layer: items from cpContainer are converted to ContentServiceElements lazily
            // as this supplier is read. cpContainer is passed as the supplier's second argument.
            ForwardCursorDataSupplier<ContentServiceElement> csElementSupplier = new ForwardCursorDataSupplier<ContentServiceElement>(ConvertToContentServiceElement(cpContainer), cpContainer);

            // The result is built on the session, with the same element count as the inner
            // container.
            return new ContentServicePageableContainer(session, elementCount, pageSize, csElementSupplier, contentGroup);
        }

        /// <summary>
        /// Returns the contents of the tree based upon the selection control provided.  Selection
        /// control can be null and that will return the root contents tree
        /// </summary>
        [OperationBehavior(AutoDisposeParameters = false)]
        public sealed override ContentServicePageableContainer GetContents(RepositoryConnection connection, ContentGroup contentGroup, IAUISelectionControl selectionControl, Int32 pageSize)
        {
            // Forwards with null extended parameters, so providers receive no extra parameters
            // through this overload.
            return GetContents(connection, contentGroup, selectionControl, pageSize, null);
        }

        /// <summary>
        /// Overload with extended parameters that will be passed to content providers
        /// </summary>
        [OperationBehavior(AutoDisposeParameters = false)]
        public sealed override ContentServicePageableContainer GetContents(RepositoryConnection connection, ContentGroup contentGroup, IAUISelectionControl selectionControl, Int32 pageSize, IExtendedParameters extendedParameters)
        {
            if (contentGroup == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("contentGroup"));
            }
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            // When the first selected item is the default repository root node, the selection is
            // dropped, and providers handle the request exactly like a root request with a null
            // selection.
            if (RepositoryRootNavNodeFactory.IsDefaultRootNode(AUISelectionControlAdapter.GetFirstSelectedDisplayItem(selectionControl) as NavNode))
            {
                //Replace default nav root nodes with null selection control
                //providers are not required to handle this
                selectionControl = null;
            }

            // Sums the counts returned by the providers, not the number of containers. For
            // example, providers returning 10 and 5 give a total of 15, even if they added three
            // containers between them.
            Int32 totalCount = 0;
            List<ContentProviderPageableContainer> containers = new List<ContentProviderPageableContainer>();
            // Provider keys are filtered by content type and the extended parameters. A key whose
            // provider instance cannot be created (null) is skipped.
            foreach (string providerKey in FilterProviderCollection(ProviderTypes.Content, extendedParameters))
            {
                ContentProvider provider = GetProviderInstance(providerKey);
                if (provider != null)
                {
                    // A provider is queried only when the pre-dataset event, triggered with the
                    // AggragateZero flag, returns a result greater than zero.
                    if (0 < (new ContentProviderPreGetDatasetEvent(provider)).Trigger(false, EventHookManager.TriggerEventFlags.AggragateZero))
                    {
                        // A fresh list for each provider. The provider may add any number of
                        // containers, including none, and returns its item count separately.
                        List<ContentProviderPageableContainer> cpContainers = new List<ContentProviderPageableContainer>();
                        Int32 numItems = provider.GetContents(connection, cpContainers, contentGroup, selectionControl, pageSize, extendedParameters);
                        totalCount += numItems;
                        containers.AddRange(cpContainers);
                    }
                }
            }

            ContentServicePageableContainer container = null;
            // Exactly one container gets a random-access adapter. Zero or several containers go
            // through the forward-only aggregator, so an empty result is still a valid container.
            if (containers.Count == 1)
            {
                ContentServiceElementRandomAccessDataSupplierAdapter supplier = new ContentServiceElementRandomAccessDataSupplierAdapter(containers[0]);
                container = new ContentServicePageableContainer(connection, totalCount, pageSize, supplier, contentGroup);
            }
            else
            {
                // The aggregator pulls one supplier per container from
                // ContentServiceElementAdapter, which also takes over disposal of the containers.
                AggregateForwardCursorDataSupplier<ContentServiceElement> containerAggregator = new AggregateForwardCursorDataSupplier<ContentServiceElement>(new ContentServiceElementAdapter(containers));
                container = new ContentServicePageableContainer(connection, totalCount, pageSize, containerAggregator, contentGroup);
            }

            return container;
        }

        /// <param name="updatedContentServicePageableContainer">A container with the updated nodes, or null if none</param>
        [OperationBehavior(AutoDisposeParameters = false)]
        public sealed override ContentUpdateStatus UpdateContents(RepositoryConnection connection, out ContentServicePageableContainer updatedContentServicePageableContainer, ContentGroup contentGroup, IAUISelectionControl selectionControl, int pageSize,
                                                           IDictionary<IECKey, InstanceChangeRecord> instanceChangeRecords, IDictionary<IECKey, RelationshipChangeRecord> relationshipChangeRecords, IExtendedParameters extendedParameters)
        {
            // Set first so that every early return, and every throw, leaves the out parameter
            // null.
            updatedContentServicePageableContainer = null;
            if (contentGroup == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("contentGroup"));
            }
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }
            if (instanceChangeRecords == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instanceChangeRecords"));
            }
            if (relationshipChangeRecords == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relationshipChangeRecords"));
            }
            // When both change dictionaries are empty, the method returns NothingToUpdate without
            // consulting or creating any provider.
            if ((0 >= instanceChangeRecords.Count) && (0 >= relationshipChangeRecords.Count))
            {
                return ContentUpdateStatus.NothingToUpdate;
            }

            if (RepositoryRootNavNodeFactory.IsDefaultRootNode(AUISelectionControlAdapter.GetFirstSelectedDisplayItem(selectionControl) as NavNode))
            {
                //Replace default nav root nodes with null selection control
                //providers are not required to handle this
                selectionControl = null;
            }

            Int32 totalCount = 0;
            List<ContentProviderPageableContainer> containers = new List<ContentProviderPageableContainer>();
            foreach (string providerKey in FilterProviderCollection(ProviderTypes.Content, extendedParameters))
            {
                ContentProvider provider = GetProviderInstance(providerKey);
                if (provider != null)
                {
                    if (0 < (new ContentProviderPreGetDatasetEvent(provider)).Trigger(false, EventHookManager.TriggerEventFlags.AggragateZero))
                    {
                        // Only providers whose policy for this key supports updates are asked;
                        // other providers contribute nothing to the update.
                        if (GetProviderPolicy(providerKey, extendedParameters).SupportsUpdate.Supported)
                        {
                            Int32 totalItems = 0;
                            List<ContentProviderPageableContainer> cpContainers = new List<ContentProviderPageableContainer>();
                            // The provider fills its own container list and reports its item count
                            // through totalItems.
                            ContentUpdateStatus result = provider.UpdateContents(connection, cpContainers, out totalItems, contentGroup, selectionControl, pageSize, instanceChangeRecords, relationshipChangeRecords, extendedParameters);
                            if (ContentUpdateStatus.NothingToUpdate != result)
                            {
                                // RefreshAll from any provider ends the loop at once. Providers
                                // after it are not asked, containers already collected are not
                                // wrapped, and the out parameter stays null.
                                if (ContentUpdateStatus.RefreshAll == result)
                                {
                                    //No point in continuing, quit with this result
                                    return ContentUpdateStatus.RefreshAll;
                                }
                                else
                                {
                                    totalCount += totalItems;
                                    containers.AddRange(cpContainers);
                                }
                            }
                        }
                    }
                }
            }

            // When every provider returned NothingToUpdate or was skipped, the result is
            // NothingToUpdate and the out parameter stays null.
            if ((null == containers) || (0 >= containers.Count))
            {
                return ContentUpdateStatus.NothingToUpdate;
            }
            // Same split as GetContents: one container gets random access, several are aggregated
            // forward-only.
            if (1 == containers.Count)
            {
                ContentServiceElementRandomAccessDataSupplierAdapter supplier = new ContentServiceElementRandomAccessDataSupplierAdapter(containers[0]);
                updatedContentServicePageableContainer = new ContentServicePageableContainer(connection, totalCount, pageSize, supplier, contentGroup);
            }
            else if (1 < containers.Count)
            {
                AggregateForwardCursorDataSupplier<ContentServiceElement> containerAggregator = new AggregateForwardCursorDataSupplier<ContentServiceElement>(new ContentServiceElementAdapter(containers));
                updatedContentServicePageableContainer = new ContentServicePageableContainer(connection, totalCount, pageSize, containerAggregator, contentGroup);
            }
            // Reached only when at least one container was collected, so the out parameter is
            // always non-null here.
            return ContentUpdateStatus.Update;
        }

        public sealed override void CommitChanges(ContentServicePageableContainer container, string comments, WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            // All arguments are handed unchanged to the base class persistence commit.
            CommitPersistenceChangeSet(container, comments, writeModifiers, preCommitSequence, postCommitSequence, batchExecutionController, extendedParameters);
        }
        #endregion

        #region Content Service Implementation Helper classes

        /// <summary>
        /// Serves a single provider container by random access, converting each raw item to a
        /// ContentServiceElement only when it is requested.
        /// </summary>
        private class ContentServiceElementRandomAccessDataSupplierAdapter : PageableContainerRandomAccessDataSupplierAdapter<ContentServiceElement, Object>
        {
            private ContentProviderPageableContainer m_container;
            public ContentServiceElementRandomAccessDataSupplierAdapter(ContentProviderPageableContainer container)
                : base(container)
            {
                // Rejects a null container with the service's throwing policy.
                if (null == container)
                    throw ThrowingPolicy.Apply(new ArgumentNullException("container"));
                m_container = container;
            }

            /// <summary>
            /// Reads the container's mapper names and change-set state on each call, so a state
            /// change made after construction applies to later conversions.
            /// </summary>
            protected override ContentServiceElement Convert(object item)
            {
                return new ContentServiceElement(item, m_container.MapperAssembyName, m_container.MapperType, m_container.ChangeSetElementState);
            }
        }

        /// <summary>
        /// Feeds the aggregator one forward-cursor supplier per provider container and owns the
        /// disposal of both the containers and those suppliers.
        /// </summary>
        private class ContentServiceElementAdapter : IEnumerable<IPageableContainerDataSupplier<ContentServiceElement>>, IDisposable
        {
            private IList<ContentProviderPageableContainer> m_containers;
            private List<IDisposable> m_toDispose = new List<IDisposable>();
            public ContentServiceElementAdapter(IList<ContentProviderPageableContainer> containers)
            {
                m_containers = containers;
            }

            public IEnumerator<IPageableContainerDataSupplier<ContentServiceElement>> GetEnumerator()
            {
                foreach (ContentProviderPageableContainer cpContainer in m_containers)
                {
                    // Each supplier is created lazily, when enumeration reaches its container.
                    // Unlike the root-contents path, no container is passed as the supplier's
                    // second argument.
                    ForwardCursorDataSupplier<ContentServiceElement> supplier = new ForwardCursorDataSupplier<ContentServiceElement>(ContentServiceInProcess.ConvertToContentServiceElement(cpContainer));
                    // Recorded so that Dispose can release it. Each new enumeration creates and
                    // records another set of suppliers.
                    m_toDispose.Add(supplier);
                    yield return supplier;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            public void Dispose()
            {
                Dispose(true);
                System.GC.SuppressFinalize(this); // make sure Finalize isn't called
            }

            /// <summary>
            /// Dispose(false) does nothing. With true, the containers are disposed before the
            /// suppliers, and both lists are cleared, so a second Dispose call finds nothing left
            /// to release.
            /// </summary>
            protected void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    foreach (ContentProviderPageableContainer cpContainer in m_containers)
                    {
                        cpContainer.Dispose();
                    }
                    // m_containers is the list passed to the constructor, so clearing it also
                    // empties the caller's list.
                    m_containers.Clear();

                    foreach (IDisposable toDispose in m_toDispose)
                    {
                        toDispose.Dispose();
                    }
                    m_toDispose.Clear();
                }
            }
        }
        #endregion
    }
}
