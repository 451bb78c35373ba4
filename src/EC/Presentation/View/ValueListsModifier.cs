/*
 * Attaches query-driven value lists to display fields. SetValueList takes the value and display
 * property names from the query's select clause and stores a StandardValues attribute instance on
 * the field. The attribute class is built once and shared through static fields. Its ValueMap
 * count and elements are produced by callbacks that receive the per-field
 * QueryBackedValueListData, so the first read runs the query.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Lightweight;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.Exceptions;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// Provides the base class for modifiers of value lists.
	/// </summary>
	/// <remarks>
	/// <para><c>ValueListsModifier</c> objects can be used to obtain values 
	/// from a variety of repositories.</para>
	/// </remarks>
	/// <seealso cref="ViewService"/>
	/// <seealso cref="ECView"/>
	/// <seealso cref="SetValueList"/>
	/// <seealso cref="Persistence.PersistenceService"/>
	public abstract class ValueListsModifier
	{
		private static object s_syncRoot = new object();
		private static LightweightClass s_standardValuesClass;
		private static CCFWork s_proxyEditorSchema;

		/// <summary>
		/// Count callback for the ValueMap array. It returns 0 when the instance data is not a
		/// QueryBackedValueListData. Otherwise it loads the list on first use and returns the
		/// number of cached instances.
		/// </summary>
		private static int GetValueListCount(
			object instanceData,
			object propertyData,
			int/*unused*/ unused,
			IECPropertyValue propVal)
		{
			QueryBackedValueListData valueData = instanceData as QueryBackedValueListData;

			if (valueData == null)
				return 0;

			if (true == valueData.IsLoaded)
				return valueData.Instances.Count;

			// Load if haven't already
			valueData.Load();
			return valueData.Instances.Count;
		}

		/// <summary>
		/// Shared lookup for both element callbacks. It loads the list if needed and bounds-checks
		/// the index, then resolves fieldName on the indexed result instance through the
		/// connection's schema context.
		/// </summary>
		private static IECPropertyValue ValueListGetFieldValue(
			object instanceData, 
			object propertyData,
			int arrayIndex,
			IECPropertyValue propVal,
			QueryBackedValueListData valueData,
			string fieldName)
		{
			int valueListCount = 0;

			if (!valueData.IsLoaded)
			{
				valueListCount = GetValueListCount(
					instanceData,
					propertyData,
					0,
					null);
			}
			else
			{
				valueListCount = valueData.Instances.Count;
			}

			// A negative index passes this check and is rejected by the ArrayList indexer instead.
			if (arrayIndex >= valueListCount)
				throw new IndexOutOfRangeException();

			ICCLInstance valueInstance = valueData.Instances[arrayIndex] 
				as ICCLInstance;

			if (valueInstance == null)
				return null;

			object schemaContext = PersistenceServiceFactory.GetService()
				.GetSchemaContext( valueData.Connection );

			IECPropertyValue relatedPropertyValue = CCLRelationshipUtility
				.GetRelatedPropertyValue( valueInstance, fieldName, schemaContext );

			return relatedPropertyValue;
		}

		private static string ValueListGetDisplayString(
			object instanceData,
			object propertyData,
			int arrayIndex,
			IECPropertyValue propVal)
		{
			QueryBackedValueListData valueData = instanceData as QueryBackedValueListData;

			if (valueData == null)
				return ""; //return empty by default
			
			IECPropertyValue relatedPropertyValue = ValueListGetFieldValue(
				instanceData,
				propertyData,
				arrayIndex,
				propVal,
				valueData,
				valueData.DisplayStringPropertyName);

			// This check runs only in debug builds: the display property is expected to be
			// string-typed.
			System.Diagnostics.Debug.Assert(
				relatedPropertyValue.TypeName == typeof(string).FullName);

			return relatedPropertyValue.StringValue;
		}
		
		/// <summary>
		/// The callback's result is the array index itself. The real value, converted to the
		/// field's type, is stored in the owning instance's ValueMap. For example, reading element
		/// 2 returns 2 and puts the converted value at position 2.
		/// </summary>
		private static int ValueListGetInt32Value(
			object instanceData,
			object propertyData,
			int arrayIndex,
			IECPropertyValue propVal)
		{                                 
			QueryBackedValueListData valueData = instanceData as QueryBackedValueListData;

			if (valueData == null)
				return 0;
			
			IECPropertyValue relatedPropertyValue = ValueListGetFieldValue(
				instanceData, 
				propertyData,
				arrayIndex,
				propVal,
				valueData,
				valueData.ValuePropertyName);

			ICCLInstance instance = 
				((IECPropertyValue)propVal.Container).Instance;

			// Default Type is an assumption in this attricat
			string strType = typeof(System.Int32).FullName;
			// The Type entry holds the field type's full name, written by
			// CreateQueryBackedValueListAttribute; Type.GetType turns it into the conversion
			// target.
			instance.ExtendedData.TryGetValueAs<string>("Type", out strType);

			// this is a virtual value - so needs to be copied into the instance
			AddValueListToValueMapper(relatedPropertyValue, propVal, arrayIndex, 
										Type.GetType(strType));
			return arrayIndex;
		}

		/// <summary>
		/// Writes one converted value into the ValueMap list kept in the instance's extended data,
		/// and creates that list on the first write.
		/// </summary>
		private static void AddValueListToValueMapper(IECPropertyValue relatedPropertyValue,
			IECPropertyValue propVal, int arrayIndex, System.Type targetType)
		{
			ArrayList array = null;
			ICCLInstance instance = 
				((IECPropertyValue)propVal.Container).Instance;

			// Check if the array already exists within the instance
			if (instance.ExtendedData.ContainsKey("ValueMap")) 
			{
				array = instance.ExtendedData["ValueMap"] as ArrayList;
			}
			else 
			{
				// create a new array
				array = new ArrayList();
				instance.ExtendedDataValueSetter.Add("ValueMap", array);
			}
			// The invariant culture is used, so a native value of "12" becomes 12 for an Int32
			// target whatever the thread's culture.
			object valueObject = Convert.ChangeType(relatedPropertyValue.NativeValue, 
				targetType, CultureInfo.InvariantCulture);

			// store value based on current location
			if (arrayIndex >= array.Count)
			{
				// Gaps are padded with nulls so the value lands at its own index. With 2 entries
				// and index 4, nulls go to positions 2 and 3 and the value to 4. An index below
				// the count overwrites in place.
				while (array.Count < arrayIndex)
					array.Add(null);
				array.Add(valueObject);
			}
			else
				array[arrayIndex] = valueObject;
		}

		/// <summary>
		/// Creates a query-backed value list attribute using the CCLObj's schema framework.
		/// </summary>
		private static ICCLInstance CreateQueryBackedValueListAttribute(
			RepositoryConnection connection,
			ECQuery valueListQuery,
			string valuePropertyName,
			string displayStringPropertyName, Type type)
		{
			// Double-checked locking: the outer check skips the lock once the class exists. The
			// inner check stops a thread that waited on the lock from building the class a second
			// time.
			if( null == s_standardValuesClass )
			{
				lock (s_syncRoot)
				{
					if( null == s_standardValuesClass )
					{
						if( null == s_proxyEditorSchema )
						{
							s_proxyEditorSchema = StandardValuesClassHelper
								.CreateProxyEditorSchema();
						}
					

						LightweightClass valueMapClass = new LightweightClass(
							StandardValuesClassHelper.VALUEMAP_CLASS_NAME, true);

						// add array elements
						valueMapClass.Add(
							new LightweightProperty( "DisplayString",
								new LightweightStringType(
									new LightweightStringType.ValueDelegate(
										ValueListGetDisplayString),
										null),
								null));

						valueMapClass.Add(
							new LightweightProperty( "Value",
								new LightweightInt32Type(
									new LightweightInt32Type.ValueDelegate(
										ValueListGetInt32Value),
										null),
								null));

						s_standardValuesClass = StandardValuesClassHelper
							.CreateStandardValuesClass(s_proxyEditorSchema, 
							valueMapClass, new LightweightArrayType.CountDelegate(
							GetValueListCount));
					}
				}
			}
		
			// Each call gets its own QueryBackedValueListData as instance data, so all fields
			// share one class definition but keep separate queries and caches.
			ICCLInstance standardValuesAttribute =
				s_standardValuesClass.CreateInstance( new QueryBackedValueListData(
					connection,
					valueListQuery,
					valuePropertyName,
					displayStringPropertyName));

			// Recorded here so the Value callback can convert each value to the field's type.
			standardValuesAttribute.ExtendedDataValueSetter["Type"] = type.FullName;

			return standardValuesAttribute;
		}

		/// <param name="instancesQuery">The instances that will supply the values
		/// that we want to display. </param>
		public static void SetValueList( RepositoryConnection connection,
			FieldDisplayInfo fieldInfo, ECQuery instancesQuery )
		{
			if( null == fieldInfo)
			{
				throw ThrowingPolicy.Apply( new ArgumentNullException("fieldInfo") );
			}

			if( null == instancesQuery )
				throw ThrowingPolicy.Apply( new ArgumentNullException("instancesQuery") );

			string valuePropertyName = null;
			string displayStringPropertyName = null;

			// With one selected property, it serves as both value and display text. With two or
			// more, the first is the value, the second is the display text, and the rest are
			// ignored. With none, both names stay null.
			if( 1 == instancesQuery.SelectClause.SelectedProperties.Count )
			{
				valuePropertyName = displayStringPropertyName = 
					instancesQuery.SelectClause.SelectedProperties[0].Name;
			}
			else if( 2 <= instancesQuery.SelectClause.SelectedProperties.Count )
			{
				valuePropertyName = 
					instancesQuery.SelectClause.SelectedProperties[0].Name;
				displayStringPropertyName = 
					instancesQuery.SelectClause.SelectedProperties[1].Name;
			}

			ICCLInstance standardValues = CreateQueryBackedValueListAttribute(
				connection, instancesQuery, valuePropertyName, displayStringPropertyName,
				fieldInfo.Type );

			// The attribute is stored under its class name, so setting a value list again on the
			// same field replaces the earlier attribute.
			fieldInfo.CustomAttributes[standardValues.ClassDefinition.Name] = 
				standardValues;
		}
	}
}
