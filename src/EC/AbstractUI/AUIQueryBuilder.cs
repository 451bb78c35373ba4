using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Standards;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Serialization;

namespace RENRALIO.EC.AbstractUI
{
    #region AUIQueryBuilder
    /// <summary>
    /// AUIQueryBuilder - Abstract User Interface Query Builder,
    /// This class serves as the main focus for all the Query specific options for CCLNet. 
    /// Constructing the ECQuery, selecting search classes and properties, setting whereCriteria, grouping and sorting 
    /// are taken care of in the AuiQueryBuilder.
    /// </summary>
    public class AUIQueryBuilder
    {
        public static string PROPERTIES_HYPERLINK_ID = "-1";
        public static string ITEMS_HYPERLINK_ID = "-2";
        public static string ORDERBY_HYPERLINK_ID = "-3";

        private static string m_beginGroup = "(";
        private static string m_endGroup = ")";

        private const string SEARCHTYPE = "SearchType";
        private static string CRITERION = "criterion";

        private List<ICCLan> m_listClasses;
        private RepositoryConnection m_connection;
        private bool m_modified;
        private bool m_showProperties = true;
        private bool m_showSortBy = true;
        private bool m_isPolymorphic;
        private ECQuery m_auiQuery;
        private ArrayList m_summaryArray = new ArrayList();
        private LogicalOperator m_defaultLogicalOperator;
        private SearchType m_searchType = SearchType.Class;
        private bool m_connectionless;
        private IEnumerable<ICCFWork> m_ecSchemas;
        private bool m_isQueryCaseSensitive;

        /// <summary>
        /// Constructor for connection-connected queries.
        /// </summary>
        /// <param name="connection">A valid <see cref="RepositoryConnection"/>.</param>
        public AUIQueryBuilder(RepositoryConnection connection)
        {
            this.Connection = connection;
            m_auiQuery = new ECQuery();
            m_auiQuery.SelectClause.SelectAllProperties = true;
        }
        
        /// <summary>
        /// Constructor for connectionless queries.
        /// </summary>
        /// <param name="ecSchemas">A collection of <see cref="ICCFWork"/>s against which to perform the query.</param>
        public AUIQueryBuilder(IEnumerable<ICCFWork> ecSchemas)
        {
            this.Connectionless = true;
            m_ecSchemas = ecSchemas;
            m_auiQuery = new ECQuery();
            m_auiQuery.SelectClause.SelectAllProperties = true;
        }

        /// <summary>
        /// Connection-connected constructor for a pre-existing query.
        /// </summary>
        /// <param name="connection">A valid <see cref="RepositoryConnection"/>.</param>
        /// <param name="query">A pre-existing connection-connected ec query.</param>
        public AUIQueryBuilder(RepositoryConnection connection, ECQuery query)
            : this(connection)
        {
            this.Query = query;
        }

        /// <summary>
        /// Get/Set query
        /// </summary>
        public ECQuery Query
        {
            get
            {
                return CreateECQuery(m_auiQuery);
            }
            set
            {
                // Cursor.Current is fragile. Keep a reference to the current one,
                // so that only the active reference does the resetting.
                Cursor existingCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                // Clear resets the tree and fires the clear and modified events before the new
                // query is loaded.
                this.Clear();

                if (null != value)
                {
                    // Set the search type.
                    if (value.ExtendedData.ContainsKey(SEARCHTYPE))
                    {
                        m_searchType = (SearchType)value.ExtendedData[SEARCHTYPE];
                    }
                    else
                    {
                        if ((null != this.AvailableClasses) && 
                            (value.SearchClasses.Count == this.AvailableClasses.Count) && 
                            (this.AvailableClasses.Count != 1))
                            m_searchType = SearchType.PropertyFirst;
                        else if (1 < value.SearchClasses.Count)
                            m_searchType = SearchType.ClassFirst;
                        else if (1 == value.SearchClasses.Count)
                            m_searchType = SearchType.Class;
                        else
                            m_searchType = SearchType.PropertyFirst;
                    }

                    // Set the where clause.
                    if (0 < value.SearchClasses.Count)
                        m_auiQuery.WhereClause = WhereCriteriaToAUIWhereCriteria(value.SearchClasses[0].Class, value.WhereClause);

                    // Set the select clause.
                    if (!value.SelectClause.SelectAllProperties)
                        this.SelectedProperties = value.SelectClause.SelectedProperties;
                    this.SelectAllProperties = value.SelectClause.SelectAllProperties;
                    this.RelatedProperties = value.SelectClause.SelectedRelatedInstances;
                    
                    // Set the order by clause.
                    this.SortOrder = value.OrderBy;

                    // Set the MaxResults.
                    m_auiQuery.MaxResults = value.MaxResults;

                    // Set if polymorphic and set the classes.
                    m_isPolymorphic = true;
                    // The query counts as polymorphic only if every search class is polymorphic.
                    // An empty class list leaves it true.
                    foreach (SearchClass searchClass in value.SearchClasses)
                    {
                        if (!searchClass.IsPolymorphic)
                        {
                            m_isPolymorphic = false;
                            break;
                        }
                    }

                    m_isQueryCaseSensitive = value.IsCaseSensitive;

                    // The Classes setter resets every search class to non-polymorphic, so
                    // polymorphism is reapplied after it.
                    this.Classes = value.Classes;

                    if (m_isPolymorphic)
                        this.IsPolymorphic = true;
                }

                Cursor.Current = existingCursor;
            }
        }

        /// <summary>
        /// Connection
        /// </summary>
        public RepositoryConnection Connection
        {
            get
            {
                return m_connection;
            }
            protected set
            {
                m_connection = value;
            }
        }

        /// <summary>
        /// Show Properties - Whenever this property is set it updates the summary query with the selected properties for class, relationship and all the 
        /// nested classes in case of polymorphic searches.
        /// </summary>
        public bool ShowProperties
        {
            get
            {
                return m_showProperties;
            }
            set
            {
                m_showProperties = value;
                UpdateSummaryDescription();
            }
        }

        /// <summary>
        /// Show Sort By - Whenever this property is set it updates the summary query to mention how to sort 
        /// the results of the query. 
        /// SortOrder can be defined by calling the property SortOrder { } with desired OrderByCriteria.
        /// </summary>
        public bool ShowSortBy
        {
            get
            {
                return m_showSortBy;
            }
            set
            {
                m_showSortBy = value;
                UpdateSummaryDescription();
            }
        }

        /// <summary>
        /// Modified - Returns true if the query has been modified with respect to its previous state.
        /// </summary>
        public bool Modified
        {
            get
            {
                return m_modified;
            }
            set
            {
                m_modified = value;

                if (this.Connectionless)
                    TriggerModifiedEventWithoutConnection();
                else
                    TriggerModifiedEvent();
            }
        }

        /// <summary>
        /// Get/Set BeginGroupString
        /// </summary>
        public static string BeginGroupString
        {
            get { return m_beginGroup; }
            set { m_beginGroup = value; }
        }

        /// <summary>
        /// Get/Set EndGroupString
        /// </summary>
        public static string EndGroupString
        {
            get { return m_endGroup; }
            set { m_endGroup = value; }
        }

        /// <summary>
        /// Default logical operator used when inserting criterion.
        /// </summary>
        public LogicalOperator DefaultLogicalOperator
        {
            get
            {
                return m_defaultLogicalOperator;
            }
            set
            {
                m_defaultLogicalOperator = value;
            }
        }
        
        /// <summary>
        /// Get/Set searchType
        /// </summary>
        public SearchType SearchType
        {
            get
            {
                return m_searchType;
            }
            set
            {
                m_searchType = value;
            }
        }

        /// <summary>
        /// Get/Set classes
        /// </summary>
        public IEnumerable<ICCLan> Classes
        {
            get
            {
                return m_auiQuery.Classes;
            }
            set
            {
                if (null == value)
                {
                    throw new ArgumentNullException("value");    
                }
                m_auiQuery.SearchClasses.Clear();
                
                int count = 0;
                bool foundPolymorphicClass = false;
                
                foreach (ICCLan ecClass in value)
                {
                    if (null != ecClass)
                    {
                        // Determine if the specified class wants to force the query to be polymorphic.
                        SearchOptions searchOptions = EncapsulatedECCustomAttribute<IExtensibleMetadata, SearchOptions>.Get(ecClass);
                        if (null != searchOptions && searchOptions.SearchPolymorphically)
                            foundPolymorphicClass = true;
                        // Classes are always added as non-polymorphic. When any class requests
                        // polymorphic search through its SearchOptions, IsPolymorphic is then
                        // applied to all classes. Null entries are skipped.
                        m_auiQuery.SearchClasses.Add(new SearchClass(ecClass, false));
                    }
                    count++;
                }
                
                if (foundPolymorphicClass)
                {
                    // Update the query to perform a polymorphic search for all search classes.
                    this.IsPolymorphic = true;
                }

                // Trigger events for modified class information.
                if (this.Connectionless == true)
                    TriggerSelectionEventWithoutConnection();
                else
                    TriggerSelectionEvent();
                
                this.Modified = true;

                UpdateSummaryDescription();
            }
        }

