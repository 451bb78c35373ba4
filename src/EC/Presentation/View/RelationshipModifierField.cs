/*
 * Turns a FieldDisplayInfo into a relationship modifier field by attaching a standard-values
 * instance whose entries come from a query. One shared standard-values class is built lazily under
 * a lock. Its value map takes count, display string and value from callbacks that read the
 * QueryBackedStandardValueData passed as instance data. The count callback loads the query results
 * on first use. The display-string callback maps an index to a result and keeps index zero for a
 * no-value entry when the field is not required. SetRelationshipModifierField checks the accessor,
 * derives the display property name and stores the attribute on the field.
 */
using System;
using System.Diagnostics;
using System.Text;
using RENRALIO.ECSystem.Repository;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Lightweight;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.CCLObj;

using StV   = RENRALIO.EC.Presentation.View.StandardValuesClassHelper;

namespace RENRALIO.EC.Presentation.View
{
    public abstract class RelationshipModifierField
    {
        /// <summary>
        /// Guards the lazy creation of s_standardValuesClass and s_proxyEditorSchema, which every
        /// call shares once built.
        /// </summary>
        private static object s_syncRoot = new object();
        private static LightweightClass s_standardValuesClass;
        private static CCFWork s_proxyEditorSchema;

        public static readonly string STANDARDVALUEDATA_ATTRIBUTE_NAME = StV.STANDARDVALUEDATA_ATTRIBUTE_NAME;
        public static readonly string VALUEMAP_CLASS_NAME = StV.VALUEMAP_CLASS_NAME;
        private const string LSID_NOVALUE = "NoValue";

        /// <summary>
        /// Entry count is the loaded instance count plus one no-value slot when the field is not
        /// required, so 3 instances and not required gives 4. Data that is not yet loaded is loaded
        /// first, and any other instance data gives 0.
        /// </summary>
        private static int GetStandardValueCount(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            QueryBackedStandardValueData data = instanceData as QueryBackedStandardValueData;
            if (data == null)
                return 0;

            int extraCount = 0;
            if (!data.IsRequired)
            {
                extraCount = 1;
            }

            if (data.IsLoaded)
                return (data.Instances.Count + extraCount);

            data.Load();
            return (data.Instances.Count + extraCount);
        }

        private static string StandardValueGetDisplayString(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            QueryBackedStandardValueData data = instanceData as QueryBackedStandardValueData;
            if (data == null)
                return "";

            int extraCount = 0;
            if (!data.IsRequired)
                extraCount = 1;
            
            int instanceCount;
            // GetStandardValueCount loads the data and already adds extraCount, so both branches
            // yield the same total.
            if (!data.IsLoaded)
                instanceCount = GetStandardValueCount(instanceData, propertyData, 0, null);
            else
                instanceCount = data.Instances.Count + extraCount;
            
            // An index past the last entry throws; with 4 entries, index 4 is rejected.
            if (arrayIndex > (instanceCount-1))
                throw new IndexOutOfRangeException();

            // for arrayIndex == 0 when the field is not required, return "NoValue"
            if(arrayIndex == 0 && !data.IsRequired)
                return Resources.LocalizedStrings.GetString(LSID_NOVALUE);

            // Shifts past the no-value slot: when not required, index 2 maps to Instances[1].
            ICCLInstance i = data.Instances[arrayIndex-extraCount] as ICCLInstance;
            if (i == null)
                return "";

            // The connection's schema context is handed to GetRelatedPropertyValue along with the
            // instance and DisplayStringPropertyName.
            object schema = PersistenceServiceFactory.GetService().GetSchemaContext(data.Connection);

            return CCLRelationshipUtility.GetRelatedPropertyValue(i, data.DisplayStringPropertyName, schema).StringValue;
        }

        /// <summary>
        /// An entry's value is its own index, so a chosen value is a position in the list, counting
        /// the no-value slot.
        /// </summary>
        private static int StandardValueGetValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return arrayIndex;
        }

