/*
 * Wraps the paged CCL instances returned for an ECQuery and can render the current page or all
 * pages as an ADO.NET DataSet. Schema building comes first. It makes one table per search class
 * and a child table for each struct or array property, joined to its owner by an integer
 * _PrimaryKey/_ForeignKey relation. Columns of selected related instances are flattened into the
 * owner's table under "$"-joined prefixes. Row filling then walks the same properties and reads
 * those keys back. When an environment variable turns it on, instances are merged by class name
 * and instance id as they load, so repeated objects share one reference. A depth-first walk over
 * relationships backs a text dump of the query and its results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using RENRALIO.Logging;
using RENRALIO.ECSystem.Logging;


namespace RENRALIO.EC.Persistence
{
    [DataContract]
    public class QueryResults : PageableContainer<ICCLInstance>, IPageableContainerExposingDataSets
    {
        /// <summary>
        /// Of the fields declared here, only the query is marked as a data member, so data contract
        /// serialization carries the query but not the settings, the cached DataSet or the
        /// duplicate-tracking maps.
        /// </summary>
        [DataMember]
        private ECQuery m_query;

        /// <summary>
        /// Settings given at construction; their page size and cached page count are also handed to
        /// the base container.
        /// </summary>
        private IReadOnlyQuerySettings m_querySettings;
        /// <summary>
        /// Shared by GetPageAsDataSet and GetAllAsDataSet. It is created on first use, its rows are
        /// cleared and refilled on each call, and the same object is returned every time, so a
        /// caller holding an earlier result sees it change.
        /// </summary>
        private DataSet m_resultSet;
        /// <summary>
        /// Caches ShouldRemoveDuplicatesForClass answers per class, so the base-class walk runs at
        /// most once per class; it is created only when duplicate removal is on at construction.
        /// </summary>
        private Dictionary<ICCLan, bool> m_removeDuplicatesForClass;
        /// <summary>
        /// Related classes named in the query's select clause, keyed by class name; classes whose
        /// own or base class name appears here are merged on load.
        /// </summary>
        private Dictionary<string, ICCLan> m_classesInRelatedClause;

        /// <summary>
        /// Integer auto-increment column added to a table only when a struct or array child
        /// relation is created for it; child rows copy its value into _ForeignKey.
        /// </summary>
        private const string COLUMN_PRIMARYKEY = "_PrimaryKey";
        private const string COLUMN_FOREIGNKEY = "_ForeignKey";
        private const string COLUMNNAME_SEPARATOR_TOKEN = "$"; // can't use "." or it will be misinterpreted by XML Path

        public const string QUERY_RESULTS_TABLENAME = "ObjectQueryResults";

        private static ILogger m_logger;
        /// <summary>
        /// Created on first access and then reused by every instance of this class.
        /// </summary>
        private static ILogger Logger
        {
            get
            {
                if (m_logger == null)
                {
                    m_logger = LoggerManager.CreateLogger("RENRALIO.EC.Persistence.PageableContainer");
                }
                return m_logger;
            }
        }

        /// <summary>
        /// Reads the duplicate-removal switch from the environment once per container and prepares
        /// the lookup maps only when it is on.
        /// </summary>
        public QueryResults
        (
            RepositoryConnection connection,
            int elementCount,
            IReadOnlyQuerySettings querySettings,
            IPageableContainerDataSupplier<ICCLInstance> resultSupplier,
            ECQuery query
        )
                : base(connection, elementCount, querySettings.PageSize, querySettings.CachedPageCount, resultSupplier)
        {
            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }
            else
            {
                m_query = query;
                m_querySettings = querySettings;
                // Off unless the variable holds a true value; GetEnvironmentVariableBoolValue
                // decides which spellings count.
                m_removeDuplicates = GetEnvironmentVariableBoolValue("WIP_RemoveDuplicatesFromQueryResults", false);
                if (m_removeDuplicates)
                {
                    // This call can turn the flag back off when the query selects no related
                    // classes.
                    InitializeForDuplicateRemoval();
                }
            }
        }

        /// <summary>
        /// An unset variable gives the default, and "1" and "0" are checked before Boolean.Parse,
        /// which accepts "true" or "false" in any letter case. Any other text, such as "yes", makes
        /// Parse throw; the error is logged and the default is returned instead of failing
        /// construction.
        /// </summary>
        private static bool GetEnvironmentVariableBoolValue(string environmentVariableName, bool defaultValue)
        {
            string value = System.Environment.GetEnvironmentVariable (environmentVariableName);
            if (value == null)
            {
                return defaultValue;
            }
            else 
            {
                try
                {
                    if (value == "1")
                    {
                        return true;
                    }
                    if (value == "0")
                    {
                        return false;
                    }

                    return Boolean.Parse(value);
                }
                catch (Exception ex)
                {
                    Logger.error("Value of environment variable \"" + environmentVariableName + "\" (" + value
                        + ") cannot be converted to a boolean. Use \"true\" or \"false\" or \"1\" or \"0\".\n"
                        + "Exception: " + ex.ToString());

                    return defaultValue;
                }
            }
        }

        public ECQuery ContainerQuery
        {
            get
            {
                return m_query;
            }
        }

        public IReadOnlyQuerySettings QuerySettings
        {
            get
            {
                return m_querySettings;
            }
        }

        /// <summary>
        /// Delegates to the base container's indexer, so the index is interpreted and range-checked
        /// there.
        /// </summary>
        public ICCLInstance GetResultAtPageIndex(int index)
        {
            return this[index];
        }

        // caller is responsible to ensure the existink DataSet matches the ECQuery
        private static DataTable InitializeDataSetSchema(ECQuery query, DataSet dataSet)
        {
            // A null DataSet is allowed and yields null with no work done.
            if (dataSet == null)
            {
                return null;
            }

            DataTable thisTable = null;

            // For each search class, the table named after the class is reused if present, so
            // repeated calls add only the tables and columns still missing.
            foreach (SearchClass searchClass in query.SearchClasses)
            {
                ICCLan ccLan = searchClass.Class;
                // the table to add columns to must be the one for ccLan
                if (!dataSet.Tables.Contains(ccLan.Name))
                {
                    thisTable = new DataTable(ccLan.Name);
                    dataSet.Tables.Add(thisTable);
                }
                else
                {
                    thisTable = dataSet.Tables[ccLan.Name];
                }
                // Every search class is given the query's whole select clause, not a per-class
                // one, so related-instance columns are added to each class table.
                AddColumnsToTable(searchClass.Class, query.SelectClause, thisTable, dataSet, null);
            }

            // Only the table of the last search class is returned, or null when the query has no
            // search classes; the callers shown ignore the value.
            return thisTable;
        }

        /// <summary>
        /// Finds a row's table by the instance's class name. An instance whose class the query does
        /// not contain as a search class is rejected with a ProgrammerException rather than given a
        /// new table.
        /// </summary>
        private static DataTable GetTableFromInstance(DataSet dataSet, ECQuery query, ICCLInstance instance)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            ICCLan instanceClass = instance.ClassDefinition;
            if (!query.ContainsSearchClass(instanceClass))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("Instance must refer to class in the query"));
            }

            // Yields null when the DataSet has no table of that name, which AddRowFromInstance
            // turns into an ArgumentNullException.
            return dataSet.Tables[instanceClass.Name];
        }

        /// <summary>
        /// Returns the page as a DataSet
        /// </summary>
        /// <returns>DataSet.</returns>
        public DataSet GetPageAsDataSet()
        {
            // With a service client the page comes from the client, and m_resultSet is neither
            // created nor touched.
            if (ServiceClient != null)
            {
                return ServiceClient.GetPageAsDataSet();
            }
            else
            {
                if (m_resultSet == null)
                {
                    m_resultSet = new DataSet();
                }

                // The schema is reapplied on each call; existing tables and columns are kept and
                // only missing ones are added.
                InitializeDataSetSchema(m_query, m_resultSet);

                // remove any existing rows
                for (int i = m_resultSet.Tables.Count - 1; i >= 0; i--)
                {
                    // Clearing runs from the last table back to the first. Struct and array child
                    // tables, which are added after the table that owns them, are emptied before
                    // that table, and no rows from an earlier call remain.
                    m_resultSet.Tables[i].Clear();
                }

                // Only the instances of the current page are written, one row each in their class
                // table plus any child rows.
                foreach (ICCLInstance instance in ElementsInCurrentPage)
                {
                    AddRowFromInstance(m_resultSet, m_query, instance, null, null);
                }

                return m_resultSet;
            }
        }

        /// <summary>
        /// Returns all pages as a DataSet
        /// </summary>
        /// <returns>DataSet.</returns>
        public DataSet GetAllAsDataSet()
        {
            // Same steps as GetPageAsDataSet, but it iterates ElementsInAllPages, so the DataSet
            // holds every result rather than one page.
            if (ServiceClient != null)
            {
                return ServiceClient.GetAllAsDataSet();
            }
            else
            {
                if (m_resultSet == null)
                {
                    m_resultSet = new DataSet();
                }

                InitializeDataSetSchema(m_query, m_resultSet);

                // remove any existing rows
                for (int i = m_resultSet.Tables.Count - 1; i >= 0; i--)
                {
                    m_resultSet.Tables[i].Clear();
                }

                foreach (ICCLInstance instance in ElementsInAllPages)
                {
                    AddRowFromInstance(m_resultSet, m_query, instance, null, null);
                }

                return m_resultSet;
            }
        }

        /// <summary>
        /// Fills a caller-owned DataSet one instance at a time, and a null DataSet or instance is
        /// ignored without error. Schema setup runs on every call and adds nothing once the tables
        /// exist; the new row is appended without clearing earlier ones.
        /// </summary>
        public static void AddElementToDataset(ECQuery query, ICCLInstance instance, DataSet dataSet)
        {
            if (dataSet == null || instance == null)
            {
                return;
            }

            InitializeDataSetSchema(query, dataSet);
            AddRowFromInstance(dataSet, query, instance, null, null);
        }

        /// <summary>
        /// Returns the table's _PrimaryKey column and creates it on first request as an
        /// auto-incrementing int, so each owner row gets a distinct key for child rows to point to.
        /// With the default seed and step, rows get 0, 1, 2 and so on.
        /// </summary>
        private static DataColumn GetPrimaryKey(DataTable table)
        {
            DataColumn column = table.Columns[COLUMN_PRIMARYKEY];
            if (column != null)
            {
                return column;
            }

            column = table.Columns.Add(COLUMN_PRIMARYKEY);
            column.DataType = typeof(int);
            column.AutoIncrement = true;
            return column;
        }

        /// <summary>
        /// Returns or creates the child table's _ForeignKey column. It is a plain int because its
        /// value is copied from the owner's _PrimaryKey when the child row is filled.
        /// </summary>
        private static DataColumn GetForeignKey(DataTable table)
        {
            DataColumn column = table.Columns[COLUMN_FOREIGNKEY];
            if (column != null)
            {
                return column;
            }

            column = table.Columns.Add(COLUMN_FOREIGNKEY);
            column.DataType = typeof(int);
            return column;
        }

        /// <summary>
        /// The child table name is the owner class plus the property. Class "Pump" with property
        /// "Readings" gives "Pump-Readings", so the same property name on different classes gets
        /// separate tables.
        /// </summary>
        private static string TablenameForStructOrArrayProperty(ICCLan ccLan, IECProperty property)
        {
            return ccLan.Name + "-" + property.Name;
        }

        /// <summary>
        /// Joins both table names, for example "Pump_to_Pump-Readings"; the name is also the lookup
        /// key that keeps the relation from being added twice.
        /// </summary>
        private static string RelationNameToSecondaryTable(DataTable primaryTable, DataTable secondaryTable)
        {
            return primaryTable.TableName + "_to_" + secondaryTable.TableName;
        }

        /// <summary>
        /// Null becomes "", an empty prefix stays empty, and a non-empty prefix gets the separator
        /// appended. So "Rel" becomes "Rel$" and property "Name" under it becomes column
        /// "Rel$Name"; nested relations stack, and "Rel$" plus "Sub" becomes "Rel$Sub$".
        /// </summary>
        private static void StandardizeColumnPrefix(ref string columnPrefix)
        {
            if (columnPrefix == null)
            {
                columnPrefix = "";
            }
            else if (columnPrefix.Length > 0)
            {
                columnPrefix += COLUMNNAME_SEPARATOR_TOKEN;
            }
        }

        /// <summary>
        /// Adds one column per primitive property and one child table plus relation per struct or
        /// array property. The property set is chosen the same way as in
        /// AddPropertyValuesToRowFromInstance, which relies on these columns and tables existing.
        /// </summary>
        private static void AddPropertyColumnsToTable(ICCLan ccLan, SelectCriteria selectCriteria, DataTable table, DataSet dataSet, string columnPrefix)
        {
            DataColumn column = null;
            IEnumerator propertyEnumerator;
            if (selectCriteria == null || selectCriteria.SelectAllProperties)
            {
                // no select critera, or select all properties? iterate over all properties
                // GetEnumerator(true) is recursive and traverses base class properties
                propertyEnumerator = ccLan.GetEnumerator(true);
            }
            else
            {
                // iterate over selected properties only
                propertyEnumerator = selectCriteria.SelectedProperties.GetEnumerator();
            }

            // iterate over the properties
            while (propertyEnumerator.MoveNext())
            {
                IECProperty property = propertyEnumerator.Current as IECProperty;

                // primitive type? make a column
                if (property.Type is IECPrimitiveType)
                {
                    column = new DataColumn(columnPrefix + property.Name);
                    column.Caption = property.DisplayLabel;
                    column.DataType = ((IECPrimitiveType)property.Type).NativeCLRType;
                    // On a name collision the first column is kept, so when two properties map to
                    // the same prefixed name, the first one's type and caption stay.
                    if (!table.Columns.Contains(column.ColumnName))
                    {
                        table.Columns.Add(column);
                    }
                }

                // struct type? make a new table and relation
                else if (property.Type is ICCLan)
                {
                    // make a new table for the struct
                    string tablename = TablenameForStructOrArrayProperty(ccLan, property);
                    DataTable structTable = dataSet.Tables[tablename];
                    if (structTable == null)
                    {
                        structTable = new DataTable(tablename);
                        dataSet.Tables.Add(structTable);
                        // Struct columns are built only when the table is first created, from the
                        // struct class with no select criteria, so every struct property is
                        // included; the "" prefix stays empty after standardizing.
                        AddColumnsToTable(property.Type as ICCLan, null, structTable, dataSet, "");
                    }

                    // add a relation
                    string relationName = RelationNameToSecondaryTable(table, structTable);
                    // Relations are looked up by name, so repeated schema builds add each
                    // owner-to-child relation once; creating one also gives the owner table its
                    // _PrimaryKey column.
                    if (dataSet.Relations[relationName] == null)
                    {
                        DataColumn myColumn = GetPrimaryKey(table);
                        DataColumn foreignColumn = GetForeignKey(structTable);
                        DataRelation relation = new DataRelation(relationName, myColumn, foreignColumn);
                        dataSet.Relations.Add(relation);
                    }
                }

                // array type? make a new table and relation
                else if (property.Type is IECArrayType)
                {
                    IECType elementType = (property.Type as IECArrayType).ElementType;

                    string tablename = TablenameForStructOrArrayProperty(ccLan, property);
                    DataTable arrayTable = dataSet.Tables[tablename];
                    if (arrayTable == null)
                    {
                        arrayTable = new DataTable(tablename);
                        dataSet.Tables.Add(arrayTable);

                        // An array of primitives gets a single value column named after the
                        // element type, and an array of structs gets the struct's columns; each
                        // array element later becomes one row.
                        if (elementType is IECPrimitiveType)
                        {
                            column = new DataColumn(elementType.Name);
                            column.Caption = elementType.DisplayLabel;
                            column.DataType = ((IECPrimitiveType)elementType).NativeCLRType;
                            if (!arrayTable.Columns.Contains(column.ColumnName))
                            {
                                arrayTable.Columns.Add(column);
                            }
                        }
                        else if (elementType is ICCLan)
                        {
                            AddColumnsToTable(elementType as ICCLan, null, arrayTable, dataSet, "");
                        }
                        else
                        {
                            // Element types that are neither primitive nor struct get no columns
                            // and are reported through LogErrorAndAssert.
                            LoggerManager.LogErrorAndAssert(Logger, "Property type '" + elementType.Name + "' not supported", true);
                        }
                    }

                    // add a relation
                    string relationName = RelationNameToSecondaryTable(table, arrayTable);
                    if (dataSet.Relations[relationName] == null)
                    {
                        DataColumn myColumn = GetPrimaryKey(table);
                        DataColumn foreignColumn = GetForeignKey(arrayTable);
                        DataRelation relation = new DataRelation(relationName, myColumn, foreignColumn);
                        dataSet.Relations.Add(relation);
                    }
                }
                else
                {
                    // Property types outside primitive, struct and array add nothing to the schema
                    // and are reported through LogErrorAndAssert.
                    LoggerManager.LogErrorAndAssert(Logger, "AddColumnsToTable does not support property type '" + property.Type.Name + "'", true);
                }
            }
        }

        /// <summary>
        /// Standardizes the prefix once, then adds the class's own property columns. For each
        /// related instance in the select criteria, it then adds the related class's columns to
        /// this same table under the prefix extended by the relationship class name, recursing for
        /// nested related selections.
        /// </summary>
        private static void AddColumnsToTable(ICCLan ccLan, SelectCriteria selectCriteria, DataTable table, DataSet dataSet, string columnPrefix)
        {
            StandardizeColumnPrefix(ref columnPrefix);
            AddPropertyColumnsToTable(ccLan, selectCriteria, table, dataSet, columnPrefix);

            // loop for the selected related instances
            if (selectCriteria != null)
            {
                // selected relations
                foreach (RelatedInstanceSelectCriteria relatedInstance in selectCriteria.SelectedRelatedInstances)
                {
                    // Related-instance columns go into the owner's table rather than a separate
                    // table, so one row holds an instance and its selected related instances.
                    AddColumnsToTable
                    (
                        relatedInstance.RelatedClassSpecifier.RelatedClass,
                        relatedInstance,
                        table,
                        dataSet,
                        columnPrefix + relatedInstance.RelatedClassSpecifier.RelationshipClass.Name
                    );
                }
            }
        }

        /// <summary>
        /// Fills a row that is already in its table from an instance or struct value, mirroring
        /// AddPropertyColumnsToTable. Primitives go to prefixed columns, each struct property adds
        /// one child row, and each array element adds one child row, all keyed to this row's
        /// primary key.
        /// </summary>
        private static void AddPropertyValuesToRowFromInstance(DataSet dataSet, DataTable instanceTable, ICCLan ccLan, SelectCriteria selectCriteria, ICCLUnitContainer instance, DataRow row, string columnPrefix)
        {
            IEnumerator propertyEnumerator;
            if (selectCriteria == null || selectCriteria.SelectAllProperties)
            {
                // no select critera, or select all properties? iterate over all properties
                // GetEnumerator(true) is recursive
                propertyEnumerator = ccLan.GetEnumerator(true);
            }
            else
            {
                // iterate over selected properties only
                propertyEnumerator = selectCriteria.SelectedProperties.GetEnumerator();
            }

            // The key stays 0 when the table has no _PrimaryKey column, which GetPrimaryKey adds
            // only when a struct or array relation was created for the table.
            int thisInstancePK = 0;
            DataColumn pkColumn = instanceTable.Columns[COLUMN_PRIMARYKEY];
            if (pkColumn != null)
            {
                // Read from the row after it was added to its table, so child rows get the key
                // this row holds in the table.
                thisInstancePK = (int)row[pkColumn];
            }

            // iterate over the properties
            while (propertyEnumerator.MoveNext())
            {
                IECProperty property = propertyEnumerator.Current as IECProperty;

                // primitive type? set the property in the row
                if (property.Type is IECPrimitiveType)
                {
                    // The column must match the name AddPropertyColumnsToTable built from the same
                    // prefix and property name.
                    DataColumn column = instanceTable.Columns[columnPrefix + property.Name];
                    try
                    {
                        // Accept null results; disregard value if the nativeValue is null
                        if (instance[property.Name] != null 
                            && instance[property.Name].IsNull == false)
                        {
                            row[column] = instance[property.Name].NativeValue;
                        }
                    }
                    catch (CCLObj.CCLObjException.PropertyNotFound)
                    {
                        // A property missing on the instance is reported through LogErrorAndAssert
                        // instead of being rethrown.
                        LoggerManager.LogErrorAndAssert(Logger, "Expected property " + property.Name + " not found", true);
                    }
                }

                // struct type? add a row to the child table
                else if (property.Type is ICCLan)
                {
                    // find the child table for the struct
                    string tablename = TablenameForStructOrArrayProperty(ccLan, property);
                    DataTable structTable = dataSet.Tables[tablename];
                    if (structTable == null)
                    {
                        LoggerManager.LogErrorAndAssert(Logger, "Could not find expected table " + tablename, true);
                    }
                    else
                    {
                        DataColumn foreignColumn = structTable.Columns[COLUMN_FOREIGNKEY];

                        if (foreignColumn == null)
                        {
                            LoggerManager.LogErrorAndAssert(Logger, "Can't find foreign key columm " + COLUMN_FOREIGNKEY + " in " + structTable.TableName, true);
                        }
                        else
                        {
                            // The child row is added first and then given the owner's key in
                            // _ForeignKey, which links it to the owner row through the relation
                            // built with the schema.
                            DataRow structRow = structTable.NewRow();
                            structTable.Rows.Add(structRow);
                            structRow[foreignColumn] = thisInstancePK;
                            // The struct value is filled with its own class and no select
                            // criteria, matching the all-properties columns built for the struct
                            // table.
                            AddPropertyValuesToRowFromInstance(dataSet, structTable, property.Type as ICCLan, null, instance[property.Name] as IECStructValue, structRow, "");
                        }
                    }
                }

                // array type? add rows to the child table
                else if (property.Type is IECArrayType)
                {
                    IECType elementType = (property.Type as IECArrayType).ElementType;

                    // find the child table for the array
                    string tablename = TablenameForStructOrArrayProperty(ccLan, property);
                    DataTable arrayTable = dataSet.Tables[tablename];
                    if (arrayTable == null)
                    {
                        LoggerManager.LogErrorAndAssert(Logger, "Can't find table " + tablename, true);
                    }
                    else
                    {
                        DataColumn foreignColumn = arrayTable.Columns[COLUMN_FOREIGNKEY];
                        if (foreignColumn == null)
                        {
                            LoggerManager.LogErrorAndAssert(Logger, "Can't find foreign key columm " + COLUMN_FOREIGNKEY + " in " + arrayTable.TableName, true);
                        }
                        else
                        {
                            // Each element adds one row. An array of three values under an owner
                            // with key 5 adds three rows whose _ForeignKey is 5, and an empty
                            // array adds none.
                            IECArrayValue instanceArray = instance[property.Name] as IECArrayValue;
                            for (int i = 0; i < instanceArray.Count; i++)
                            {
                                DataRow arrayRow = arrayTable.NewRow();
                                arrayTable.Rows.Add(arrayRow);

                                arrayRow[foreignColumn] = thisInstancePK;

                                ICCLan lan = elementType as ICCLan;
                                if (lan != null)
                                {
                                    // Struct elements fill the element class's columns with no
                                    // prefix.
                                    AddPropertyValuesToRowFromInstance(dataSet, arrayTable, lan, null, instanceArray[i] as IECStructValue, arrayRow, "");
                                }
                                else if (elementType is IECPrimitiveType)
                                {
                                    // Accept null elements; leave the column empty when there is no value
                                    if (instanceArray[i] != null && instanceArray[i].NativeValue != null)
                                    {
                                        // The column is found by the element type name, the same
                                        // name AddPropertyColumnsToTable gave it.
                                        arrayRow[elementType.Name] = instanceArray[i].NativeValue;
                                    }
                                }
                                else
                                {
                                    LoggerManager.LogErrorAndAssert(Logger, "Property type '" + elementType.Name + "' not supported", true);
                                }
                            }
                        }
                    }  
                }
                else
                {
                    LoggerManager.LogErrorAndAssert(Logger, "AddColumnsToRowFromInstance does not support property type '" + property.Type.Name + "'", true);
                }
            }
        }

        /// <summary>
        /// Writes the instance's own property values first. Then, for each related instance
        /// selected in the criteria, it writes the values of the first related instance found into
        /// the same row under the relationship-class prefix, recursing for nested selections. A
        /// selection with no related instance leaves its columns empty.
        /// </summary>
        private static void AddColumnsToRowFromInstance(DataSet dataSet, DataTable instanceTable, ICCLan ccLan, SelectCriteria selectCriteria, ICCLInstance instance, DataRow row, string columnPrefix)
        {
            StandardizeColumnPrefix(ref columnPrefix);
            AddPropertyValuesToRowFromInstance(dataSet, instanceTable, ccLan, selectCriteria, instance, row, columnPrefix);

            // loop for the selected related instances
            if (selectCriteria != null)
            {
                // Relationship instances are fetched once and reused for every related selection.
                ICCLRelationshipInstanceCollection relationshipInstanceCollection = instance.GetRelationshipInstances();

                // selected relations
                foreach (RelatedInstanceSelectCriteria relatedInstance in selectCriteria.SelectedRelatedInstances)
                {
                    IEnumerator e = relationshipInstanceCollection.GetRelatedInstances
                        (
                        relatedInstance.RelatedClassSpecifier.RelationshipClass,
                        relatedInstance.RelatedClassSpecifier.RelatedDirection,
                        relatedInstance.RelatedClassSpecifier.RelatedClass
                        ).GetEnumerator();

                    // Only the first match is used even when several related instances exist,
                    // since the row has one set of columns per relationship.
                    if (e.MoveNext())
                    {
                        ICCLInstance relatedInst = (ICCLInstance)e.Current;
                        AddColumnsToRowFromInstance
                        (
                            dataSet, 
                            instanceTable,
                            relatedInstance.RelatedClassSpecifier.RelatedClass,
                            relatedInstance,
                            relatedInst,
                            row,
                            columnPrefix + relatedInstance.RelatedClassSpecifier.RelationshipClass.Name
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Adds the row to its class table before filling it, because filling reads the row's
        /// primary key and child rows refer to it. Every call shown passes a null row, so a new row
        /// is created each time.
        /// </summary>
        private static void AddRowFromInstance(DataSet dataSet, ECQuery query, ICCLInstance instance, DataRow row, string columnPrefix)
        {
            DataTable instanceTable = GetTableFromInstance(dataSet, query, instance);
            if (instanceTable == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance", "instance must refer to valid instanceTable"));
            }

            if (row == null)
            {
                row = instanceTable.NewRow();
            }
            instanceTable.Rows.Add(row);
            AddColumnsToRowFromInstance(dataSet, instanceTable, instance.ClassDefinition, query.SelectClause, instance, row, columnPrefix);
        }


        /// <summary>
        /// The constructor overwrites this default with the environment switch.
        /// </summary>
        private bool m_removeDuplicates = true;

        /// <summary>
        /// Creates the per-class cache and the related-class map. When the select clause or its
        /// related list is missing, it returns right after creating the empty maps.
        /// </summary>
        private void InitializeForDuplicateRemoval()
        {
            m_removeDuplicatesForClass = new Dictionary<ICCLan, bool>();
            m_classesInRelatedClause = new Dictionary<string, ICCLan>();

            if (m_query.SelectClause == null || m_query.SelectClause.SelectedRelatedInstances == null)
            {
                return;
            }

            foreach (RelatedInstanceSelectCriteria selectCriteria in m_query.SelectClause.SelectedRelatedInstances)
            {
                ICCLan ccLan = selectCriteria.RelatedClassSpecifier.RelatedClass;

                // Several selections of the same related class name are recorded once.
                if (!m_classesInRelatedClause.ContainsKey(ccLan.Name))
                {
                    m_classesInRelatedClause.Add(ccLan.Name, ccLan);
                }
            }

            // With no related classes recorded, removal is turned off for the whole container, and
            // OnElementLoaded then returns instances unchanged.
            if (m_classesInRelatedClause.Count < 1)
            {
                m_removeDuplicates = false;
            }
        }

        /// <summary>
        /// Tells whether instances of this class are merged: true when the class name is a selected
        /// related class, otherwise whatever the base-class check returns. With "Pump" selected, a
        /// "Pump" instance qualifies directly, and other classes depend on their base classes. Each
        /// answer is cached per class.
        /// </summary>
        private bool ShouldRemoveDuplicatesForClass(ICCLan ccLan)
        {
            bool cachedResult;
            if (m_removeDuplicatesForClass.TryGetValue(ccLan, out cachedResult))
            {
                return cachedResult;
            }

            // for the requested class
            // traverse to base class until we find a match
            if (m_classesInRelatedClause.ContainsKey(ccLan.Name))
            {
                m_removeDuplicatesForClass[ccLan] = true;
                return true;
            }

            // The base-class check uses TraverseBaseClasses with a predicate matching base class
            // names, and its answer is cached like a direct match.
            bool result = ccLan.TraverseBaseClasses(delegate(ICCLan baseClass, object unused) 
                {
                    return m_classesInRelatedClause.ContainsKey(baseClass.Name);
                }
                , true, null);
            m_removeDuplicatesForClass[ccLan] = result;
            return result;
        }

        /// <summary>
        /// This is an overridable delegate for performing first-load operations on an instance that has just
        /// been loaded
        /// </summary>
        /// <param name="instance">The instance that has just been loaded</param>
        /// <returns>An instance that performs the same work as the original</returns>
        protected override ICCLInstance OnElementLoaded(ICCLInstance instance)
        {
            // Base processing runs first, so merging works on the instance the base returns.
            instance = base.OnElementLoaded(instance);

            if (!m_removeDuplicates)
            {
                return instance;
            }

            // Examine the relationships of the instance to see if the relationship instances point to instances that we have already visited.
            ICCLRelationshipInstanceCollection relationshipInstances = instance.GetRelationshipInstances();
            // An instance without a relationship collection is returned as loaded, which also
            // skips the class-level merge below.
            if (relationshipInstances == null)
            {
                return instance;
            }

            foreach (ICCLRelationshipInstance relationship in relationshipInstances)
            {
                // The flag is true when the instance is not the relationship's Target, and then
                // the other end examined is the Target; otherwise it is the Source.
                bool thisInstanceIsTargetOfRelationship = !(ReferenceEquals (instance, relationship.Target));

                // just account for the object at the other side of the relationship
                ICCLInstance relatedObject = thisInstanceIsTargetOfRelationship ? relationship.Target : relationship.Source;

                // Is there an existing entry in the table that matches this object?
                string uniqueInstanceIdentifier = relatedObject.ClassDefinition.Name + relatedObject.InstanceId;
                // The key is the class name followed by the instance id, so "Pump" and 42 give
                // "Pump42". The key is shared with the instance-level check below, so an object
                // seen first as a relationship end is matched later when it loads itself, and the
                // other way round.
                ICCLInstance cachedInstance;
                if (m_potentialDuplicates.TryGetValue(uniqueInstanceIdentifier, out cachedInstance)) // use TryGetValue to avoid exception handling
                {
                    // The new object is different from the cached instance
                    // We will link the relationship to the cached instance
                    if (!ReferenceEquals(cachedInstance, relatedObject)) 
                    {
                        // A different object under a known key has its relationship end repointed
                        // to the first-seen object, so every relationship reaches one shared
                        // instance.
                        Logger.debug("In OnElementLoaded, found a duplicate CCLInstance: " + relatedObject.ToString());
                        if (thisInstanceIsTargetOfRelationship)
                        {
                            relationship.Target = cachedInstance;
                        }
                        else
                        {
                            relationship.Source = cachedInstance;
                        }
                    }
                }
                else
                {
                    // this is new to us
                    m_potentialDuplicates.Add(uniqueInstanceIdentifier, relatedObject);
                }
            }

            // The instance itself is merged only for classes chosen by
            // ShouldRemoveDuplicatesForClass; other classes keep every loaded copy.
            if (ShouldRemoveDuplicatesForClass(instance.ClassDefinition))
            {
                // Is there an existing entry in the table that matches this object?
                ICCLInstance cachedInstance;
                string uniqueInstanceIdentifier = instance.ClassDefinition.Name + instance.InstanceId;
                if (m_potentialDuplicates.TryGetValue(uniqueInstanceIdentifier, out cachedInstance)) // use TryGetValue to avoid exception handling
                {
                    // When a different object with the same key was seen before, each of this
                    // copy's relationships is moved to the cached object and added to its
                    // relationship collection.
                    if (!ReferenceEquals(instance, cachedInstance))
                    {
                        Logger.debug("In OnElementLoaded, found a duplicate CCLInstance: " + instance.ToString());

                        // Need to reassign the relationships
                        if (relationshipInstances != null)
                        {
                            foreach (ICCLRelationshipInstance thisRelationshipInstance in relationshipInstances)
                            {
                                // A relationship whose Target is this copy gets the cached object
                                // as Target; every other relationship has its Source replaced.
                                if (ReferenceEquals(instance, thisRelationshipInstance.Target))
                                {
                                    thisRelationshipInstance.Target = cachedInstance;
                                }
                                else
                                {
                                    thisRelationshipInstance.Source = cachedInstance;
                                }

                                cachedInstance.GetRelationshipInstances().Add(thisRelationshipInstance);
                            }
                        }
                    }
                    // Returned whether or not the objects differ, so the container holds the
                    // first-seen object for that key.
                    return cachedInstance;
                }
                else
                {
                    // this is new to us
                    m_potentialDuplicates.Add(uniqueInstanceIdentifier, instance);
                    // First sighting: the instance is remembered so that later copies, as
                    // instances or as relationship ends, resolve to it.
                    return instance;
                }
            }

            // The instance class is designated to keep duplicates
            return instance;
        }

        /// <summary>
        /// Maps class name plus instance id to the first object seen under that key; entries are
        /// only added, never removed.
        /// </summary>
        private Dictionary<string, ICCLInstance> m_potentialDuplicates = new Dictionary<string, ICCLInstance>();

        /// <summary>
        /// Callback for Traverse, where returning true stops the whole walk and makes Traverse
        /// return true. Depth is 0 with a null relationship for a top-level result. The path holds
        /// the top-level result and the instances between it and the current one.
        /// </summary>
        public delegate bool TraverseQueryResultsDelegate(int index, ICCLInstance instance, ICCLRelationshipInstance relationship, int depth, Stack<ICCLInstance> path, object context);

        /// <summary>
        /// Visits every result across all pages in order: first the result itself, then depth-first
        /// through its relationships, with a fresh path per result. The index counts top-level
        /// results from 0 and is passed unchanged to nested visits.
        /// </summary>
        public bool Traverse(TraverseQueryResultsDelegate traversalDelegate, object context)
        {
            int index = 0;
            foreach (var instance in ElementsInAllPages)
            {
                Stack<ICCLInstance> path = new Stack<ICCLInstance>();
                path.Push(instance);
                bool result = traversalDelegate(index, instance, null, 0, path, context);
                if (result)
                {
                    return result;
                }

                result = TraverseRelatedInstances(traversalDelegate, index, instance, 0, path, context);
                if (result)
                {
                    return result;
                }
                ++index;
            }
            return false;
        }

        /// <summary>
        /// Calls the callback for every related instance before deciding whether to descend, so an
        /// instance that closes a cycle is still reported but not expanded. For A related to B and
        /// B back to A, B is reported at depth 1 and A at depth 2, and A is not expanded because it
        /// is on the path. The cycle check covers only the current path, so an instance reached by
        /// two routes is visited once per route.
        /// </summary>
        private bool TraverseRelatedInstances(TraverseQueryResultsDelegate traversalDelegate, int index, ICCLInstance instance, int depth, Stack<ICCLInstance> path, object context)
        {
            // iterate over all instances related to this one
            foreach (ICCLRelationshipInstance relationship in instance.GetRelationshipInstances())
            {
                // capture the related instances
                // in our case the related instances are all related in the same direction
                ICCLInstance relatedInstance = ReferenceEquals(instance, relationship.Source) ? relationship.Target : relationship.Source;

                // give caller a chance to perform action
                bool result = traversalDelegate(index, relatedInstance, relationship, depth + 1, path, context);
                if (result)
                {
                    return result;
                }

                // don't go down circular paths
                if (path.Contains(relatedInstance))
                {
                    continue;
                }

                // go down a level
                path.Push(relatedInstance);
                result = TraverseRelatedInstances(traversalDelegate, index, relatedInstance, depth + 1, path, context);
                // Popped after the recursive call so that each sibling sees only its own branch on
                // the path.
                path.Pop();
                if (result)
                {
                    return result;
                }
            }
            return false;
        }

        public delegate void DumpDelegate(string line);

        /// <summary>
        /// Writes the query XML and then one line per result and per relationship visited. Any
        /// exception is passed to HandlingPolicy and also written as a last line, after whatever
        /// output came before it.
        /// </summary>
        public void Dump(DumpDelegate dumpDelegate)
        {
            try
            {
                DumpQuery(dumpDelegate);
                Traverse(new TraverseQueryResultsDelegate(DumpTraversal), dumpDelegate);
            }
            catch (Exception exception)
            {
                HandlingPolicy.Apply(exception);
                dumpDelegate("Exception occurred during Dump: " + exception.ToString());
            }
        }

        /// <summary>
        /// A top-level result prints as its zero-padded index and text, so index 7 shows as
        /// "[0007]". A related instance is indented 4*(depth+1) spaces, so depth 1 gets 8, followed
        /// by "(RelationshipClass)--&gt;" and the instance. Always returns false, so the dump
        /// covers every result.
        /// </summary>
        private bool DumpTraversal(int index, ICCLInstance instance, ICCLRelationshipInstance relationshipInstance, int depth, Stack<ICCLInstance> path, object context)
        {
            DumpDelegate dumpDelegate = (DumpDelegate)context;
            if (depth == 0)
            {
                dumpDelegate(string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0:0000}] {1}", index, instance.ToString()));
                return false;
            }

            System.Text.StringBuilder indentLine = new System.Text.StringBuilder();
            indentLine.Append(' ', 4 * (depth + 1));
            indentLine.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "({0})-->{1}", relationshipInstance.ClassDefinition.Name, instance.ToString());
            dumpDelegate(indentLine.ToString());
            return false;
        }

        /// <summary>
        /// Writes a blank line and a header line, then the query serialized by its WriteXml as
        /// indented XML without a declaration.
        /// </summary>
        private void DumpQuery(DumpDelegate dumpDelegate)
        {
            dumpDelegate("");
            dumpDelegate("Dumping QueryResults for ECQuery:");

            System.Text.StringBuilder dump = new System.Text.StringBuilder();

            using (XmlWriter writer = XmlWriter.Create
                (
                    dump,
                    new XmlWriterSettings
                    {
                        Encoding = System.Text.Encoding.UTF8,
                        Indent = true,
                        OmitXmlDeclaration = true
                    }
                ))
            {
                m_query.WriteXml(writer, null);
            }

            dumpDelegate(dump.ToString());
        }
    }
}