        /// <summary>
        /// Returns the current Classes as a readable generic list.
        /// </summary>
        /// <returns></returns>
        public IList<ICCLan> GetClasses()
        {
            List<ICCLan> classes = new List<ICCLan>();

            foreach (ICCLan ecClass in this.Classes)
                classes.Add(ecClass);

            return classes;
        }

        /// <summary>
        /// SearchClassCount - Returns the number of classes on which the search has to be performed.
        /// </summary>
        public int SearchClassCount
        {
            get
            {
                return m_auiQuery.SearchClasses.Count;
            }
        }

        /// <summary>
        /// AvailableClasses - Returns the classes available for a search.
        /// </summary>
        public List<ICCLan> AvailableClasses
        {
            get 
            {
                if (null == m_listClasses)
                {
                    m_listClasses = new List<ICCLan>();
                }

                return m_listClasses; 
            }

            set
            {
                if (null == value)
                {
                    throw new ArgumentNullException("value");
                }
                m_listClasses = value;
            }
        }

        /// <summary>
        /// The current sort order.
        /// </summary>
        public OrderByCriterion SortOrder
        {
            get
            {
                return m_auiQuery.OrderBy;
            }

            set
            {
                m_auiQuery.OrderBy = value;
                UpdateSummaryDescription();
                this.Modified = true;
            }
        }

        /// <summary>
        /// Get/Set IsPolymorphic - Sets the polymorphic level of the query.
        /// </summary>
        public bool IsPolymorphic
        {
            get
            {
                return m_isPolymorphic;
            }
            set
            {
                m_isPolymorphic = value;

                // Propogate change to all the searchClasses.
                foreach (SearchClass searchClass in m_auiQuery.SearchClasses)
                {
                    searchClass.IsPolymorphic = value;
                }

                foreach (RelatedInstanceSelectCriteria relInstance in m_auiQuery.SelectClause.SelectedRelatedInstances)
                {
                    relInstance.RelatedClassSpecifier.IsRelatedPolyMorphic = value;
                    relInstance.RelatedClassSpecifier.IsRelationshipPolyMorphic = value;
                }
            }
        }

        /// <summary>
        /// SelectAllProperties - Returns true if all the properties are selected.
        /// </summary>
        public bool SelectAllProperties 
        {
            get
            { 
                return m_auiQuery.SelectClause.SelectAllProperties;
            }

            // Only used for custom selected properties and not relationship. 
            // SelectedProperties property should be used to set custom or all selected properties.
            set
            {
                m_auiQuery.SelectClause.SelectAllProperties = value;
            }
        }

        /// <summary>
        /// Get/Set SelectedProperties - Returns the properties that are selected to display the selected properties of a class in the repository.
        /// </summary>
        public List<IECProperty> SelectedProperties
        {
            get
            {
                return m_auiQuery.SelectClause.SelectedProperties;
            }

            // Can be used for seting all class properties or custom selected properties. 
            set
            {     
                // When the count equals the full union of properties, the selection is treated as
                // "all", and the explicit list is dropped to null.
                bool trueFalse = (value.Count == GetAllPropertiesOfSearchClasses().Count);
                m_auiQuery.SelectClause.SelectAllProperties = trueFalse;
                m_auiQuery.SelectClause.SelectedProperties = ((trueFalse == true) ? null : value);
                UpdateSummaryDescription();
                this.Modified = true;
            }
        }

        /// <summary>
        /// Related Properties.
        /// </summary>
        public List<RelatedInstanceSelectCriteria> RelatedProperties
        {
            get
            {
                return m_auiQuery.SelectClause.SelectedRelatedInstances;
            }

            set
            {
                foreach (RelatedInstanceSelectCriteria ric in value)
                {
                    // A related instance selecting every property of its related class is flagged
                    // as select-all.
                    if (ric.SelectAllProperties == false && CCLanHelper.CountECProperties(ric.RelatedClassSpecifier.RelatedClass) == ric.SelectedProperties.Count)
                        ric.SelectAllProperties = true;
                    ric.RelatedClassSpecifier.IsRelatedPolyMorphic = this.IsPolymorphic;
                    ric.RelatedClassSpecifier.IsRelationshipPolyMorphic = this.IsPolymorphic;
                }
                m_auiQuery.SelectClause.SelectedRelatedInstances = value;
                UpdateSummaryDescription();
                this.Modified = true;
            }
        }

        /// <summary>
        /// Returns true if the query building is connectionless.
        /// </summary>
        public bool Connectionless
        {
            get
            {
                return m_connectionless;
            }
            protected set
            {
                m_connectionless = value;
            }
        }

        /// <summary>
        /// IsQueryCaseSensitive
        /// </summary>
        public bool IsQueryCaseSensitive
        {
            get
            {
                return m_isQueryCaseSensitive;
            }
            set
            {
                m_isQueryCaseSensitive = value;
            }
        }

        /// <summary>
        /// The schemas the query works against: the given schemas when connectionless, otherwise the connection's schemas.
        /// </summary>
        public List<ICCFWork> Schemas
        {
            get
            {
                List<ICCFWork> schemas = new List<ICCFWork>();

                if (this.Connectionless)
                {
                    if (null != m_ecSchemas)
                        schemas.AddRange(m_ecSchemas);
                }
                else
                {
                    IList<ICCFWork> schemaList = PersistenceServiceFactory.GetService().GetConnectionSchemas(this.Connection);
                    if (null != schemaList)
                        schemas.AddRange(schemaList);
                }

                return schemas;
            }
        }

        /// <summary>
        /// Creates a new querybuilder with only selected classes.
        /// </summary>
        /// <param name="classes">The collection of classes (as domains) on which the search should range over.</param>
        public void SetNewQuery(List<ICCLan> classes)
        {
            if (classes == null)
            {
                throw new ArgumentNullException("classes");
            }

            m_auiQuery.WhereClause.Clear();
            m_auiQuery.OrderBy.Clear();
            m_auiQuery.MaxResults = -1;
            m_auiQuery.SelectClause.SelectAllProperties = true;
            if (null != m_auiQuery.SelectClause.SelectedRelatedInstances)
                m_auiQuery.SelectClause.SelectedRelatedInstances.Clear();
            this.Classes = classes;
        }

        /// <summary>
        /// Get the union of all the properties of the search classes. 
        /// </summary>
        /// <returns>List of IECProperty object corresponding to the classes.</returns>
        public IList<IECProperty> GetAllPropertiesOfSearchClasses()
        {
            return CCLanHelper.GetProperties(this.Classes);
        }

        /// <summary>
        /// Get the intersection of all the properties of the search classes. 
        /// If SearchClasses.Count == AvailableClasses.Count (i.e. all Classes), 
        /// the union list is returned.
        /// </summary>
        /// <returns>List of IECProperty object corresponding to the classes.</returns>
        public IList<IECProperty> GetCommonPropertiesOfSearchClasses()
        {
            // When every available class is searched, outside ClassFirst mode, the union is used
            // instead of the intersection.
            if ((this.SearchClassCount == this.AvailableClasses.Count) && (this.SearchType != SearchType.ClassFirst))
            {
                return CCLanHelper.GetProperties(this.Classes);
            }
            else
            {
                return CCLanHelper.GetCommonProperties(this.Classes);
            }
        }

        /// <summary>
        /// Given the search classes, get the union of all the relationship that they participate in.
        /// </summary>
        /// <param name="endPoint">Specify if classes participate as source or target.</param>
        /// <returns>List of ICCLRelationshipClass objects common to the searchclasses.</returns>
        public IList<ICCLRelationshipClass> GetRelationshipsOfSearchClasses(RelationshipEndpoint endPoint)
        {
            return GetRelationshipsOfSearchClasses(endPoint, false);
        }

        /// <summary>
        /// Given the search classes, get the union of all the relationship that they participate in.
        /// </summary>
        /// <param name="endpoint">Specifies if classes participate as source or target.</param>
        /// <param name="includeDerivedClassesOfSearchClasses">When true, derived classes of search classes are scanned for relationship as well.</param>
        /// <returns>List of ICCLRelationshipClass objects common to the searchclasses.</returns>
        public IList<ICCLRelationshipClass> GetRelationshipsOfSearchClasses(RelationshipEndpoint endpoint, bool includeDerivedClassesOfSearchClasses)
        {
            List<ICCLan> searchClasses = new List<ICCLan>(this.Classes);
            ICCFWork[] schemas = this.Schemas.ToArray();
            if (includeDerivedClassesOfSearchClasses)
            {
                CCFWorkAnalyzer analyzer = new CCFWorkAnalyzer(false, schemas);
                foreach (ICCLan ecClass in this.Classes)
                {
                    CCFWorkAnalyzer.CCLanDescriptor descriptor = analyzer.GetClassDescriptor(ecClass);
                    if (null != descriptor)
                    {
                        foreach (ICCLan derivedClass in descriptor.GetDerivedClasses())
                        {
                            if (!searchClasses.Contains(derivedClass))
                                searchClasses.Add(derivedClass);
                        }
                    }
                }
            }
            return CCFWorkHelper.GetRelationships(schemas, searchClasses, endpoint);
        }