        private static ICCLInstance CreateQueryBackedStandardValueAttribute(RepositoryConnection connection, 
            ECQuery relatableInstancesQuery, 
            string displayStringPropertyName, bool bRequired)
        {
            // Double-checked locking: the outer test skips the lock once the class exists, and the
            // inner test stops a thread that waited from building it a second time.
            if (s_standardValuesClass == null)
            {
                lock (s_syncRoot)
                {
                    if (s_standardValuesClass == null)
                    {
                        if (s_proxyEditorSchema == null)
                        {
                            s_proxyEditorSchema = StV.CreateProxyEditorSchema();
                        }

                        // The DisplayString and Value getters are the static callbacks above, so
                        // each instance's data reaches them only through instanceData.
                        LightweightClass valueMap = new LightweightClass(VALUEMAP_CLASS_NAME, true);
                        valueMap.Add(new LightweightProperty("DisplayString",
                            new LightweightStringType(
                                StandardValueGetDisplayString, null), null));
                        valueMap.Add(new LightweightProperty("Value", 
                            new LightweightInt32Type(
                                StandardValueGetValue, null), null));

                        s_standardValuesClass = StV.CreateStandardValuesClass(s_proxyEditorSchema, valueMap, GetStandardValueCount);
                    }
                }
            }

            // Each call gets its own data object, so fields share the class but not query results
            // or load state.
            QueryBackedStandardValueData data = new QueryBackedStandardValueData(
                connection, 
                relatableInstancesQuery, 
                displayStringPropertyName, bRequired);
            ICCLInstance result = s_standardValuesClass.CreateInstance(data);
            // The same data is also stored as extended data under "InstanceData".
            result.ExtendedDataValueSetter["InstanceData"] = data;

            return result;
        }

        /// <summary>
        /// Sets a FieldDisplayInfo as a relationship modifier field.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="fieldInfo">The FieldDisplayInfo</param>
        /// <param name="relatableInstancesQuery">The ECQuery to use to find relationship endpoints</param>
        public static void SetRelationshipModifierField(
            RepositoryConnection connection, FieldDisplayInfo fieldInfo, 
            ECQuery relatableInstancesQuery)
        {
            SetRelationshipModifierField(connection, fieldInfo, relatableInstancesQuery, true);
        }

        /// <summary>
        /// Sets a FieldDisplayInfo as a relationship modifier field.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="fieldInfo">The FieldDisplayInfo</param>
        /// <param name="relatableInstancesQuery">The ECQuery to use to find relationship endpoints</param>
        /// <param name="bRequired"><c>true</c> if the user should be forced to select something; <c>false</c> if they have the option of setting no value.</param>
        public static void SetRelationshipModifierField(
            RepositoryConnection connection, FieldDisplayInfo fieldInfo, 
            ECQuery relatableInstancesQuery, bool bRequired)
        {
            // The accessor must be non-empty and in ECExpression syntax, because its last segment
            // is parsed below.
            if (fieldInfo.PropertyAccessor == null || fieldInfo.PropertyAccessor.Length == 0)
            {
                throw new ArgumentException("fieldInfo must contain a property accessor");
            }

            if (fieldInfo.PropertyAccessorSyntax != PresentationConstants.ACCESSORSYNTAX_ECEXPRESSION)
            {
                throw new ArgumentException("fieldInfo must contain a property accessor of syntax type 'ECExpression'");
            }

            // The text after the final dot becomes the display property name: "Owner.Name" gives
            // "Name", while "Name" stays "Name".
            int pos = fieldInfo.PropertyAccessor.LastIndexOf(".", StringComparison.Ordinal);
            string modifyingPropName;
            if (pos == -1)
            {
                modifyingPropName = fieldInfo.PropertyAccessor;
            }
            else
            {
                modifyingPropName = fieldInfo.PropertyAccessor.Substring(pos + 1);
            }

            fieldInfo.RelationshipModifier = true;

            ICCLInstance attribute = CreateQueryBackedStandardValueAttribute(connection, relatableInstancesQuery, modifyingPropName, bRequired);
            // Keyed by the attribute's class name, which comes from the one shared class, so
            // calling again on the same field replaces the earlier attribute.
            fieldInfo.CustomAttributes[attribute.ClassDefinition.Name] = attribute;
        }
    }
}