        /// <summary>
        /// Get common relationship between the searchclasses. If SearchClasses.Count == AvailableClasses.Count (i.e. all Classes), 
        /// union is returned. 
        /// </summary>
        /// <returns>List of ICCLRelationshipClass objects common to the searchclasses.</returns>
        public IList<ICCLRelationshipClass> GetCommonRelationshipsOfSearchClasses()
        {
            if ((this.SearchClassCount == this.AvailableClasses.Count) && (this.SearchType != SearchType.ClassFirst))
            {
                return GetRelationshipsOfSearchClasses(RelationshipEndpoint.Both);
            }

            if (this.Connectionless)
                return CCFWorkHelper.GetCommonRelationships(m_ecSchemas, this.Classes);
            else
                return CCFWorkHelper.GetCommonRelationships(PersistenceServiceFactory.GetService().GetConnectionSchemas(this.Connection), this.Classes);
        }

        /// <summary>
        /// Gets a list of potential matching classes based on the current WhereCriteria.
        /// </summary>
        /// <returns>List of ICCLan objects matching the current query.</returns>
        public List<ICCLan> GetPotentialClasses()
        {
            WhereCriteria whereCriteria = WhereCriteriaFromAUIWhereCriteria(m_auiQuery.WhereClause);

            return GetPotentialClasses(this.AvailableClasses, whereCriteria);
        }

        /// <summary>
        /// Adds a <see cref="ICustomCriterion"/> to a new WhereCriteria.
        /// </summary>
        /// <param name="customCriterion">An ICustomCriterion.</param>
        public void Add(ICustomCriterion customCriterion)
        {
            this.InsertCriterion(m_auiQuery.WhereClause, m_auiQuery.WhereClause.Count, customCriterion, m_defaultLogicalOperator, true);
            if (SearchType.PropertyFirst == this.SearchType)
            {
                this.Classes = GetPotentialClasses();
            }
            this.Modified = true;
        }

        /// <summary>
        /// Clears the ECQuery.
        /// </summary>
        public void Clear()
        {
            m_auiQuery.WhereClause.Clear();
            m_auiQuery.SearchClasses.Clear();
            if (null != m_auiQuery.SelectClause.SelectedProperties)
                m_auiQuery.SelectClause.SelectedProperties.Clear();
            if (null != m_auiQuery.SelectClause.SelectedRelatedInstances)
                m_auiQuery.SelectClause.SelectedRelatedInstances.Clear();
            m_summaryArray.Clear();
            this.Modified = false;

            if (this.Connectionless)
                TriggerClearEventWithoutConnection();
            else
                TriggerClearEvent();
        }

        /// <summary>
        /// CustomCriterionAt
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ICustomCriterion CustomCriterionAt(int index)
        {
            Object obj = m_summaryArray[index];
            if (null == obj)
            {
                throw new Exception("Object not found at the specified index.");
            }
            WhereCriterion whereCriterion = obj as WhereCriterion;

            if (null != whereCriterion)
            {
                return GetExtendedData(whereCriterion);
            }

            return null;
        }

        /// <summary>
        /// ObjectAt
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Object ObjectAt(int index)
        {
            return m_summaryArray[index];
        }

        /// <summary>
        /// IndexOf
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int IndexOf(Object obj)
        {
            return m_summaryArray.IndexOf(obj);
        }

        /// <summary>
        /// Removes the given WhereCriterion objects from the query.
        /// </summary>
        /// <param name="indices">The indexes into the summary display of the whereCriterion to remove.</param>
        public void Remove(int[] indices)
        {
            if (null == m_auiQuery)
            {
                throw new Exception("AUIQuery has not been created.");
            }
            
            // All criteria are resolved to objects first, because each removal rebuilds the
            // summary array and would shift the remaining indices.
            WhereCriterion[] queryWhereCriteria = new WhereCriterion[indices.Length];

            for (int i = 0; i < indices.Length; ++i)
            {
                queryWhereCriteria[i] = this[indices[i]];
            }

            for (int i = 0; i < queryWhereCriteria.Length; ++i)
            {
                RemoveCriterion(queryWhereCriteria[i], true);
            }

            UpdateSummaryDescription();
            this.Modified = true;
        }

        /// <summary>
        /// Moves the WhereCriterion the given location.
        /// </summary>
        /// <param name="startLocation">The index into the summary display of the whereCriterion to be moved.</param>
        /// <param name="endLocation">The index into the summary display where the WhereCriterion should be moved to.</param>
        /// <returns>The new index into the whereCriterion in the summary display.</returns>
        public int Move(int startLocation, int endLocation)
        {
            // Get the WhereCriterion being moved.
            WhereCriterion startWhereCriterion = this[startLocation];

            // Lookup the WhereCriterion associated with the drop operation.
            WhereCriterion endWhereCriterion = null;
            // A drop past the last displayed line leaves endWhereCriterion null, which means the
            // criterion is appended to the top-level where clause.
            if (endLocation <= (m_summaryArray.Count - 1))
            {
                endWhereCriterion = this[endLocation];
            }

            // Find the WhereCriteria containing the moved WhereCriterion.
            WhereCriteria startWhereCriteria = FindParentWhereCriteria(startWhereCriterion);
            int startIndex = startWhereCriteria.IndexOf(startWhereCriterion);

            // Find the WhereCriteria at the drop location.
            WhereCriteria endWhereCriteria = null;
            int endIndex = -1;

            if (null == endWhereCriterion)
            {
                endWhereCriteria = this.m_auiQuery.WhereClause;
                endIndex = this.m_auiQuery.WhereClause.Count;
            }
            else if (endWhereCriterion is EndWhereCriteria)
            {
                endWhereCriteria = (endWhereCriterion as EndWhereCriteria).WhereCriteria;
                endIndex = endWhereCriteria.Count;
            }
            else
            {
                endWhereCriteria = FindParentWhereCriteria(endWhereCriterion);
                endIndex = endWhereCriteria.IndexOf(endWhereCriterion);
            }

            // Determine the logical operator descriptors needed for the new location.
            bool insertBefore = true;
            LogicalOperator logicalOperator = m_defaultLogicalOperator;
            if (startIndex < (startWhereCriteria.Count - 1))
            {
                logicalOperator = startWhereCriteria.GetLogicalOperatorAfter(startIndex);
            }
            else if (endLocation < startLocation)
            {
                if ((startIndex > 0) && (startIndex == (startWhereCriteria.Count - 1)))
                {
                    logicalOperator = startWhereCriteria.GetLogicalOperatorBefore(startIndex);                    
                }
                else if ((startWhereCriteria != endWhereCriteria) && 
                    (endIndex < (endWhereCriteria.Count - 1)) && 
                    (endWhereCriteria.Count > 1))
                {
                    logicalOperator = endWhereCriteria.GetLogicalOperatorAfter(endIndex);
                }
                insertBefore = false;
            }
            else
            {
                if (startWhereCriteria != endWhereCriteria)
                {
                    if (startWhereCriteria.Count > 1)
                    {
                        logicalOperator = startWhereCriteria.GetLogicalOperatorBefore(startIndex);
                    }
                    else if (endIndex < endWhereCriteria.Count)
                    {
                        logicalOperator = endWhereCriteria.GetLogicalOperatorBefore(endIndex);
                    }
                }
                if (endIndex < endWhereCriteria.Count)
                    insertBefore = false;
            }

            ICustomCriterion customCriterion = GetExtendedData(startWhereCriterion);
            if (null == customCriterion)
            {
                throw new Exception("AUIQueryBuilder unable to create custom criterion.");
            }
      
            // A fresh custom criterion wraps the same WhereCriterion, bound to the first search
            // class. This means at least one search class must be set.
            ICustomCriterion movedCriterion = CreateCustomCriterion(m_auiQuery.SearchClasses[0].Class, customCriterion.WhereCriterion);
            
            // The insert happens before the removal so that endIndex, computed from the tree
            // before the move, still points at the intended sibling.
            InsertCriterion(endWhereCriteria, endIndex, movedCriterion, logicalOperator, insertBefore);
            // The criterion is now held twice, so the original is removed by its position in its
            // own group, one further on when the insert landed at or before it in that group. An
            // emptied group goes; false is passed so that a move never re-filters the classes of a
            // PropertyFirst query.
            if (startWhereCriteria == endWhereCriteria && endIndex <= startIndex)
                startIndex++;
            startWhereCriteria.RemoveAt(startIndex);
            if (0 == startWhereCriteria.Count)
                RemoveCriterion(startWhereCriteria, false);
            UpdateSummaryDescription();

            this.Modified = true;
            
            // The new display index is read only after UpdateSummaryDescription has rebuilt the
            // summary array.
            return m_summaryArray.IndexOf(movedCriterion.WhereCriterion);
        }

        /// <summary>
        /// Groups the given WhereCriteria objects from the query.
        /// </summary>
        /// <param name="index">The first index into the summary display of the given WhereCriteria this to remove.</param>
        /// <param name="count">The number of indexes to group.</param>
        public void Group(int index, int count)
        {
            if (null == m_auiQuery)
            {
                throw new Exception("AUIQuery has not been created.");
            }
            
            WhereCriterion firstWhereCriterion = this[index];
            // The selection covers index through index + count inclusive. If the last slot is a
            // group's end marker, the whole group is taken as the last element.
            WhereCriterion lastWhereCriterion = this[index + count];

            // The error is raised only when both ends are missing. A single missing end is passed
            // on to FindParentWhereCriteria, which returns null for it.
            if (null == firstWhereCriterion && null == lastWhereCriterion)
            {
                throw new Exception("WhereCriterion not found at the given index.");
            }
            else if (firstWhereCriterion is EndWhereCriteria)
                return;
            else if (lastWhereCriterion is EndWhereCriteria)
                lastWhereCriterion = (lastWhereCriterion as EndWhereCriteria).WhereCriteria;

            // find the WhereCriteria parent of the WhereCriterion at the given indexes.
            WhereCriteria firstWhereCriteria = FindParentWhereCriteria(firstWhereCriterion);
            WhereCriteria lastWhereCriteria = FindParentWhereCriteria(lastWhereCriterion);

            // sanity check the criteria.
            if (firstWhereCriteria != lastWhereCriteria)
            {
                throw new Exception("Invalid grouping.");
            }
            else
            {
                //found index of first where criterion
                int firstWhereCriterionIndex = firstWhereCriteria.IndexOf(firstWhereCriterion);

                // found index of last wherecriterion.
                int lastWhereCriterionIndex = lastWhereCriteria.IndexOf(lastWhereCriterion);

                // create a new WhereCriteria to append to the first WhereCriteria
                // and remove the current WhereCriterion objects from their current WhereCriteria.
                WhereCriteria whereCriteria = new WhereCriteria();
                // The operators between the moved elements are copied into the new group. The
                // first element has no operator before it.
                for (int i = 0; i <= (lastWhereCriterionIndex - firstWhereCriterionIndex); i++)
                {
                    whereCriteria.Add(firstWhereCriteria[firstWhereCriterionIndex + i]);
                    if (i > 0)
                    {
                        whereCriteria.SetLogicalOperatorBefore(i, firstWhereCriteria.GetLogicalOperatorBefore(firstWhereCriterionIndex + i));
                    }
                }

                // determine the logical operators proceeding and following the new group.
                LogicalOperator logicalOperatorBefore = this.DefaultLogicalOperator;
                LogicalOperator logicalOperatorAfter = this.DefaultLogicalOperator;
                if (0 < firstWhereCriterionIndex)
                {
                    logicalOperatorBefore = firstWhereCriteria.GetLogicalOperatorBefore(firstWhereCriterionIndex);
                }

                if (lastWhereCriterionIndex < (firstWhereCriteria.Count - 1))
                {
                    logicalOperatorAfter = firstWhereCriteria.GetLogicalOperatorAfter(lastWhereCriterionIndex);
                }

                // Remove the WhereCriterions.
                for (int i = 0; i <= (lastWhereCriterionIndex - firstWhereCriterionIndex); i++)
                {
                    // Removing repeatedly at the same index works because each RemoveAt shifts the
                    // next element into that slot.
                    firstWhereCriteria.RemoveAt(firstWhereCriterionIndex);
                }

                // Insert the WhereCriteria into the first WhereCriteria
                // and set the logical operator before and after.
                if (firstWhereCriterionIndex >= firstWhereCriteria.Count)
                {
                    int addedIndex = firstWhereCriteria.Add(whereCriteria);
                    if (0 < addedIndex)
                        firstWhereCriteria.SetLogicalOperatorBefore(addedIndex, logicalOperatorBefore);
                }
                else
                {
                    firstWhereCriteria.Insert(firstWhereCriterionIndex, whereCriteria);
                    firstWhereCriteria.SetLogicalOperatorAfter(firstWhereCriterionIndex, logicalOperatorAfter);
                }

                UpdateSummaryDescription();                
            }
        }

        /// <summary>
        /// Ungroups the given WhereCriteria object from the query.
        /// </summary>
        /// <param name="index">The index into the summary display of the given WhereCriteria to ungroup.</param>
        public void Ungroup(int index)
        {
            if (null == m_auiQuery)
            {
                throw new Exception("AUIQuery has not been created.");
            }
            
            WhereCriteria group = this[index] as WhereCriteria;

            if (null == group)
            {
                throw new Exception("WhereCriteria not found at the given index.");
            }

            Ungroup(group);
        }

        /// <summary>
        /// Ungroup the group.
        /// </summary>
        /// <param name="group"></param>
        public void Ungroup(WhereCriteria group)
        {
            if (null == group)
            {
                throw new ArgumentNullException("group");
            }

            // find the WhereCriteria parent of the WhereCriteria to ungroup.
            WhereCriteria whereCriteria = FindParentWhereCriteria(group);
            
            int groupIndex = whereCriteria.IndexOf(group);


            LogicalOperator logicalOperatorPrefix = this.DefaultLogicalOperator;
            if (groupIndex > 0)
            {
                logicalOperatorPrefix = whereCriteria.GetLogicalOperatorBefore(groupIndex);
            }

            bool groupIsNotLast = false;
            LogicalOperator logicalOperatorSuffix = this.DefaultLogicalOperator;
            if (groupIndex < whereCriteria.Count - 1)
            {
                logicalOperatorSuffix = whereCriteria.GetLogicalOperatorAfter(groupIndex);
                groupIsNotLast = true;
            }

            // The group's children are inserted at the group's former position. Each child takes
            // its original operator before it. The last child inherits the group's operator after,
            // and the first child inherits the operator the group had before it.
            whereCriteria.RemoveAt(groupIndex);
            for (int index = 0; index < group.Count; ++index)
            {
                // When the group was last, the children are appended, because Insert past the end
                // is not used.
                if (groupIndex + index > whereCriteria.Count - 1)
                {
                    whereCriteria.Add(group[index]);
                }
                else
                {
                    whereCriteria.Insert(groupIndex + index, group[index]);
                }

                if (index > 0)
                {
                    whereCriteria.SetLogicalOperatorBefore(whereCriteria.IndexOf(group[index]), group.GetLogicalOperatorBefore(index));
                }
                if ((index == group.Count - 1) && (groupIsNotLast))
                {
                    whereCriteria.SetLogicalOperatorAfter(whereCriteria.IndexOf(group[index]), logicalOperatorSuffix);
                }
            }

            // The prefix is restored after all the inserts, since inserting can reset the operator
            // at groupIndex.
            if (groupIndex > 0)
            {
                whereCriteria.SetLogicalOperatorBefore(groupIndex, logicalOperatorPrefix);
            }

            UpdateSummaryDescription();
            this.Modified = true;
        }

        /// <summary>
        /// GroupCount, returns the number of wherecriterion which have been grouped in the specified whereCriteria.
        /// </summary>
        /// <param name="whereCriteria"></param>
        /// <returns></returns>
        public int GroupCount(WhereCriteria whereCriteria)
        {
            int indexSummary = m_summaryArray.IndexOf(whereCriteria);
            for (int i = (indexSummary + 1); i < m_summaryArray.Count; i++)
            {
                if (m_summaryArray[i] is EndWhereCriteria)
                {
                    EndWhereCriteria endWhereCriteria = m_summaryArray[i] as EndWhereCriteria;
                    if (whereCriteria == endWhereCriteria.WhereCriteria)
                    {
                        // The count includes both the group slot and its end marker. If the group
                        // is at slot 3 and its end is at slot 6, the result is 4. When the group
                        // is not found, IndexOf gives -1 and the scan starts at slot 0.
                        return (i - indexSummary) + 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// This method ensures that group operation can be performed on the set of selected WhereCriterion.
        /// </summary>
        public bool CanGroup(int startIndex, int endIndex)
        {
            if (startIndex < 0 || startIndex >= m_summaryArray.Count)
            {
                throw new Exception("Index is out-of-range.");
            }

            if (endIndex < 0 || endIndex >= m_summaryArray.Count)
            {
                throw new Exception("Index is out-of-range.");
            }

            WhereCriterion startWhereCriterion = this[startIndex];
            WhereCriterion endWhereCriterionOrWhereCriteria = this[endIndex];

            if (null == startWhereCriterion && null == endWhereCriterionOrWhereCriteria)
            {
                return false;
            }
            else if (startWhereCriterion is EndWhereCriteria)
                return false;
            else if (endWhereCriterionOrWhereCriteria is EndWhereCriteria)
                endWhereCriterionOrWhereCriteria = (endWhereCriterionOrWhereCriteria as EndWhereCriteria).WhereCriteria;

            // Find the WhereCriteria parent of the start and end  WhereCriterion objects.
            WhereCriteria endWhereCriteria = FindParentWhereCriteria(endWhereCriterionOrWhereCriteria);
            WhereCriteria startWhereCriteria = FindParentWhereCriteria(startWhereCriterion);

            return (startWhereCriteria == endWhereCriteria);
        }

        /// <summary>
        /// Set the LogicalOperator of the specified whereCriterion.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="lOp"></param>
        public void SetLogicalOperator(int index, LogicalOperator lOp)
        {
            WhereCriterion whereCriterion = this[index];

            if (null == whereCriterion)
            {
                throw new Exception("A WhereCriterion was not found at the given index.");
            }

            if (whereCriterion is EndWhereCriteria)
                whereCriterion = (whereCriterion as EndWhereCriteria).WhereCriteria;

            WhereCriteria whereCriteria = FindParentWhereCriteria(whereCriterion);

            if (null == whereCriteria)
            {
                // no logical operator to set.
                return;
            }

            // The operator is stored as the one after this criterion, joining it to the next
            // sibling. For a group end marker, the operator is the one after the whole group.
            whereCriteria.SetLogicalOperatorAfter(whereCriteria.IndexOf(whereCriterion), lOp);
            UpdateSummaryDescription();
        }

        /// <summary>
        /// Call to update the ToolTips.
        /// </summary>
        public void UpdateSummaryDescription()
        {
            if (this.Classes == null)
                return;

            if (this.Connectionless)
                TriggerUpdateSummaryEventWithoutConnection();
            else
                TriggerUpdateSummaryEvent();
        }

        /// <summary>
        /// Utility method to convert from RelationalOperator to a user friendly string.
        /// </summary>
        public static string RelationalOperatorToString(RelationalOperator relOperator)
        {
            string equals = Resources.LocalizedStrings.GetString(Enum.Format(typeof(RelationalOperator), relOperator, "G"));
            if (string.IsNullOrEmpty(equals))
            {
                //defaulting to "EQ" for unknown operators
                return "equals";
            }
            else
            {
                return equals;
            }
        }

        public static RelationalOperator StringToRelationalOperator(string relOpString)
        {
            // This is the reverse lookup of RelationalOperatorToString. It scans the localized
            // resource set for a matching value and parses its key as the enum name, defaulting to
            // EQ.
            foreach (DictionaryEntry entry in Resources.LocalizedStrings.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true))
            {
                if ((string)entry.Value == relOpString)
                {
                    return (RelationalOperator)Enum.Parse(typeof(RelationalOperator), (string)entry.Key);
                }
            }

            return RelationalOperator.EQ;
        }

        /// <summary>
        /// Utility method to convert from LogicalOperator to a user friendly string.
        /// </summary>
        public static string LogicalOperatorToString(LogicalOperator logicalOperator)
        {
            switch (logicalOperator)
            {
                case LogicalOperator.AND:
                    return Resources.LocalizedStrings.GetString("AND");
                case LogicalOperator.OR:
                    return Resources.LocalizedStrings.GetString("OR");
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Utility method to convert from user friendly string to LogicalOperator.
        /// </summary>
        public static LogicalOperator LogicalOperatorFromString(string stringLogOperator)
        {
            // Any string other than the localized OR yields AND.
            if (stringLogOperator == Resources.LocalizedStrings.GetString("OR"))
            {
                return LogicalOperator.OR;
            }
            else
                return LogicalOperator.AND;
        }

        /// <summary>
        /// Get natural language query.
        /// </summary>
        public string GetNaturalLanguage()
        {
            return InternalGetNaturalLanguage(false, /*GetFullQuery*/ false);
        }

        /// <summary>
        /// Get natural language query.
        /// </summary>
        public string GetNaturalLanguage(bool getFullQuery)
        {
            return InternalGetNaturalLanguage(false, getFullQuery);
        }

        /// <summary>
        /// Returns the natural language of the whereCriteria.
        /// </summary>
        public static string GetNaturalLanguageEx(ICCLan ccLan, WhereCriteria whereCriteria)
        {
            string naturalLanguage = String.Empty;

            for (int i = 0; i < whereCriteria.Count; ++i)
            {
                if (whereCriteria[i] is WhereCriteria)
                {
                    WhereCriteria sqlWhereCriteria = whereCriteria[i] as WhereCriteria;
                    // In this flat form, logical operators are appended without surrounding
                    // spaces.
                    naturalLanguage += BeginGroupString + " ";
                    naturalLanguage += GetNaturalLanguageEx(ccLan, sqlWhereCriteria);
                    naturalLanguage += " ";
                    naturalLanguage += EndGroupString;
                    if (i < whereCriteria.Count - 1)
                    {
                        naturalLanguage += LogicalOperatorToString(whereCriteria.GetLogicalOperatorAfter(i));
                    }
                }
                else
                {
                    if (whereCriteria[i] != null)
                    {
                        WhereCriterion queryWhereCriteria = whereCriteria[i];

                        ICustomCriterion customCriterion = CreateCustomCriterion(ccLan, queryWhereCriteria);
                        if (null != customCriterion)
                        {
                            if (naturalLanguage.Length != 0)
                                naturalLanguage += " ";
                            naturalLanguage += customCriterion.NaturalLanguage;
                            if (i < whereCriteria.Count - 1)
                            {
                                naturalLanguage += LogicalOperatorToString(whereCriteria.GetLogicalOperatorAfter(i));
                            }
                        }
                    }
                }
            }
            return naturalLanguage;
        }

        /// <summary>
        /// TriggerSelectionEvent
        /// </summary>
        private void TriggerSelectionEvent()
        {
            QuerySelectedEvent querySelectedEvent = new QuerySelectedEvent(
                this,
                this.Connection,
                new List<ICCLan>(this.Classes));

            querySelectedEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        /// TriggerSelectionEvent
        /// </summary>
        private void TriggerSelectionEventWithoutConnection()
        {
            QuerySelectedEvent querySelectedEvent = new QuerySelectedEvent(
                this,
                new List<ICCLan>(this.Classes));

            querySelectedEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        /// TriggerClearEvent
        /// </summary>
        private void TriggerClearEvent()
        {
            QueryClearedEvent queryClearedEvent = new QueryClearedEvent(
                this,
                this.Connection);

            queryClearedEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        /// TriggerClearEvent
        /// </summary>
        private void TriggerClearEventWithoutConnection()
        {
            QueryClearedEvent queryClearedEvent = new QueryClearedEvent(
                this);

            queryClearedEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        /// TriggerUpdateSummaryEvent
        /// </summary>
        private void TriggerUpdateSummaryEvent()
        {
            QueryUpdateSummaryEvent updateSummaryEvent = new QueryUpdateSummaryEvent(
                this,
                this.Connection,
                InternalGetNaturalLanguage(true, /*GetFullQuery*/ false));

            updateSummaryEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        /// TriggerUpdateSummaryEvent
        /// </summary>
        private void TriggerUpdateSummaryEventWithoutConnection()
        {
            QueryUpdateSummaryEvent updateSummaryEvent = new QueryUpdateSummaryEvent(
                this,
                InternalGetNaturalLanguage(true, /*GetFullQuery*/ false));

            updateSummaryEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        /// TriggerModifiedEvent
        /// </summary>
        private void TriggerModifiedEvent()
        {
            QueryModifiedEvent queryModifiedEvent = new QueryModifiedEvent(
                this,
                this.Connection);

            queryModifiedEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        /// TriggerModifiedEvent
        /// </summary>
        private void TriggerModifiedEventWithoutConnection()
        {
            QueryModifiedEvent queryModifiedEvent = new QueryModifiedEvent(
                this);

            queryModifiedEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        /// Get the WhereCriterion object at the specified index.
        /// </summary>
        /// <param name="index">The index into the summary display.</param>
        /// <returns>The WhereCriterion at the specified index or null if not found.</returns>
        private WhereCriterion this[int index]
        {
            get
            {
                // The upper bound check allows index == Count, which the ArrayList indexer then
                // rejects with its own exception. A non-criterion slot, such as the null at 0,
                // yields null through the "as" cast.
                if (0 > index || index > m_summaryArray.Count)
                {
                    throw new Exception("Index out of range.");
                }
                
                return m_summaryArray[index] as WhereCriterion;
            }
        }

        /// <summary>
        /// Converts the inputted whereCriteria from where the criterion isn't fully realized to a where criteria where the ICustomCriterion objects are realized.
        /// </summary>
        /// <param name="whereCriteria">The WhereCriteria to be converted.</param>
        private WhereCriteria WhereCriteriaToAUIWhereCriteria(ICCLan iccLanClass, WhereCriteria whereCriteria)
        {
            // Nested groups are converted recursively. Criteria with no matching custom criterion
            // are still kept, just without extended data.
            WhereCriteria auiWhereCriteria = new WhereCriteria(); ;

            for (int i = 0; i < whereCriteria.Count; i++)
            {
                if (whereCriteria[i] is WhereCriteria)
                {
                    WhereCriteria nestedSqlWhereCriteria = WhereCriteriaToAUIWhereCriteria(iccLanClass, whereCriteria[i] as WhereCriteria);
                    auiWhereCriteria.Add(nestedSqlWhereCriteria);
                }
                else
                {
                    if (whereCriteria[i] != null)
                    {
                        WhereCriterion queryWhereCriterion = whereCriteria[i];

                        ICustomCriterion customCriterion = CreateCustomCriterion(iccLanClass, queryWhereCriterion);

                        if (null != customCriterion)
                        {
                            SetExtendedData(queryWhereCriterion, customCriterion);
                        }

                        auiWhereCriteria.Add(queryWhereCriterion);
                    }
                }

                // Operators are copied by the position just added, so a skipped null entry does
                // not shift the operators that follow.
                if (0 < i)
                {
                    auiWhereCriteria.SetLogicalOperatorBefore(auiWhereCriteria.Count - 1, whereCriteria.GetLogicalOperatorBefore(i));
                }
            }

            return auiWhereCriteria;
        }

        /// <summary>
        /// Converts the inputted whereCriteria where the criterion is fully realized to one where the ICustomCriterion objects are simply one piece of instance data.
        /// </summary>
        /// <param name="auiWhereCriteria">The WhereCriteria to be converted.</param>
        private WhereCriteria WhereCriteriaFromAUIWhereCriteria(WhereCriteria auiWhereCriteria)
        {
            WhereCriteria whereCriteria = new WhereCriteria(); ;

            for (int i = 0; i < auiWhereCriteria.Count; i++)
            {
                if (auiWhereCriteria[i] is WhereCriteria)
                {
                    WhereCriteria nestedAuiWhereCriteria = WhereCriteriaFromAUIWhereCriteria(auiWhereCriteria[i] as WhereCriteria);
                    whereCriteria.Add(nestedAuiWhereCriteria);
                }
                else
                {
                    if (auiWhereCriteria[i] != null)
                    {
                        WhereCriterion auiWhereCriterion = auiWhereCriteria[i];

                        ICustomCriterion customCriterion = GetExtendedData(auiWhereCriterion);
                        if (null != customCriterion)
                        {
                            // Each custom criterion writes its own clauses into the new criteria.
                            // A criterion with no custom criterion attached is dropped from the
                            // resulting query.
                            customCriterion.OnUpdateQuery(whereCriteria, auiWhereCriterion);
                        }
                    }
                }

                // Count - 1 is the last element the custom criterion appended. If nothing was
                // appended, the operator falls on the previous element.
                if (0 < i)
                {
                    whereCriteria.SetLogicalOperatorBefore(whereCriteria.Count - 1, auiWhereCriteria.GetLogicalOperatorBefore(i));
                }
            }

            return whereCriteria;
        }

        /// <summary>
        /// Insert Criterion.
        /// </summary>
        /// <param name="whereCriteria"></param>
        /// <param name="index"></param>
        /// <param name="customCriterion"></param>
        /// <param name="logicalOperator"></param>
        /// <param name="insertBefore"></param>
        private void InsertCriterion(WhereCriteria whereCriteria, int index, ICustomCriterion customCriterion, LogicalOperator logicalOperator, bool insertBefore)
        {
            WhereCriterion whereCriterion = customCriterion.WhereCriterion;
            if (null == whereCriterion)
            {
                return;
            }

            // The index may equal Count, which means append. Anything larger is rejected.
            if (index > whereCriteria.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Specified argument was out of range of valid values.");
            }

            // The custom criterion is attached before insertion so that summary rebuilding finds
            // it through GetExtendedData.
            SetExtendedData(whereCriterion, customCriterion);

            // An append sets the operator that joins the new criterion to the previous one. An
            // insert sets the operator that joins it to the element it now precedes. With a single
            // element there is nothing to join.
            if (index > whereCriteria.Count - 1)
            {
                whereCriteria.Add(whereCriterion);

                if (whereCriteria.Count > 1)
                {
                    whereCriteria.SetLogicalOperatorBefore(index, logicalOperator);
                }
            }
            else
            {
                whereCriteria.Insert(index, whereCriterion);

                if (whereCriteria.Count > 1)
                {
                    whereCriteria.SetLogicalOperatorAfter(index, logicalOperator);
                }
            }

            UpdateSummaryDescription();
        }

        /// <summary>
        /// RemoveCriterion
        /// </summary>
        /// <param name="whereCriterion"></param>
        /// <param name="refreshClassesForPropertyFirstQuery"></param>
        private void RemoveCriterion(WhereCriterion whereCriterion, bool refreshClassesForPropertyFirstQuery)
        {
            if (null == m_auiQuery)
            {
                throw new Exception("AUIQuery has not been created.");
            }
            
            if (null != whereCriterion)
            {
                WhereCriteria parentWhereCriteria = FindParentWhereCriteria(whereCriterion);

                if (null != parentWhereCriteria)
                {
                    parentWhereCriteria.RemoveAt(parentWhereCriteria.IndexOf(whereCriterion));

                    // If the parent WhereCriteria is empty, remove it.
                    if (0 == parentWhereCriteria.Count)
                    {
                        RemoveCriterion(parentWhereCriteria, false);
                    }
                }

                //
                // If the query is PropertyFirst, remove the ICCLan objects that can not satisfy it.
                //
                if (refreshClassesForPropertyFirstQuery && SearchType.PropertyFirst == this.SearchType)
                {
                    this.Classes = GetPotentialClasses();
                }
            }
        }

        /// <summary>
        /// Generates the natural language for the WhereCriteria and fills the summary array with the displayed objects.
        /// </summary>
        /// <param name="whereCriteria">the whereCriteria to convert to natural language.</param>
        /// <param name="indexSummary"></param>
        /// <param name="indent"></param>
        private string GetWhereCriterionLanguage(WhereCriteria whereCriteria, ref int indexSummary, int indent, bool includeHtml)
        {
            string whereCriterionLanguage = String.Empty;

            for (int i = 0; i < whereCriteria.Count; ++i)
            {
                if (whereCriteria[i] is WhereCriteria)
                {
                    WhereCriteria whereCriterion = whereCriteria[i] as WhereCriteria;

                    // Each group takes two summary slots: the WhereCriteria itself before its
                    // children, and an EndWhereCriteria marker after them. For "(a OR b)", the
                    // slots run group, a, b, end.
                    m_summaryArray.Add(whereCriterion);
                    indexSummary++;

                    indent++;    // indent on group prefix.

                    // In the HTML form, each line begins with "indent;", which gives the nesting
                    // depth for display. Criterion text is escaped, while operator links are
                    // emitted through FormatHTML.
                    whereCriterionLanguage += (includeHtml
                        ? indent.ToString() + ";" + BeginGroupString + "\n"
                        : BeginGroupString + "\n");


                    whereCriterionLanguage += GetWhereCriterionLanguage(whereCriterion, ref indexSummary, indent + 1, includeHtml);
                    whereCriterionLanguage += "\n";

                    whereCriterionLanguage += (includeHtml
                        ? indent.ToString() + ";" + EndGroupString
                        : EndGroupString);

                    if (i < whereCriteria.Count - 1)
                    {
                        whereCriterionLanguage += (includeHtml
                            ? FormatHTML(
                                Resources.LocalizedStrings.GetString("LogicalOperatorToolTip"),
                                indexSummary.ToString(System.Globalization.CultureInfo.CurrentCulture),
                                LogicalOperatorToString(whereCriteria.GetLogicalOperatorAfter(i)))
                            : LogicalOperatorToString(whereCriteria.GetLogicalOperatorAfter(i)));

                        whereCriterionLanguage += "\n";
                    }

                    // Marks the end of the group in the summary.
                    m_summaryArray.Add(new EndWhereCriteria(whereCriterion));
                    indexSummary++;

                    indent--;    // indent gone on group postfix.
                }
                else
                {
                    if (whereCriteria[i] != null)
                    {
                        WhereCriterion whereCriterionA = whereCriteria[i];

                        ICustomCriterion customCriterion = GetExtendedData(whereCriterionA);
                        if (null != customCriterion)
                        {
                            m_summaryArray.Add(whereCriterionA);

                            whereCriterionLanguage += (includeHtml
                                ? (indent+1).ToString() + ";" + SecurityElement.Escape(customCriterion.NaturalLanguage)
                                : customCriterion.NaturalLanguage);

                            if (i < whereCriteria.Count - 1)
                            {
                                whereCriterionLanguage += (includeHtml
                                    ? FormatHTML(
                                        Resources.LocalizedStrings.GetString("LogicalOperatorToolTip"),
                                        indexSummary.ToString(System.Globalization.CultureInfo.CurrentCulture),
                                        LogicalOperatorToString(whereCriteria.GetLogicalOperatorAfter(i)))
                                    : LogicalOperatorToString(whereCriteria.GetLogicalOperatorAfter(i)));

                                whereCriterionLanguage += "\n";
                            }
                            // indexSummary advances only for criteria that have a custom criterion
                            // attached, matching the m_summaryArray.Add above. Criteria without
                            // one are neither shown nor counted.
                            indexSummary++;
                        }
                    }
                }

            }
            return whereCriterionLanguage;
        }

        /// <summary>
        /// Recursively try to find the WhereCriteria containing whereCriterion.
        /// </summary>
        /// <param name="whereCriteria">WhereCriteria containing whereCriterion.</param>
        /// <param name="whereCriterion">WhereCriterion to find in WhereCriteria.</param>
        /// <returns>WhereCriteria that contains whereCriterion or null if not found.</returns>
        public static WhereCriteria FindParentWhereCriterion(WhereCriteria whereCriteria, WhereCriterion whereCriterion)
        {
            if (whereCriteria == null || whereCriterion == null)
            {
                return null;
            }
            
            if (-1 != whereCriteria.IndexOf(whereCriterion))
            {
                return whereCriteria;
            }
            else
            {
                for (int index = 0; index < whereCriteria.Count; ++index)
                {
                    if (whereCriteria[index] is WhereCriteria)
                    {
                        WhereCriteria parentWhereCriteria = FindParentWhereCriterion(whereCriteria[index] as WhereCriteria, whereCriterion);
                        if (null != parentWhereCriteria)
                        {
                            return parentWhereCriteria;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recursively finds the WhereCriteria of the query containing the specified whereCriterion.
        /// </summary>
        /// <param name="whereCriterion"></param>
        /// <returns></returns>
        private WhereCriteria FindParentWhereCriteria(WhereCriterion whereCriterion)
        {
            return FindParentWhereCriterion(m_auiQuery.WhereClause, whereCriterion);
        }

        /// <summary>
        /// Create Custom Criterion
        /// </summary>
        /// <param name="ccLan"></param>
        /// <param name="whereCriterion"></param>
        /// <returns></returns>
        private static ICustomCriterion CreateCustomCriterion(ICCLan ccLan, WhereCriterion whereCriterion)
        {
            //As there are two ways of setting Extended Data to a WhereCriterion: 
            //1. SetExtendedData which sets Extended Data as ICustomCriterion
            //2. whereCriterion.ExtendedDataValueSetter[CRITERION] = "<ICustomCriterionName>"
            //Here we handle setting custom criterion for second case - Cast apps may not know about Custom Criterion
            string criterionName = null;
            whereCriterion.ExtendedData.TryGetValueAs<string>(CRITERION, out criterionName);

            if (criterionName == null)
            {
                if (whereCriterion is Expression)
                {
                    criterionName = @"RENRALIO.EC.Controls.PropertyPanelCriterion";
                }
                else if (whereCriterion is RelatedCriterion)
                {
                    criterionName = @"RENRALIO.EC.Controls.RelationshipCustomCriterion";
                }
            }

            Type[] criterions = ExtensionDirectory.GetImplementationsOf(typeof(ICustomCriterion));
            if (null == criterions)
            {
                return null;
            }

            // Every ICustomCriterion implementation with a public parameterless constructor is
            // instantiated until one reports a matching Name. Types that fail to construct are
            // skipped silently, and null is returned when none match.
            foreach (Type type in criterions)
            {
                try
                {
                    if (type.IsAbstract)
                        continue;

                    ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                    if (constructor == null || constructor.IsAbstract)
                        continue;
                    else
                    {
                        ICustomCriterion ecCriterion = type.InvokeMember(constructor.Name, BindingFlags.CreateInstance, null, null, null, CultureInfo.InvariantCulture) as ICustomCriterion;
                        
                        //As long as name match, we don't care about version
                        if (ecCriterion.Name == criterionName) 
                        {
                            ecCriterion.Class = ccLan;
                            ecCriterion.WhereCriterion = whereCriterion;
                            return ecCriterion;
                        }
                    }
                }
                catch
                { }
            }
            return null;
        }

        /// <summary>
        /// Return the selected property summary.
        /// </summary>
        /// <param name="returnEmptyStringForNoProperties">If true an empty string is returned when no properties are selected.</param>
        /// <returns>Return the selected property summary.</returns>
        private string GetSelectPropertiesToolTip(bool returnEmptyStringForNoProperties)
        {
            string returnedString = String.Empty;

            if (this.SelectAllProperties)
            {
                returnedString += Resources.LocalizedStrings.GetString("AllPropertiesSelected");
            }
            else
            {
                List<IECProperty> selectedProperties = this.SelectedProperties;
                if (null != selectedProperties)
                {
                    foreach (IECProperty selectedProperty in selectedProperties)
                    {
                        if (returnedString.Length != 0)
                        {
                            returnedString += ", ";
                        }

                        returnedString += selectedProperty.DisplayLabel;
                    }
                }
            }

            foreach (RelatedInstanceSelectCriteria relatedInstance in RelatedProperties)
            {
                returnedString += "\r";
                returnedString += CCLRelationshipClass.GetRoleLabel(relatedInstance.RelatedClassSpecifier.RelationshipClass, relatedInstance.RelatedClassSpecifier.RelatedDirection);
                returnedString += ": ";

                if (relatedInstance.SelectAllProperties)
                {
                    returnedString += Resources.LocalizedStrings.GetString("AllPropertiesSelected");
                }
                else
                {
                    for (int i = 0; i < relatedInstance.SelectedProperties.Count; i++)
                    {
                        if (0 < i)
                            returnedString += ", ";

                        returnedString += relatedInstance.SelectedProperties[i].DisplayLabel;
                    }
                }
            }

            // Only text that is empty after trimming counts as empty, so a lone "\r" from a
            // related instance block does not suppress the fallback text.
            if (returnedString.Trim().Length == 0 && !returnEmptyStringForNoProperties)
                returnedString = Resources.LocalizedStrings.GetString("NoSelectedProperties");

            return returnedString;
        }

        /// <summary>
        /// The Items Tool Tip display.
        /// </summary>
        /// <returns>The names of the Items.</returns>
        private string GetItemsToolTip()
        {
            string returnValue = String.Empty;
            int count = 0;

            foreach (ICCLan ccLanClass in this.Classes)
            {
                ++count;
                if (0 < returnValue.Length)
                    returnValue += ", ";

                returnValue += ccLanClass.DisplayLabel;

                // The tooltip lists at most 200 class labels. When more classes exist, a total
                // count is appended.
                if (200 == count)
                    break;
            }

            if (count < this.SearchClassCount)
            {
                returnValue += string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.LocalizedStrings.GetString("TotalItemTypes"), this.SearchClassCount);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets an ORDER BY summary.
        /// </summary>
        /// <returns>Text describing query sort order.</returns>
        private string GetOrderByToolTip(bool includePrefix)
        {
            if (m_auiQuery.OrderBy.Count == 0)
            {
                return Resources.LocalizedStrings.GetString("SortByToolTipNoProperties");
            }
            else
            {
                string returnedString = string.Empty;
                if (includePrefix)
                    returnedString += Resources.LocalizedStrings.GetString("SortByToolTip") + " ";

                for (int i = 0; i < m_auiQuery.OrderBy.Count; i++)
                {
                    if (i > 0)
                    {
                        returnedString += ", ";
                    }

                    returnedString += m_auiQuery.OrderBy.GetAt(i).PropertyAccessor;
                }

                return returnedString;
            }
        }

        /// <summary>
        /// GetPotentialClasses
        /// </summary>
        /// <param name="classes"></param>
        /// <param name="whereCriteria"></param>
        /// <returns></returns>
        private List<ICCLan> GetPotentialClasses(List<ICCLan> classes, WhereCriteria whereCriteria)
        {
            if (whereCriteria == null)
            {
                throw new ArgumentNullException("whereCriteria");
            }

            // Each property expression narrows the class list to the classes that have its
            // left-side property. Nested groups narrow the current list further.
            for (int i = 0; i < whereCriteria.Count; i++)
            {
                WhereCriterion queryWhereCriteria = whereCriteria[i];

                PropertyExpression propertyExpression = queryWhereCriteria as PropertyExpression;
                if (null == queryWhereCriteria)
                {
                    continue;
                }
                else if (null != propertyExpression)
                {
                    classes = CCLanHelper.FilterClassesByProperty(classes, propertyExpression.LeftSideProperty);
                }
                else if (queryWhereCriteria is WhereCriteria)
                {
                    classes = GetPotentialClasses(classes, queryWhereCriteria as WhereCriteria);
                }
            }
            return classes;
        }

        /// <summary>
        /// Attach the custom criterion to an WhereCriterion.
        /// </summary>
        /// <param name="whereCriterion"></param>
        /// <param name="customCriterion"></param>
        private static void SetExtendedData(WhereCriterion whereCriterion, ICustomCriterion customCriterion)
        {
            whereCriterion.ExtendedDataValueSetter[CRITERION] = customCriterion;
        }

        /// <summary>
        /// Get the Custom Criterion associated with an WhereCriterion.
        /// </summary>
        /// <param name="whereCriterion"></param>
        /// <returns></returns>
        private static ICustomCriterion GetExtendedData(WhereCriterion whereCriterion)
        {
            ICustomCriterion customCriterion = null;
            whereCriterion.ExtendedData.TryGetValueAs<ICustomCriterion>(CRITERION, out customCriterion);

            return customCriterion;
        }

        /// <summary>
        /// InternalGetNaturalLanguage
        /// </summary>
        /// <param name="includeHtml"></param>
        /// <param name="getFullQuery"></param>
        /// <returns></returns>
        private string InternalGetNaturalLanguage(bool includeHtml, bool getFullQuery)
        {
            string returnedString = String.Empty;

            if (this.SearchClassCount == 0)
                return returnedString;

            int indent = 0;

            int indexSummary = 1;

            string queryPart1 = string.Empty;

            if (this.SearchType == SearchType.Class)
            {
                queryPart1 = Resources.LocalizedStrings.GetString("SearchForAll");
                queryPart1 += " \"";
                if (includeHtml)
                {
                    queryPart1 += "<B>";
                    queryPart1 += SecurityElement.Escape(m_auiQuery.SearchClasses[0].Class.DisplayLabel);
                    queryPart1 += "</B>";
                }
                else
                    queryPart1 += m_auiQuery.SearchClasses[0].Class.DisplayLabel;

                queryPart1 += "\"";
            }
            else
            {
                // The format argument -2 matches ITEMS_HYPERLINK_ID, the id used for the items
                // link below.
                if (getFullQuery) // if this is the full query use the singular.
                    queryPart1 = string.Format(CultureInfo.CurrentCulture, Resources.LocalizedStrings.GetString("SearchFor"), -2);
                else
                    queryPart1 = string.Format(CultureInfo.CurrentCulture, Resources.LocalizedStrings.GetString("SearchForAny"), -2);

                queryPart1 += " ";
                if (includeHtml || getFullQuery)
                {
                    string itemsTooltip = GetItemsToolTip();
                    if (includeHtml)
                    {
                        queryPart1 += "<a tip=\"";
                        queryPart1 += SecurityElement.Escape(itemsTooltip);
                        queryPart1 += "\" id=\"";
                        queryPart1 += ITEMS_HYPERLINK_ID;
                        queryPart1 += "\">";
                        queryPart1 += Resources.LocalizedStrings.GetString("Items");
                        queryPart1 += "</a>";
                    }
                    else
                        queryPart1 += itemsTooltip;
                }
                else
                    queryPart1 += Resources.LocalizedStrings.GetString("Items");
            }

            if (ShowProperties)
            {
                string selectProperties = GetSelectPropertiesToolTip(getFullQuery);

                if (includeHtml)
                {
                    // The link ids identify the clicked link.
                    queryPart1 += " " + FormatHTML(selectProperties, PROPERTIES_HYPERLINK_ID, Resources.LocalizedStrings.GetString("SelectedProperties"));
                }
                else if (getFullQuery == true)
                {
                    if (this.SelectAllProperties)
                        queryPart1 += ", " + Resources.LocalizedStrings.GetString("SelectAllProperties");
                    else if (string.IsNullOrEmpty(selectProperties))
                    {
                        queryPart1 += ", " + Resources.LocalizedStrings.GetString("SelectNoProperties");
                    }
                    else
                        queryPart1 += ", " + Resources.LocalizedStrings.GetString("SelectedProperties_NoHTML") + " " + selectProperties;
                }
            }

            if (ShowSortBy)
            {
                string orderby = GetOrderByToolTip(!getFullQuery);

                if (includeHtml)
                {
                    queryPart1 += " " + FormatHTML(orderby, ORDERBY_HYPERLINK_ID, Resources.LocalizedStrings.GetString("SortBy"));
                }
                else if (getFullQuery && 0 < m_auiQuery.OrderBy.Count)
                {
                    queryPart1 += ", " + Resources.LocalizedStrings.GetString("SortBy_NoHTML") + " " + orderby;
                }
            }

            if (includeHtml)
            {
                returnedString += indent.ToString();
                returnedString += ";";
            }
            returnedString += queryPart1;
            returnedString += "\n";

            // The summary array is rebuilt on every natural language pass. Any display index held
            // by a caller is only valid until the next UpdateSummaryDescription.
            m_summaryArray.Clear();
            // The summary array is one-based: slot 0 holds null so that index 1 is the first
            // displayed criterion. Criteria are added starting from indexSummary = 1, and callers
            // that pass a display index rely on this offset.
            m_summaryArray.Add(null);  // One based.
            string whereCriterionLanguage = GetWhereCriterionLanguage(m_auiQuery.WhereClause, ref indexSummary, indent, includeHtml);
            if (!String.IsNullOrEmpty(whereCriterionLanguage) && getFullQuery)
            {
                returnedString += ", ";
            }
            returnedString += whereCriterionLanguage;
            return returnedString;
        }

        /// <summary>
        /// Formats a hyperlink with a tooltip and an id.
        /// </summary>
        /// <param name="tooltip"></param>
        /// <param name="id"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string FormatHTML(string tooltip, string id, string text)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                @"<a tip=""{0}"" id=""{1}"">{2}</a>",
                tooltip, id, text);
        }

        /// <summary>
        /// Create an ECQuery from the given AUI query.
        /// </summary>
        /// <returns>ECQuery based on the given query.</returns>
        private ECQuery CreateECQuery(ECQuery auiQuery)
        {
            // The AUI query is round-tripped through XML to produce an independent ECQuery
            // resolved against the current schemas. The where clause is then replaced, because the
            // AUI form carries custom criteria objects in its extended data.
            using (MemoryStream completeQuery = new MemoryStream())
            {
                XmlTextWriter xmlTextWriter = new XmlTextWriter(completeQuery, System.Text.Encoding.UTF8);
                DynamicXmlSerializer.Serialize(xmlTextWriter, auiQuery);
                xmlTextWriter.Flush();
                
                completeQuery.Seek(0, SeekOrigin.Begin);

                IExtendedParameters parameters = ExtendedParameters.Create();
                if (!Connectionless)
                    NamedValueAccessor<QueryDeserializationSchemaContext, object>.SetIn(parameters, 
                        PersistenceServiceFactory.GetService().GetSchemaContext(this.Connection));
                else
                    NamedValueAccessor<QueryDeserializationSchemaContext, object>.SetIn(parameters, this.Schemas);

                ECQuery deserializedQuery = DynamicXmlSerializer.Deserialize(new XmlTextReader(completeQuery), parameters) as ECQuery;
                // The where clause is rebuilt from the custom criteria through OnUpdateQuery. The
                // serialized copy of the AUI where clause is discarded.
                deserializedQuery.WhereClause = WhereCriteriaFromAUIWhereCriteria(auiQuery.WhereClause);

                // The search type is stored so that assigning this query back through the Query
                // setter restores it, instead of inferring it from the class counts.
                deserializedQuery.ExtendedDataValueSetter[SEARCHTYPE] = m_searchType;

                deserializedQuery.IsCaseSensitive = this.IsQueryCaseSensitive;

                return deserializedQuery;
            }
        }

        #region EndWhereCriteria
        /// <summary>
        /// EndWhereCriteria - Marks the end of a grouped WhereCriteria in the summary.
        /// </summary>
        public class EndWhereCriteria : WhereCriterion
        {
            private WhereCriteria m_whereCriteria;

            public EndWhereCriteria(WhereCriteria whereCriteria)
            {
                if (null == whereCriteria)
                {
                    throw new Exception("WhereCriteria cannot be null.");
                }
                m_whereCriteria = whereCriteria;
            }

            public WhereCriteria WhereCriteria
            {
                get
                {
                    return m_whereCriteria;
                }
            }
        }
        #endregion
    }
    #endregion // AUIQueryBuilder
}
