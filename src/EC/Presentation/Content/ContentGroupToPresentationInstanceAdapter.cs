/*
 * Presents the elements of a content group as lightweight adapter instances whose properties come
 * from the group's field display infos rather than from the element's own class. Per adapted
 * class, an adapter class is built and cached; its properties carry AdapterPropertyData, and their
 * lightweight types route gets, sets, null tests, read-only tests and array operations into the
 * static callbacks below. The callbacks take the ContentServiceElement as instance data and
 * resolve the field's property accessor against the backing CCL instance, following relationships
 * when needed. Relationship-modifier fields are exposed as integer indexes into a query-backed
 * standard value list. A static record of the last resolved property value short-circuits repeated
 * lookups and is cleared on writes and change events; writes add the touched instance to the
 * container's change set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using RENRALIO.EC.Presentation.View;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Lightweight;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;
using RENRALIO.EC.Persistence;
using RENRALIO.ECSystem.Logging;


namespace RENRALIO.EC.Presentation.Content
{
	/// <summary>
	/// Each instance is bound to one container and keeps its own caches of adapter classes and of
	/// struct and array lightweight types. The primitive type table and the last-lookup record are
	/// static and shared by every instance.
	/// </summary>
	internal class ContentGroupToPresentationInstanceAdapter
	{
		#region PropertyAndMethodSupport

		/// <summary>
		/// Per-field data attached to every adapter LightweightProperty built in
		/// CreateAdapterClass; the callbacks receive it as their propertyData argument and cast it
		/// back.
		/// </summary>
		internal class AdapterPropertyData
		{
            public AdapterPropertyData(ContentServicePageableContainer container, FieldDisplayInfo fieldDisplayInfo, ICCLan classToAdapt) 
			{
				FieldDisplayInfo = fieldDisplayInfo;
				// Starts as the general field info and is replaced only when the field's
				// FieldDisplayInfoTable holds an entry for the adapted class's name.
				TypeSpecificFieldInfo = fieldDisplayInfo;

				Container = container;

                if (fieldDisplayInfo.CustomAttributes != null)
                {
                    // Default value and modifier flag are read from the general info only when it
                    // has custom attributes; otherwise they stay null and false.
                    DefaultValue = fieldDisplayInfo.CustomAttributes[FieldDisplayInfo.DEFAULT_VALUE];
                    IsRelationshipModifierField = fieldDisplayInfo.RelationshipModifier;
                }
                
                if(classToAdapt != null && fieldDisplayInfo.HasFieldDisplayInfoTable)
                {
                    // The table is keyed by class name, and the entry is cast with as, so an entry
                    // that is not a FieldDisplayInfo is ignored and the general info stays in use.
                    FieldDisplayInfo typeSpecificFieldInfo = fieldDisplayInfo.FieldDisplayInfoTable[classToAdapt.Name] as FieldDisplayInfo;
                    if(typeSpecificFieldInfo != null)
                    {
                        TypeSpecificFieldInfo = typeSpecificFieldInfo;
                        // A class-specific info can switch the modifier flag on but never off.
                        if(typeSpecificFieldInfo.RelationshipModifier)
                        {
                            IsRelationshipModifierField = true;
                        }
                        
                        if(typeSpecificFieldInfo.CustomAttributes != null)
                        {
                            object tmpDefaultValue = typeSpecificFieldInfo.CustomAttributes[FieldDisplayInfo.DEFAULT_VALUE];
                            // A class-specific default replaces the general one only when it is
                            // non-null, so a null entry keeps the general default.
                            if(tmpDefaultValue != null)
                            {
                                DefaultValue = tmpDefaultValue;
                            }
                        }
                    }
                }

                // Taken from the type-specific info, so a class override can change whether and
                // how the field is resolved through an accessor.
                IsNamedPropertyAccessor = TypeSpecificFieldInfo.IsECExpressionPropertyAccessor;

                // When the accessor crosses a relationship, GetAdapterPropertyValue resolves it
                // through CCLRelationshipUtility instead of indexing the element's instance
                // directly.
                if(IsNamedPropertyAccessor && CCLRelationshipUtility.IsRelationshipAccessor(TypeSpecificFieldInfo.PropertyAccessor))
                    IsNamedRelatedPropertyAccessor = true;
			}

            /// <summary>
            /// Fetched from the persistence service on first read and then kept. Without a
            /// connection it stays null, and the lookup is tried again on every later read.
            /// </summary>
            public object SchemaContext
            {
                get
                {
                    if(m_schemaContext == null && Container.Connection != null)
                        m_schemaContext = PersistenceServiceFactory.GetService().GetSchemaContext(Container.Connection);

                    return m_schemaContext;
                }
            }
            private object m_schemaContext;

			public FieldDisplayInfo FieldDisplayInfo;
			public FieldDisplayInfo TypeSpecificFieldInfo;
			public object DefaultValue;
			public bool IsNamedPropertyAccessor;
            public bool IsNamedRelatedPropertyAccessor;
			public bool IsRelationshipModifierField;
			public ContentServicePageableContainer Container;
			/// <summary>
			/// Set in CreateAdapterClass to the property found for the type-specific accessor;
			/// stays null when there is no class to adapt or no accessor.
			/// </summary>
			public IECProperty Property;
		}

		/// <summary>
		/// Snapshot of one resolution by GetAdapterPropertyValue: its inputs (element, field data,
		/// property value, creation flag) and its outputs (owning instance and backing value).
		/// Inputs are compared by reference.
		/// </summary>
		private struct PropertyValueMember
		{
			public PropertyValueMember(ContentServiceElement cse, AdapterPropertyData propertyData, IECPropertyValue propertyValue, bool createIfNotExist, ICCLInstance resultInstance, IECPropertyValue value)
			{
				m_cse = cse;
				m_adapterPropertyData = propertyData;
				m_propertyValue = propertyValue;
				m_createIfNotExist = createIfNotExist;
				m_resultInstance = resultInstance;
				m_value = value;
			}

			public bool IsEqual(ContentServiceElement cse, AdapterPropertyData propertyData, IECPropertyValue propertyValue, bool createIfNotExist)
			{
				// A hit needs the same three references and either the same creation flag or a
				// non-creating lookup that found a value. Example: a read finds value V with
				// creation off; a following write asks with creation on and reuses V, since it
				// already exists. A non-creating query never reuses a creating lookup. The reset
				// record has a null element, and lookups return before this check when the element
				// is null, so a reset record never matches.
				if(cse == m_cse
                    && propertyData == m_adapterPropertyData
				    && propertyValue == m_propertyValue 
				    && ( createIfNotExist == m_createIfNotExist || ( !m_createIfNotExist && m_value != null)))
				{
					return true;
				}
				
				return false;
			}

			public ICCLInstance ResultInstance
			{
				get
				{
					return m_resultInstance;
				}
			}

			public IECPropertyValue Value
			{
				get
				{
					return m_value;
				}
			}

			private ContentServiceElement m_cse;
			private AdapterPropertyData m_adapterPropertyData;
			private IECPropertyValue m_propertyValue;
			private bool m_createIfNotExist;
			private ICCLInstance m_resultInstance;
			private IECPropertyValue m_value;
		}

		/// <summary>
		/// Holds only the single most recent lookup, shared across all adapter instances; cleared
		/// by SetAdapterValue and PropertyValueChangedHandler.
		/// </summary>
		private static PropertyValueMember m_lastAccessedPropertyValueMember;

		private static void SetAdapterValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue, object value)
		{
            // Cleared before any write so that no later read returns a value resolved before this
            // write changed relationships or created values.
            m_lastAccessedPropertyValueMember = new PropertyValueMember(null, null, null, false, null, null);
			ContentServiceElement cse = instanceData as ContentServiceElement;
			if(cse == null)
			{
				return;
			}

			ICCLInstance instance = cse.Element as ICCLInstance;
			if(instance == null)
			{
				return;
			}

			ICCLInstance resultInstance;
			IECPropertyValue resultValue;
            AdapterPropertyData cspd = propertyData as AdapterPropertyData;
			// For relationship-modifier fields the incoming value is an index into the standard
			// value list, and the write changes which instance is related rather than storing the
			// value.
			if(cspd != null && cspd.IsRelationshipModifierField)
			{
                // Values that are not boxed ints, including the null sent by
                // SetAdapterInstanceToNull, leave a modifier field unchanged.
                if (value is int)
                {
                    // Looks up the standard-value attribute for the element's class, falling back
                    // to the general field info; the query-backed data sits either in a
                    // lightweight instance's InstanceData or under the "InstanceData"
                    // extended-data key.
                    ICCLInstance namedInstance = GetClassSpecificFieldAttribute(instance.ClassDefinition,
                                        cspd.FieldDisplayInfo, RelationshipModifierField.STANDARDVALUEDATA_ATTRIBUTE_NAME) as ICCLInstance;
                    LightweightInstance lwi = namedInstance as LightweightInstance;
                    QueryBackedStandardValueData svData = null;
                    if(lwi != null)
                    {
                        svData = lwi.InstanceData as QueryBackedStandardValueData;
                    }
                    else if(namedInstance != null)
                    {
                        namedInstance.ExtendedData.TryGetValueAs<QueryBackedStandardValueData>("InstanceData", out svData);
                    }

                    if(svData != null)
                    {
                        // we can only try to load the insances first time the property is accessed.
                        if(!svData.IsLoaded)
                        {
                            // The list is filled lazily, and indexing below needs it loaded.
                            svData.Load();
                        }

                        ICCLInstance relatedInstance = null;
                        // Required lists map the index directly, so 2 picks Instances[2]. Optional
                        // lists reserve 0 for "none": 0 leaves relatedInstance null, clearing the
                        // relationship, and 3 picks Instances[2]; negative values also clear it.
                        if(svData.IsRequired)
                        {
                            relatedInstance = svData.Instances[(int) value] as ICCLInstance;
                        }
                        // subtract 1 if the value is not required because index 0 is the NULL or DEFAULT instance index which is not in the list
                        else if(((int) value) > 0)
                        {
                            relatedInstance = svData.Instances[((int) value) - 1] as ICCLInstance;
                        }

                        // The element is added to the change set before the relationship is
                        // modified.
                        cspd.Container.AddToChangeSet(instance);

                        // Uses the type-specific accessor and the lazily fetched schema context,
                        // which may be null when the container has no connection.
                        CCLRelationshipUtility.SetRelatedInstance(instance, cspd.TypeSpecificFieldInfo.PropertyAccessor, relatedInstance, cspd.SchemaContext);
                    }
                }
			}
			else if ((resultValue = GetAdapterPropertyValue(cse, ref cspd, propertyValue, true, out resultInstance)) != null)
			{
				// The resolve above runs with creation on, so a missing backing value is created
				// before being written; cspd is passed by ref and may have been replaced by data
				// found on a parent value. The change-set step runs only when field data is known.
				if ( cspd != null )
					cspd.Container.AddToChangeSet(instance);

				IECPropertyValue v;
				// For arrays the write targets the element at arrayIndex of the resolved array.
				if ( resultValue.IsArray )
					v = ((IECArrayValue)resultValue)[arrayIndex];
				else
					v = resultValue;

				// A null value clears the backing value; anything else is assigned as NativeValue,
				// and any conversion is left to the property value.
				if ( value == null )
					v.SetToNull();
				else
					v.NativeValue = value;
			}
		}

		/// <summary>
		/// Untyped overload used by the delegate callbacks; arguments of the wrong type become
		/// null, and a null element makes the result null.
		/// </summary>
		private static IECPropertyValue GetAdapterPropertyValue(object instanceData, object propertyData, IECPropertyValue propertyValue, bool createIfNotExist, out ICCLInstance resultInstance)
		{
            ContentServiceElement cse = instanceData as ContentServiceElement;
            AdapterPropertyData cspd = propertyData as AdapterPropertyData;

            return GetAdapterPropertyValue(cse, ref cspd, propertyValue, createIfNotExist, out resultInstance);
        }

        /// <summary>
        /// Resolves the backing property value for a field of an adapter instance and outputs the
        /// instance that owns it, which for relationship accessors can be a related instance rather
        /// than the element. Null means nothing could be resolved.
        /// </summary>
        internal static IECPropertyValue GetAdapterPropertyValue(ContentServiceElement cse, ref AdapterPropertyData adapterPropertyData, 
                                    IECPropertyValue propertyValue, bool createIfNotExist, out ICCLInstance resultInstance)
        {
			resultInstance = null;

			if(cse == null)
			{
				return null;
			}
			
			// Checked after the null-element test so the reset record cannot match.
			if(m_lastAccessedPropertyValueMember.IsEqual(cse, adapterPropertyData, propertyValue, createIfNotExist))
			{
				resultInstance = m_lastAccessedPropertyValueMember.ResultInstance;
				return m_lastAccessedPropertyValueMember.Value;
			}

			IECPropertyValue backingPropertyValue = null;
			// When the element is not a CCL instance, nothing is resolved and the null result is
			// still recorded below.
			resultInstance = cse.Element as ICCLInstance;
			if(resultInstance != null)
			{
				string accessString = null;
				// With no field data, the value belongs to a member nested inside an adapter
				// property, such as a struct member or array element. The code rebuilds the
				// access-string suffix and finds the owning field data by walking up the
				// containers.
				if(adapterPropertyData == null)
				{
					// The suffix starts at the first '[' if it comes before the first '.',
					// otherwise at the first '.'. Example: "Arr[1].X" has '[' at 3 and '.' at 6,
					// giving "[1].X"; "Pt.X" gives ".X". Without a dot the whole access string is
					// used.
					int index = propertyValue.AccessString.IndexOf(".", StringComparison.Ordinal);
					if(index > -1)
					{
						int arrayIndex = propertyValue.AccessString.IndexOf("[", StringComparison.Ordinal);
						accessString = propertyValue.AccessString.Substring(arrayIndex >= 0 && arrayIndex < index ? arrayIndex : index);
					}
					else
					{
						accessString = propertyValue.AccessString;
					}

					// Climbs until a parent's lightweight property carries AdapterPropertyData.
					// The climb stops without data when a parent is not a property value or its
					// property is not lightweight. The local propertyValue advances one level for
					// each parent passed without data.
					while(propertyValue.Container != null)
					{
						IECPropertyValue parentValue = propertyValue.Container as IECPropertyValue;
						if(parentValue == null)
						{
							break;
						}

						LightweightProperty parentLightweightProperty = parentValue.Property as LightweightProperty;
						if(parentLightweightProperty == null)
						{
							break;
						}

						object parentData = parentLightweightProperty.PropertyData;
						if(parentData != null)
						{
							adapterPropertyData = parentData as AdapterPropertyData;
							if(adapterPropertyData != null)
							{
								break;
							}
						}

						propertyValue = parentValue;
					}
				}

				// Only named-accessor fields resolve to a backing value. For other fields the
				// result stays null, so getters fall back to the default value.
				if(adapterPropertyData != null && adapterPropertyData.IsNamedPropertyAccessor)
				{
					string propertyAccessor = adapterPropertyData.TypeSpecificFieldInfo.PropertyAccessor;
					if(accessString != null)
					{
						// The suffix is appended to the field's accessor: accessor "Location" with
						// suffix ".X" gives "Location.X".
						propertyAccessor += accessString;
					}

					if (adapterPropertyData.IsNamedRelatedPropertyAccessor)
					{
                        // Only the presence of this key matters; its value is not read.
                        // CustomAttributes is dereferenced here without a null test.
                        bool multipleRelationshipsAtEachLevel = adapterPropertyData.TypeSpecificFieldInfo.CustomAttributes.ContainsKey("MultipleRelationshipInstancesAtEachLevel");

                        // The original element is kept as context because the call below replaces
                        // resultInstance by ref with the instance that owns the value.
                        ICCLInstance context = resultInstance;
                        try
                        {
                            // On ClassNotFound with the schema context, the lookup is retried
                            // using the element itself as context; a second failure propagates to
                            // the caller.
                            backingPropertyValue = CCLRelationshipUtility.GetRelatedPropertyValue(context, propertyAccessor, adapterPropertyData.SchemaContext,
                                                            createIfNotExist, multipleRelationshipsAtEachLevel, ref resultInstance);
                        }
                        catch (CCLObjException.ClassNotFound)
                        {
                            // If this happend just reassign the related instances to its parent, and try to create the deeper 
                            // related instances again.
                            // In this case if the same exception threw again, jsut denote this is a real error.
                            // So this situation should not be arbitrarily raising the exception.
                            backingPropertyValue = CCLRelationshipUtility.GetRelatedPropertyValue(context, propertyAccessor, context,
                                                            createIfNotExist, multipleRelationshipsAtEachLevel, ref resultInstance);

                        }
					}
					else
					{
						// Read paths (getters and null and read-only tests) pass creation off and
						// use GetPropertyValue; the setter and the array callbacks pass it on and
						// use the indexer.
						if(createIfNotExist)
						{
							backingPropertyValue = resultInstance[propertyAccessor];
						}
						else
						{
							backingPropertyValue = resultInstance.GetPropertyValue(propertyAccessor);
						}
					}
                }
			}

			// Null results are recorded too, so repeated misses for the same arguments also skip
			// the lookup.
			m_lastAccessedPropertyValueMember = new PropertyValueMember(cse, adapterPropertyData, propertyValue, createIfNotExist, resultInstance, backingPropertyValue);

			return backingPropertyValue;
		}

		/// <summary>
		/// Getter overload that discards the backing value.
		/// </summary>
		private static object GetAdapterValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue)
		{
			IECPropertyValue backingPropertyValue;
			return GetAdapterValue(instanceData, propertyData, arrayIndex, propertyValue, out backingPropertyValue);
		}

		/// <summary>
		/// Getter overload that discards the owning instance.
		/// </summary>
		private static object GetAdapterValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue, out IECPropertyValue backingPropertyValue)
		{
			ICCLInstance backingInstance;
			return GetAdapterValue(instanceData, propertyData, arrayIndex, propertyValue, out backingPropertyValue, out backingInstance);
		}

		/// <summary>
		/// Reads without creating anything. It falls back to the field's default value, and for
		/// modifier fields it turns the stored value into the index that SetAdapterValue expects.
		/// </summary>
		private static object GetAdapterValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue, out IECPropertyValue backingPropertyValue, out ICCLInstance backingInstance)
		{
			backingInstance = null;
			backingPropertyValue = null;
            ContentServiceElement cse = instanceData as ContentServiceElement;
            AdapterPropertyData cspd = propertyData as AdapterPropertyData;

            if (cse == null )
				return null;

			object objValue = null;

			backingPropertyValue = GetAdapterPropertyValue(cse, ref cspd, propertyValue, false, out backingInstance);
			if(backingPropertyValue != null)
			{
				IECPropertyValue v = null;
				// Array backing values are read at arrayIndex.
				if(backingPropertyValue is IECArrayValue)
				{
					v = ((IECArrayValue)backingPropertyValue)[arrayIndex];
				}
				else
				{
					v = backingPropertyValue;
				}

				// The success flag is ignored; objValue holds whatever the try call produced.
				v.TryGetNativeValue(out objValue);
			}
			else if(cspd != null)
			{
				// The default applies only when nothing resolved, not when a resolved value is
				// null.
				objValue = cspd.DefaultValue;
			}

			// The stored or default value is compared with each standard instance's display-string
			// property, and the position of the match is returned in place of the value.
			if(cspd != null && cspd.IsRelationshipModifierField && cse.Element is ICCLInstance)
			{
				ICCLInstance namedInstance = GetClassSpecificFieldAttribute(((ICCLInstance)cse.Element).ClassDefinition,
					cspd.FieldDisplayInfo, StandardValuesClassHelper.STANDARDVALUEDATA_ATTRIBUTE_NAME) as ICCLInstance;
				LightweightInstance lwi = namedInstance as LightweightInstance;
				
				QueryBackedStandardValueData svData = null;
				if(lwi != null)
				{
					svData = lwi.InstanceData as QueryBackedStandardValueData;
				}
				else if(namedInstance != null)
				{
					namedInstance.ExtendedData.TryGetValueAs<QueryBackedStandardValueData>("InstanceData", out svData);
				}
				
				if(svData != null)
				{
					if(objValue != null)
					{
						// we can only try to load the insances first time the property is accessed.
						if(!svData.IsLoaded)
						{
							svData.Load();
						}

						// Optional lists shift positions by one because index 0 means "none": a
						// match at i = 1 returns 2. Without a match the raw value is returned
						// unchanged.
						int arrayOffset = 0;
						if(!svData.IsRequired)
						{
							arrayOffset = 1;
						}
						
						for(int i = 0; i < svData.Instances.Count; i++)
						{
							IECPropertyValue propVal = CCLRelationshipUtility.GetRelatedPropertyValue(svData.Instances[i] as ICCLInstance, 
												svData.DisplayStringPropertyName, cspd.SchemaContext);
							// Object.Equals on boxed values also needs matching types, so a boxed
							// int never equals a boxed long with the same number.
							if(propVal != null && !propVal.IsNull && propVal.NativeValue.Equals(objValue))
							{
								objValue = i + arrayOffset;
								break;
							}
						}
					}
					else if(!svData.IsRequired)
					{
						// An empty optional modifier field reports index 0, the "none" entry; an
						// empty required one stays null.
						objValue = 0;
					}
				}
			}

			return objValue;
		}

		/// <summary>
		/// Resolves with creation on, so asking for the count can create the backing array. An
		/// unresolved or non-array value reports 0.
		/// </summary>
		private static int GetAdapterArrayCount(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue)
		{
			ICCLInstance resultInstance;
			IECPropertyValue resultValue;
			resultValue = GetAdapterPropertyValue(instanceData, propertyData, propertyValue, true, out resultInstance);
			
			if(resultValue != null && resultValue.IsArray)
			{
				return ((IECArrayValue) resultValue).Count;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// An unresolved or non-array value counts as fixed-size, so no elements can be added or
		/// removed.
		/// </summary>
		private bool GetAdapterIsFixedArray(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue)
		{
			ICCLInstance resultInstance;
			IECPropertyValue resultValue;
			resultValue = GetAdapterPropertyValue(instanceData, propertyData, propertyValue, true, out resultInstance);
			
			if(resultValue != null && resultValue.IsArray)
			{
				return ((IECArrayValue) resultValue).IsFixedSize;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// The change set receives the instance that owns the array, which may be a related
		/// instance rather than the element. Uses the container field, so this callback is bound to
		/// one adapter.
		/// </summary>
		private void GetAdapterArrayRemoveAt(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue)
		{
			ICCLInstance resultInstance;
			IECPropertyValue resultValue;
			resultValue = GetAdapterPropertyValue(instanceData, propertyData, propertyValue, true, out resultInstance);
			
			if(resultValue != null && resultValue.IsArray)
			{
				m_container.AddToChangeSet(resultValue.Instance);
				((IECArrayValue) resultValue).RemoveAt(arrayIndex);
			}
		}

		/// <summary>
		/// Same resolution and change-set step as RemoveAt, then empties the whole array.
		/// </summary>
		private void GetAdapterArrayClear(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue)
		{
			ICCLInstance resultInstance;
			IECPropertyValue resultValue;
			resultValue = GetAdapterPropertyValue(instanceData, propertyData, propertyValue, true, out resultInstance);
			
			if(resultValue != null && resultValue.IsArray)
			{
				m_container.AddToChangeSet(resultValue.Instance);
				((IECArrayValue) resultValue).Clear();
			}
		}

		/// <summary>
		/// A null value counts as failure, so an unresolved field with a null default returns
		/// false.
		/// </summary>
		private static bool TryGetAdapterValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out object objValue)
		{
			objValue = GetAdapterValue(instanceData, propertyData, arrayIndex, propVal);
			if(objValue != null)
			{
				return true;
			}

			return false;
		}

		private static object GetInstanceLabelValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue)
		{
			object objValue;
			TryGetInstanceLabelValue(instanceData, propertyData, arrayIndex, propertyValue, out objValue);
			return objValue;
		}

		/// <summary>
		/// Instance labels are computed from the backing CCL instance, not stored in a field; no
		/// label or no backing instance gives false.
		/// </summary>
		private static bool TryGetInstanceLabelValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out object objValue)
		{
			objValue = null;
			ICCLInstance backedInstance = null;
			ContentServiceElement cse = instanceData as ContentServiceElement;
			
			if(cse != null && cse.TryGetBackedICCLInstance(out backedInstance))
			{
				objValue = CCLObj.Standards.InstanceLabel.Get(backedInstance);
				if(objValue != null)
				{
					return true;
                }
            }

            return false;
		}
		
		private static void SetInstanceLabelValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue, object value)
		{
			// Instance-label fields are read-only; this setter throws on every call.
			throw ThrowingPolicy.Apply(new ProgrammerException( "Cannot set the value of an InstanceLabel." ));
		}
		
		private static object GetCustomFieldValue(object instanceData, FieldDisplayInfo info)
		{
			object objValue;
			TryGetCustomFieldValue(instanceData, info, out objValue);
			return objValue;
		}

		/// <summary>
		/// The value is computed by the FieldDisplayInfo from the backing instance.
		/// CreateAdapterClass binds info per field through lambdas, since this method does not
		/// match the callback signature.
		/// </summary>
		private static bool TryGetCustomFieldValue(object instanceData, FieldDisplayInfo info, out object objValue)
		{
			objValue = null;
			ICCLInstance backedInstance = null;
			ContentServiceElement cse = instanceData as ContentServiceElement;
			
			if(cse != null && info != null && cse.TryGetBackedICCLInstance(out backedInstance))
			{
				objValue = info.GetCustomFieldValue( backedInstance );
                if (objValue != null)
                {
					return true;
                }
            }

            return false;
		}
		private static void SetCustomFieldValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propertyValue, object value)
		{
			// Custom fields are read-only; this setter throws on every call.
			throw ThrowingPolicy.Apply(new ProgrammerException( "Cannot set the value of a custom field." ));
		}

		/// <summary>
		/// Three-way null test used by the lightweight types. It reports the value as null or not
		/// null, or as NotNullButProxied when a related instance that would hold the value does not
		/// exist yet.
		/// </summary>
		private static LWIsNullReturnValue IsAdapterValueNull(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			LWIsNullReturnValue result;

            ICCLInstance backedInstance = null;
            ContentServiceElement cse = instanceData as ContentServiceElement;
            AdapterPropertyData cspd = propertyData as AdapterPropertyData;

            bool isNull = true;
			if ( cse != null )
            {
                // Read-only test, so creation is off and a null test never creates backing values.
                IECPropertyValue backingPropertyValue = GetAdapterPropertyValue(cse, ref cspd, propVal, false, out backedInstance);
				if(backingPropertyValue != null)
				{
                    IECPropertyValue v = backingPropertyValue;
                    if ( v is IECArrayValue )
                        v = ((IECArrayValue)v)[arrayIndex];

                    isNull = v.IsNull;
                }
				else if(cspd != null)
				{
					// Unresolved fields are null exactly when they have no default.
					isNull =  cspd.DefaultValue == null;
				}
			}

            // An optional modifier field is never null because index 0 stands for "none".
            if (cspd != null && cspd.IsRelationshipModifierField && cse.Element is ICCLInstance)
            {
                ICCLInstance namedInstance = GetClassSpecificFieldAttribute(((ICCLInstance) cse.Element).ClassDefinition, 
                    cspd.FieldDisplayInfo, StandardValuesClassHelper.STANDARDVALUEDATA_ATTRIBUTE_NAME) as ICCLInstance;
                LightweightInstance lwi = namedInstance as LightweightInstance;

                QueryBackedStandardValueData svData = null;
                if (lwi != null)
                {
                    svData = lwi.InstanceData as QueryBackedStandardValueData;
                }
                else if(namedInstance != null)
                {
                    namedInstance.ExtendedData.TryGetValueAs<QueryBackedStandardValueData>("InstanceData", out svData);
                }

                if (svData != null && isNull == true && svData.IsRequired == false)
                {
                    isNull = false;
                }
            }

			if(isNull)
			{
				// A related accessor that found no owning instance means the related instance is
				// missing, which is reported separately from a plain null.
				if(backedInstance == null && cspd != null && cspd.IsNamedRelatedPropertyAccessor)
				{
					result = LWIsNullReturnValue.NotNullButProxied;
				}
				else
				{
					result = LWIsNullReturnValue.Null;
				}
			}
			else
			{
				result = LWIsNullReturnValue.NotNull;
			}

			return result;
		}
		/// <summary>
		/// Instance read-only test attached to each adapter class; elements that are not CCL
		/// instances count as writable.
		/// </summary>
		private bool IsAdapterInstanceReadOnly(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
            ContentServiceElement cse = instanceData as ContentServiceElement;
			if(cse == null)
			{
				return false;
			}

			ICCLInstance instance = cse.Element as ICCLInstance;
			return (instance != null && instance.IsReadOnly);
		}
		/// <summary>
		/// An unresolved value counts as writable; resolution runs with creation off.
		/// </summary>
		private bool IsPropertyValueReadOnly(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			IECPropertyValue resultValue;
			ICCLInstance resultInstance;
			resultValue = GetAdapterPropertyValue(instanceData, propertyData, propVal, false, out resultInstance);
			return (resultValue != null && resultValue.IsReadOnly);
		}
		/// <summary>
		/// Writes null through the common setter, so for modifier fields this does nothing.
		/// </summary>
		private void SetAdapterInstanceToNull(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			SetAdapterValue(instanceData, propertyData, arrayIndex, propVal, null);
		}
		/// <summary>
		/// Convert.ToString turns a null value into an empty string, so unresolved fields read as
		/// "".
		/// </summary>
		private static string GetAdapterStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			return Convert.ToString(
				GetAdapterValue(instanceData, propertyData, arrayIndex, propVal),
				CultureInfo.InvariantCulture );
		}
		/// <summary>
		/// The Try form reports false instead of returning the empty string for a null value.
		/// </summary>
		private static bool TryGetAdapterStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out string stringVal)
		{
			object nativeValue;
			if(TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out nativeValue))
			{
				stringVal = Convert.ToString(
					nativeValue,
					CultureInfo.InvariantCulture );
				return true;
			}

			stringVal = null;
			return false;
		}
		private static void SetAdapterStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, string value)
		{
			SetAdapterValue(instanceData, propertyData, arrayIndex, propVal, value );
		}
		/// <summary>
		/// A value that is not a geometry comes back as null.
		/// </summary>
		private static RENRALIO.GeometryNET.Common.IGeometry GetAdapterGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			return GetAdapterValue(instanceData, propertyData, arrayIndex, propVal) as RENRALIO.GeometryNET.Common.IGeometry;
		}
		private static bool TryGetAdapterGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out RENRALIO.GeometryNET.Common.IGeometry geometryVal)
		{
			object nativeValue;
			if(TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out nativeValue))
			{
				// Returns true whenever a value exists, even if the cast produced null.
				geometryVal = nativeValue as RENRALIO.GeometryNET.Common.IGeometry;
				return true;
			}

			geometryVal = null;
			return false;
		}
		private static void SetAdapterGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, RENRALIO.GeometryNET.Common.IGeometry value)
		{
			SetAdapterValue( instanceData, propertyData, arrayIndex, propVal, value );
		}
		private static double GetAdapterDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			return Convert.ToDouble(
				GetAdapterValue(instanceData, propertyData, arrayIndex, propVal),
				CultureInfo.InvariantCulture );
		}
		private static bool TryGetAdapterDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out double doubleVal)
		{
			object nativeValue;
			if(TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out nativeValue))
			{
				doubleVal = Convert.ToDouble(
					nativeValue,
					CultureInfo.InvariantCulture  );
				return true;
			}
			
			doubleVal = 0.0;
			return false;
		}
		private static void SetAdapterDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, double value)
		{
			SetAdapterValue( instanceData, propertyData, arrayIndex, propVal, value );
		}
		private static void GetAdapterPointValue(out RENRALIO.GeometryNET.DPoint3d pointValue, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			object value = GetAdapterValue(instanceData, propertyData, arrayIndex, propVal);
			// A null or non-point value makes this unboxing cast throw.
			pointValue = (RENRALIO.GeometryNET.DPoint3d) value;
		}
		private static bool TryGetAdapterPointValue(out RENRALIO.GeometryNET.DPoint3d pointValue, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			object value;
			if(TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out value))
			{
				// The cast runs only on a non-null value, but a value of another type still
				// throws.
				pointValue = (RENRALIO.GeometryNET.DPoint3d) value;
				return true;
			}

			pointValue = new RENRALIO.GeometryNET.DPoint3d();
			return false;
		}
		private static void SetAdapterPointValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, ref RENRALIO.GeometryNET.DPoint3d value)
		{
			SetAdapterValue( instanceData, propertyData, arrayIndex, propVal, value );
		}

		private static void GetAdapterPoint2dValue(out RENRALIO.GeometryNET.DPoint2d pointValue, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			object value = GetAdapterValue(instanceData, propertyData, arrayIndex, propVal);
			// A null or non-point value makes this unboxing cast throw.
			pointValue = (RENRALIO.GeometryNET.DPoint2d) value;
		}
		private static bool TryGetAdapterPoint2dValue(out RENRALIO.GeometryNET.DPoint2d pointValue, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			object value;
			if(TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out value))
			{
				pointValue = (RENRALIO.GeometryNET.DPoint2d) value;
				return true;
			}
			
			pointValue = new RENRALIO.GeometryNET.DPoint2d();
			return false;
		}
		private static void SetAdapterPoint2dValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, ref RENRALIO.GeometryNET.DPoint2d value)
		{
			SetAdapterValue( instanceData, propertyData, arrayIndex, propVal, value );
        }
        private static int GetAdapterIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            // For relationship-modifier fields this returns the standard-value index computed by
            // GetAdapterValue; null converts to 0.
            return Convert.ToInt32(
                GetAdapterValue(instanceData, propertyData, arrayIndex, propVal),
                CultureInfo.InvariantCulture);
        }
        private static bool TryGetAdapterIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out int intValue)
        {
            object nativeValue;
            if (TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out nativeValue))
            {
                intValue = Convert.ToInt32(
                    nativeValue,
                    CultureInfo.InvariantCulture);
                return true;
            }

            intValue = 0;
            return false;
        }
        private static void SetAdapterIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, int value)
        {
            SetAdapterValue(instanceData, propertyData, arrayIndex, propVal, value);
        }
        private static long GetAdapterInt64Value(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            // Convert.ToInt64 maps null to 0, so unresolved fields read as zero.
            return Convert.ToInt64(
                GetAdapterValue(instanceData, propertyData, arrayIndex, propVal),
                CultureInfo.InvariantCulture);
        }
        private static bool TryGetAdapterInt64Value(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out long int64Value)
        {
            object nativeValue;
            if (TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out nativeValue))
            {
                int64Value = Convert.ToInt64(
                    nativeValue,
                    CultureInfo.InvariantCulture);
                return true;
            }

            int64Value = 0;
            return false;
        }
        private static void SetAdapterInt64Value(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, long value)
        {
            SetAdapterValue(instanceData, propertyData, arrayIndex, propVal, value);
        }

        private static bool GetAdapterBooleanValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			// Convert.ToBoolean maps null to false.
			return Convert.ToBoolean(
				GetAdapterValue(instanceData, propertyData, arrayIndex, propVal),
				CultureInfo.InvariantCulture );
		}
		private static bool TryGetAdapterBooleanValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out bool boolValue)
		{
			object nativeValue;
			if(TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out nativeValue))
			{
				boolValue = Convert.ToBoolean(
					nativeValue,
					CultureInfo.InvariantCulture );
				return true;
			}

			boolValue = false;
			return false;
		}
		private static void SetAdapterBooleanValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, bool value)
		{
			SetAdapterValue( instanceData, propertyData, arrayIndex, propVal, value );
		}
		private static void GetAdapterDateTimeValue(out DateTime dateTime, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			// Convert.ToDateTime maps null to DateTime.MinValue.
			dateTime = Convert.ToDateTime(
				GetAdapterValue(instanceData, propertyData, arrayIndex, propVal),
				CultureInfo.InvariantCulture );
		}
        private static bool TryGetAdapterDateTimeValue(out DateTime dateTimeValue, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
			object nativeValue;
			if(TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out nativeValue))
			{
				dateTimeValue = Convert.ToDateTime(
					nativeValue,
					CultureInfo.InvariantCulture );
				return true;
			}

			dateTimeValue = new DateTime();
			return false;
        }
		private static void SetAdapterDateTimeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, ref DateTime value)
		{
			SetAdapterValue( instanceData, propertyData, arrayIndex, propVal, value );
		}
		private static void GetAdapterBinaryValue(out byte[] value, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			object nativeValue = GetAdapterValue(instanceData, propertyData, arrayIndex, propVal);
			// The reference cast lets null through, so a missing value comes back as null.
			value = (byte[]) nativeValue;
		}
		private static bool TryGetAdapterBinaryValue(out byte[] binaryValue, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
		{
			object nativeValue;
			if(TryGetAdapterValue(instanceData, propertyData, arrayIndex, propVal, out nativeValue))
			{
				binaryValue = (byte[]) nativeValue;
				return true;
			}

			binaryValue = null;
			return false;
		}
		private static void SetAdapterBinaryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, ref byte[] value)
		{
			SetAdapterValue( instanceData, propertyData, arrayIndex, propVal, value );
		}
		#endregion

		/// <summary>
		/// The container supplies field display infos, the change set and modification events, so
		/// it is required.
		/// </summary>
		public ContentGroupToPresentationInstanceAdapter(ContentServicePageableContainer container)
		{
			if(container == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("container"));
			}

			m_container = container;
		}

		#region ClassConstruction
		/// <summary>
		/// Maps primitive type names to lightweight types wired to the adapter callbacks. It is
		/// filled by the static constructor and extended lazily, under a lock, for other
		/// primitives.
		/// </summary>
		private static Dictionary<string, IECLightweightType> s_primitiveLightweightTypes = new Dictionary<string, IECLightweightType>();

		/// <summary>
		/// Registers typed lightweight types for the built-in primitives, each wired to its typed
		/// getter, setter and try-getter. It also ties the presentation extended type name to its
		/// type converter.
		/// </summary>
		static ContentGroupToPresentationInstanceAdapter()
		{
			AddStaticPrimitiveType(CCLObj.CCLObj.IntegerType, new LightweightInt32Type(GetAdapterIntValue, SetAdapterIntValue, TryGetAdapterIntValue));
			AddStaticPrimitiveType(CCLObj.CCLObj.LongType, new LightweightInt64Type(GetAdapterInt64Value, SetAdapterInt64Value, TryGetAdapterInt64Value));
			AddStaticPrimitiveType(CCLObj.CCLObj.StringType, new LightweightStringType(GetAdapterStringValue, SetAdapterStringValue, TryGetAdapterStringValue));
			AddStaticPrimitiveType(CCLObj.CCLObj.BooleanType, new LightweightBooleanType(GetAdapterBooleanValue, SetAdapterBooleanValue, TryGetAdapterBooleanValue));
			AddStaticPrimitiveType(CCLObj.CCLObj.DateTimeType, new LightweightDateTimeType(GetAdapterDateTimeValue, SetAdapterDateTimeValue, TryGetAdapterDateTimeValue));
			AddStaticPrimitiveType(CCLObj.CCLObj.DoubleType, new LightweightDoubleType(GetAdapterDoubleValue, SetAdapterDoubleValue, TryGetAdapterDoubleValue));
			AddStaticPrimitiveType(CCLObj.CCLObj.PointType, new LightweightDPoint3dType(GetAdapterPointValue, SetAdapterPointValue, TryGetAdapterPointValue));
			AddStaticPrimitiveType(CCLObj.CCLObj.Point2dType, new LightweightDPoint2dType(GetAdapterPoint2dValue, SetAdapterPoint2dValue, TryGetAdapterPoint2dValue));
			AddStaticPrimitiveType(CCLObj.CCLObj.BinaryType, new LightweightBinaryType(GetAdapterBinaryValue, SetAdapterBinaryValue, TryGetAdapterBinaryValue));
			AddStaticPrimitiveType(CCLObj.CCLObj.GeometryType.IGeometry as IECPrimitiveType, new LightweightGeometryType(GetAdapterGeometryValue, SetAdapterGeometryValue, TryGetAdapterGeometryValue));

            // The extended type attribute set by SetUnitsFrameworkStandardExtendedTypeIfNeeded
            // uses this name, so those properties get PresentationUnitsFrameworkTypeConverter.
            CCLObj.UI.ECPropertyPane.SetExtendedTypeTypeConverter(CCLObj.UI.ECPropertyPane.CreateExtendedType(PresentationUnitsFrameworkTypeConverter.ExtendedTypeName),
	                                                    typeof (PresentationUnitsFrameworkTypeConverter));
		}
		#region constructor support
		private static void AddStaticPrimitiveType(IECPrimitiveType primitiveType, IECLightweightType lightweightType)
		{
			// Keyed by name; a second registration under the same name replaces the first.
			s_primitiveLightweightTypes[primitiveType.Name] = lightweightType;
		}
		#endregion

		/// <summary>
		/// Per-adapter cache of struct and array lightweight types keyed by the EC type object; it
		/// has no locking.
		/// </summary>
		private Dictionary<IECType, IECLightweightType> m_lightweightECTypes = new Dictionary<IECType, IECLightweightType>();
		/// <summary>
		/// Keyed by the adapted class; elements without a class are never cached.
		/// </summary>
		private Dictionary<ICCLan,CachedAdapter> m_adapterClasses = new Dictionary<ICCLan,CachedAdapter>();

        private ContentServicePageableContainer m_container;
		#endregion

		/// <summary>
		/// Pairs an adapter class with one reusable instance for
		/// GetElementAsFlyweightAdapterInstance.
		/// </summary>
		private class CachedAdapter
		{
			public ICCLan AdapterClass;
			public LightweightInstance FlyweightInstance;

			public CachedAdapter( ICCLan adapterClass )
			{
				AdapterClass = adapterClass;
			}
		}

		/// <summary>
		/// Builds a lightweight struct type that mirrors a struct class's own properties, for
		/// fields whose accessor resolves to a struct.
		/// </summary>
		private LightweightClass GetLightweightStruct( ICCLan ccLan )
		{
            if(ccLan == null)
            {
                return null;
            }

            IECLightweightType result;
			if(m_lightweightECTypes.TryGetValue(ccLan, out result))
			{
                return result as LightweightClass;
			}

            LightweightClass adapterStruct = new LightweightClass(ccLan.Name, true);

            // Registered before its properties are walked, so a struct that contains itself finds
            // this entry instead of recursing forever.
            m_lightweightECTypes[ccLan] = adapterStruct;

			ICCLInstance[] customAttributes = ccLan.GetCustomAttributes( );
			if( customAttributes != null )
			{
				foreach( ICCLInstance ca in customAttributes ) 
				{
					adapterStruct.SetCustomAttribute( ca );
				}
			}
			
			IsNullDelegate isNullDelegate = new IsNullDelegate(IsAdapterValueNull);
			SetToNullDelegate setToNullDelegate = new SetToNullDelegate(SetAdapterInstanceToNull);
			
			// Properties whose type has no lightweight mapping are left out of the struct.
			foreach( IECProperty p in ccLan )
			{
                LightweightProperty cspd = null;
				result = GetLightweightType(p.Type);
				if ( result != null )
				{
					LightweightType lwt = result as LightweightType;
					if(lwt != null)
					{
						// For primitives the type object comes from the shared static table, so
						// these callbacks are set on that shared object.
						lwt.IsNullDelegate = isNullDelegate;
						lwt.SetToNullDelegate = setToNullDelegate;
					}

                    // The property data here is the struct's own IECProperty, not
                    // AdapterPropertyData. Callbacks therefore see null field data for members and
                    // rebuild it by walking the containers in GetAdapterPropertyValue.
                    cspd = new LightweightProperty(p.Name, result, p);

					IList<ICCLInstance> caList = p.GetLocalCustomAttributes();
					if( caList != null )
					{
						foreach( ICCLInstance instance in caList ) 
						{
							cspd.SetCustomAttribute(instance);
						}
					}
                    cspd.DisplayLabel = p.DisplayLabel;
					adapterStruct.Add(cspd);
				}
			}
			
			return adapterStruct;
		}

		/// <summary>
		/// Uses the class-specific info when the table has an entry for the class name, else the
		/// general info. Returns null when the attribute is absent.
		/// </summary>
		private static object GetClassSpecificFieldAttribute(ICCLan ccLan, FieldDisplayInfo fieldInfo, string attributeName)
		{
			FieldDisplayInfo typeInfo = fieldInfo.FieldDisplayInfoTable[ccLan.Name] as FieldDisplayInfo;
			if(typeInfo == null)
			{
				typeInfo = fieldInfo;
			}

			return typeInfo.CustomAttributes[attributeName];
		}

		/// <summary>
		/// Primitives come from the shared static table; arrays and structs are built and cached
		/// per adapter. Any other type, such as a non-struct class, yields null, and such
		/// properties are dropped.
		/// </summary>
		private IECLightweightType GetLightweightType(IECType type)
		{
            IECLightweightType result = null;
            
            var primitiveType = type as IECPrimitiveType;
            if(primitiveType != null)
			{
				if(!s_primitiveLightweightTypes.TryGetValue(type.Name, out result))
				{
					// Double-checked: the unlocked read covers the common case, and the second
					// read inside the lock stops two threads creating the same entry.
					lock(s_primitiveLightweightTypes)
					{
						if(!s_primitiveLightweightTypes.TryGetValue(type.Name, out result))
						{
							// Primitives without a typed wrapper use the untyped object callbacks
							// and carry the CLR type.
							result = new LightweightCustomPrimitiveType(GetAdapterValue, SetAdapterValue, TryGetAdapterValue, 
                                type.Name, primitiveType.NativeCLRType);
							s_primitiveLightweightTypes[type.Name] = result;
                        }
					}
				}

				return result;
            }
			else if(type is IECArrayType)
			{
				IECArrayType ccLanArray = (IECArrayType) type;
				IECType arrayType = ccLanArray.ElementType;
                // Array types are cached per array type. When the element type has no mapping,
                // nothing is cached and the method falls through to return null.
                if (m_lightweightECTypes.TryGetValue(type, out result))
                {
                    return result;
                }
                else
                {
                    IECLightweightType lightweightType = GetLightweightType(arrayType);
                    if (lightweightType != null)
                    {
                        LightweightType l = lightweightType as LightweightType;
                        if (l != null)
                        {
                            l.IsNullDelegate = new IsNullDelegate(IsAdapterValueNull);
                            l.SetToNullDelegate = new SetToNullDelegate(SetAdapterInstanceToNull);
                        }
                        
						result = new LightweightArrayType(lightweightType, 
							new LightweightArrayType.CountDelegate(GetAdapterArrayCount), 
							new LightweightArrayType.IsFixedSizeDelegate(GetAdapterIsFixedArray),
							new LightweightArrayType.RemoveAtDelegate(GetAdapterArrayRemoveAt),
							new LightweightArrayType.ClearDelegate(GetAdapterArrayClear));
						m_lightweightECTypes[type] = result;
						return result;
					}
				}
            }
			else
			{
				ICCLan ccLan = type as ICCLan;
                // Only structs are adapted; the struct cache is checked here and inside
                // GetLightweightStruct.
                if (ccLan != null && ccLan.IsStruct)
                {
                    IECLightweightType lightweightType = null;
                    if (!m_lightweightECTypes.TryGetValue(ccLan, out lightweightType))
						lightweightType = GetLightweightStruct(ccLan);
                        
                    return lightweightType;
                }
            }

			return null;
		}

        /// <summary>
        /// Maps a field's CLR type to an EC primitive through its type code: Single, Double and
        /// Decimal become double; SByte up to UInt32 become integer; Int64 and UInt64 become long.
        /// Byte, Char and other codes yield null, and such fields are skipped.
        /// </summary>
        private static IECType GetECPrimitiveTypeForCLRNativeType(Type clrType)
        {
            switch (Type.GetTypeCode(clrType))
            {
                case TypeCode.String:
                    return CCLObj.CCLObj.StringType;

                case TypeCode.Boolean:
                    return CCLObj.CCLObj.BooleanType;

                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return CCLObj.CCLObj.DoubleType;

                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    return CCLObj.CCLObj.IntegerType;

                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return CCLObj.CCLObj.LongType;

                case TypeCode.DateTime:
                    return CCLObj.CCLObj.DateTimeType;
            }

            return null;
        }

		/// <summary>
		/// Builds the adapter class: one property per field display info, typed and attributed from
		/// the field and from the adapted class's matching property.
		/// </summary>
		private ICCLan CreateAdapterClass(string adapterClassName, ICCLan classToAdapt, ICCLInstance elementAsCCLInstance)
		{
			ICCLan factoryAdapter = new LightweightClass(adapterClassName);

            var isNullDelegate = new IsNullDelegate(IsAdapterValueNull);
            var setToNullDelegate = new SetToNullDelegate(SetAdapterInstanceToNull);

            var adapterClass = (LightweightClass)factoryAdapter;
            // The read-only test follows the element's instance.
            adapterClass.IsReadOnlyDelegate = IsAdapterInstanceReadOnly;

            if (classToAdapt != null)
            {
                factoryAdapter.DisplayLabel = classToAdapt.DisplayLabel;
                ICCLInstance[] classAttrs = classToAdapt.GetCustomAttributes();
				if(classAttrs != null)
				{
					foreach(ICCLInstance attr in classAttrs)
					{
						// DontShowNullProperties is dropped from non-struct adapter classes;
						// AddCustomAttributesFromPropertyToAdapterProperty marks properties
						// individually instead.
						if(factoryAdapter.IsStruct || !attr.ClassDefinition.Name.Equals("DontShowNullProperties"))
						{
		                    factoryAdapter.SetCustomAttribute(attr);
						}
					}
				}
			}

            // With no field infos the class has no properties; GetAdapterClass returns before this
            // when the list is null or empty.
            if (m_container.ContentGroup.FieldDisplayInfos == null)
            { 
                return factoryAdapter;
            }

			for(int i = 0; i < m_container.ContentGroup.FieldDisplayInfos.Count; i++)
			{
				FieldDisplayInfo fieldInfo = m_container.ContentGroup.FieldDisplayInfos[i];
				var data = new AdapterPropertyData(m_container, fieldInfo, classToAdapt);
                IECProperty namedECProperty = null;
				if(classToAdapt != null)
				{
					if(data.TypeSpecificFieldInfo.PropertyAccessor != null)
					{
						try
						{
							// Finds the property the accessor names so its type and attributes can
							// be used. On ClassNotFound the search is retried with the element
							// instance as context, or rethrown when there is none.
							namedECProperty = CCLanHelper.FindECProperty(classToAdapt, data.TypeSpecificFieldInfo.PropertyAccessor, data.SchemaContext);
						}
						catch(CCLObjException.ClassNotFound ex)
                        {
							if(elementAsCCLInstance == null)
							{
								throw ThrowingPolicy.Apply(ex);
							}
							else
							{
								namedECProperty = CCLanHelper.FindECProperty(classToAdapt, data.TypeSpecificFieldInfo.PropertyAccessor, elementAsCCLInstance);
							}
						}
						data.Property = namedECProperty;
					}
				}

                IECType fieldType = null;
                // Type choice by priority: modifier fields are integer indexes; named accessors
                // with a found property use that property's type; then instance labels and custom
                // fields; anything else maps the field's CLR type.
                if(data.IsRelationshipModifierField)
                {
                    fieldType = GetLightweightType(CCLObj.CCLObj.IntegerType);
                }
				else if(namedECProperty != null && data.IsNamedPropertyAccessor && data.TypeSpecificFieldInfo.PropertyAccessor != null)
				{
					fieldType = GetLightweightType(namedECProperty.Type);
				}
				else if(data.FieldDisplayInfo.IsInstanceLabelField)
				{
					fieldType = new LightweightCustomPrimitiveType(GetInstanceLabelValue, SetInstanceLabelValue, TryGetInstanceLabelValue, 
						fieldInfo.Type.Name, fieldInfo.Type);
				}
                else if(data.FieldDisplayInfo.IsCustomField)
                {
                    // The lambdas capture this iteration's fieldInfo, which is declared inside the
                    // loop, so each custom field reads its own info.
                    fieldType = new LightweightCustomPrimitiveType(
                        (instanceData,
                        pd,
                        ai,
                        pv) => GetCustomFieldValue( instanceData, fieldInfo ),
                        SetCustomFieldValue,
                        (object instanceData,
                        object pd,
                        int ai,
                        IECPropertyValue pv,
                        out object objValue) => { return TryGetCustomFieldValue(instanceData, fieldInfo, out objValue); },
                        fieldInfo.Type.Name, fieldInfo.Type);
                }
				else
				{
                    fieldType = GetECPrimitiveTypeForCLRNativeType(fieldInfo.Type);
				}

				if(fieldType != null)
				{
					LightweightType lightweightPrimitive = fieldType as LightweightType;
					// Instance-label fields keep the type's own null handling; the adapter null
					// callbacks go on all other lightweight types.
					if(!data.FieldDisplayInfo.IsInstanceLabelField && lightweightPrimitive != null)
					{
						lightweightPrimitive.IsNullDelegate = isNullDelegate;
						lightweightPrimitive.SetToNullDelegate = setToNullDelegate;
					}

					if(lightweightPrimitive != null)
					{
						lightweightPrimitive.IsReadOnlyDelegate = IsPropertyValueReadOnly;
					}


                    IECProperty ecProp = null;
					try
					{
						IECLightweightType vType = fieldType as IECLightweightType;
						if ( vType != null )
						{
							// Lightweight types get the field data attached, so the callbacks can
							// resolve them. A plain EC primitive from the CLR mapping has no
							// callbacks and is made read-only when no backing property exists.
							ecProp = new LightweightProperty(fieldInfo.Name, vType, data);
						}
						else
						{
							ecProp = new ECProperty(fieldInfo.Name, fieldType);
							if(namedECProperty == null)
							{
								ecProp.IsReadOnly = true;
							}
						}

						if(namedECProperty != null)
						{
                            AddCustomAttributesFromPropertyToAdapterProperty(namedECProperty, ecProp);
						}

						// ContainsKey is called without a null test on CustomAttributes here,
						// unlike below.
						if ( fieldInfo.CustomAttributes.ContainsKey( "FieldCategory" ) )
						{
							ICCLInstance catCCLInstance = fieldInfo.CustomAttributes["FieldCategory"] as ICCLInstance;
							if ( catCCLInstance != null )
							{
								CCLObj.UI.ECPropertyPane.SetCategory( ecProp, catCCLInstance );
							}
						}
						
						// Occurrence limits of an array-typed backing property are carried over to
						// the adapter property.
						if ( namedECProperty != null && namedECProperty.Type is ECArrayType )
						{
							((ECArrayType)ecProp.Type).MaxOccurs = ((ECArrayType)namedECProperty.Type).MaxOccurs;
							((ECArrayType)ecProp.Type).MinOccurs = ((ECArrayType)namedECProperty.Type).MinOccurs;
						}

						// Earlier fields get higher priority: the first field gets 300000, the
						// third 299998, so the property pane keeps the content group's order.
						ICCLInstance pri = CCLObj.UI.ECPropertyPane.CreatePriorityAttribute( 300000 - i );
						ecProp.SetCustomAttribute( pri );
						ecProp.DisplayLabel = fieldInfo.Label;

						if(!fieldInfo.Visible)
						{
                            CCLObj.UI.ECPropertyPane.HideProperty(ecProp);
						}

						// A field can make a property read-only but cannot make a read-only
						// property writable.
						if(!ecProp.IsReadOnly)
						{
							ecProp.IsReadOnly = fieldInfo.ReadOnly;
						}

                        if (data.FieldDisplayInfo.CustomAttributes != null)
                        {
						    foreach(object o in data.FieldDisplayInfo.CustomAttributes.Values)
						    {
							    ICCLInstance ca = o as ICCLInstance;
							    if( ca != null )
							    {
								    ecProp.SetCustomAttribute( ca );
							    }
						    }
                        }
						// Class-specific attributes are applied after the general ones, and only
						// when a distinct class-specific info exists.
						if(data.TypeSpecificFieldInfo != data.FieldDisplayInfo && data.TypeSpecificFieldInfo.CustomAttributes != null)
						{
							foreach(object o in data.TypeSpecificFieldInfo.CustomAttributes.Values)
							{
								ICCLInstance ca = o as ICCLInstance;
								if(ca != null)
								{
									ecProp.SetCustomAttribute( ca );
								}
							}
						}

                        // Each field starts with a fresh visited list, so structs are walked again
                        // for every field.
                        List<ICCLan> visitedStructs = new List<ICCLan>();
						SetUnitsFrameworkStandardExtendedTypeIfNeeded(ecProp, visitedStructs);

						factoryAdapter.Add(ecProp);
					}
					catch(CCLObjException.InvalidECNameException)
					{
						string msg = "The FieldDisplayInfo.Name '" + fieldInfo.Name + "' has invalid character(s).";
                        LoggerManager.LogErrorAndAssert(Logger.Instance, msg);
					}
				}
			}

			return factoryAdapter;
		}

        /// <summary>
        /// Copies the backing property's custom attributes, except
        /// CalculatedECPropertySpecification ones; attributes without a class definition are
        /// copied.
        /// </summary>
        private static void AddCustomAttributesFromPropertyToAdapterProperty(IECProperty property, IECProperty adapterProperty)
        {
            ICCLInstance[] localCAs = property.GetCustomAttributes();
            if (localCAs != null)
            {
                foreach (ICCLInstance ca in localCAs)
                {
                    if (ca.ClassDefinition == null || !ca.ClassDefinition.Name.Equals(typeof(CCLObj.Standards.CalculatedECPropertySpecification).Name))
                        adapterProperty.SetCustomAttribute(ca);
                }
            }

            // A class-level DontShowNullProperties setting becomes a per-property flag on the
            // adapter property.
            if (CCLObj.UI.ECPropertyPane.GetDontShowNullProperties(property.ClassDefinition))
            {
                CCLObj.UI.ECPropertyPane.SetDoNotShowNullProperty(adapterProperty);
            }
        }

        /// <summary>
        /// Returns true when there is no extended type name, no converter or the units converter,
        /// or no schema behind the heavyweight property. Otherwise it returns true only when the
        /// extended type conflicts with the property's unit. Example: Distance with a unit that
        /// cannot convert to METRE is a conflict; extended types outside the five listed are never
        /// one.
        /// </summary>
        private static bool IsUnitsFrameworkStandardExtendedTypeNeeded(IECProperty property)
        {
            if (string.IsNullOrEmpty(CCLObj.UI.ECPropertyPane.GetExtendedTypeName(property)))
            {
                return true;
            }

            Type type = CCLObj.UI.ECPropertyPane.GetTypeConverter(property, false);
            if (null == type || typeof (CCLObj.UI.UnitsFrameworkTypeConverter) == type)
            {
                return true;
            }

            IECProperty ccfwProperty = LightweightHelper.GetHeavyweightProperty(property);
            if (null == ccfwProperty || null == ccfwProperty.ClassDefinition.Schema)
            {
                Logger.Instance.warning(String.Format(CultureInfo.InvariantCulture,
                                                 "IsUnitsFrameworkStandardExtendedTypeNeeded: {0} ECProperty does not have a schema",
                                                 property.Name));
                return true;
            }

            var unit = CCLObj.Units.CCFWorkUnitsManager.GetPropertyUnit(ccfwProperty);
            bool conflictingType = false;
            var extendedType = CCLObj.UI.ECPropertyPane.GetExtendedType(property);
            switch (extendedType)
            {
                case CCLObj.UI.ECPropertyPane.PropertyExtendedType.Angle:
                    if (!CCLObj.Units.StandardUnits.RADIAN.CanConvertBetween(unit))
                    {
                        conflictingType = true;
                    }
                    break;
                case CCLObj.UI.ECPropertyPane.PropertyExtendedType.Area:
                    if (!CCLObj.Units.StandardUnits.METRE_SQUARED.CanConvertBetween(unit))
                    {
                        conflictingType = true;
                    }
                    break;
                case CCLObj.UI.ECPropertyPane.PropertyExtendedType.Distance:
                    if (!CCLObj.Units.StandardUnits.METRE.CanConvertBetween(unit))
                    {
                        conflictingType = true;
                    }
                    break;
                case CCLObj.UI.ECPropertyPane.PropertyExtendedType.Height:
                    if (!CCLObj.Units.StandardUnits.METRE.CanConvertBetween(unit))
                    {
                        conflictingType = true;
                    }
                    break;
                case CCLObj.UI.ECPropertyPane.PropertyExtendedType.Volume:
                    if (!CCLObj.Units.StandardUnits.METRE_CUBED.CanConvertBetween(unit))
                    {
                        conflictingType = true;
                    }
                    break;
            }

            if (conflictingType)
            {
                Logger.Instance.warning(
                    String.Format(CultureInfo.InvariantCulture,
                        "IsUnitsFrameworkStandardExtendedTypeNeeded: ECUnit dimention \"{0}\" is confilcting with ExtensionType \"{1}\". Please set correct ExtendedType.",
                        unit.Dimension.Name, extendedType));
            }

            return conflictingType;
        }

        /// <summary>
        /// Set the extended type to StandardUnits if the ECProperty has a unit defined
        /// </summary>
        /// <param name="visitedStructs">Keep track of the structs visited to prevent infinite loops from recursive structs</param>
		private static void SetUnitsFrameworkStandardExtendedTypeIfNeeded(IECProperty property, List<ICCLan> visitedStructs)
		{
			// Supported properties get the presentation extended type; arrays get it on their
			// members, not on the array.
			if(CCLObj.UI.UnitsFrameworkTypeConverter.SupportsProperty(property))
			{
                if(IsUnitsFrameworkStandardExtendedTypeNeeded(property))
                {
					ICCLInstance attrib = CCLObj.UI.ECPropertyPane.CreateExtendedType(PresentationUnitsFrameworkTypeConverter.ExtendedTypeName);
					if(property.Type is IECArrayType)
					{
						CCLObj.UI.ECPropertyPane.SetMemberExtendedType(property, attrib);
					}
					else
					{
						CCLObj.UI.ECPropertyPane.SetExtendedType(property, attrib);
					}
				}
			}
			else
			{
				// Unsupported properties may be structs or struct arrays, so their member
				// properties are processed instead.
				ICCLan namedClass = property.Type as ICCLan;
				if(namedClass != null)
				{
					// for embedded structures, embedded structures in embedded structures, and struct arrays.
					SetUnitsFrameworkStandardExtendedTypeOnClassesProperties(namedClass, visitedStructs);
				}
				else
				{
					IECArrayType arrayType = property.Type as IECArrayType;
					if(arrayType != null)
					{
						namedClass = arrayType.ElementType as ICCLan;
						if(namedClass != null)
						{
							//for arrays of structs
							SetUnitsFrameworkStandardExtendedTypeOnClassesProperties(namedClass, visitedStructs);
						}
					}
				}
			}
		}

        /// <summary>
        /// Set the extended type to StandardUnits on the properties of the class if they have a unit defined
        /// </summary>
        /// <param name="visitedStructs">Keep track of the structs visited to prevent infinite loops from recursive structs</param>
		private static void SetUnitsFrameworkStandardExtendedTypeOnClassesProperties(ICCLan ccLan, List<ICCLan> visitedStructs)
		{
			// Each struct is processed once per walk, which stops recursion through
			// self-referencing structs.
			if(!visitedStructs.Contains(ccLan))
			{
				visitedStructs.Add(ccLan);
				// for embedded structures, embedded structures in embedded structures, and struct arrays.
				foreach(IECProperty property in ccLan)
				{
					SetUnitsFrameworkStandardExtendedTypeIfNeeded(property, visitedStructs);
				}
			}
		}

        /// <summary>
        /// Returns the cached adapter for a class or builds one. It returns null when the content
        /// group has no field infos, so callers fall back to the element itself.
        /// </summary>
        private CachedAdapter GetAdapterClass(ICCLan classToAdapt, ICCLInstance elementAsCCLInstance)
        {
			CachedAdapter adapterClassInfo = null;
            if(classToAdapt != null && m_adapterClasses.TryGetValue(classToAdapt, out adapterClassInfo))
            {
				return adapterClassInfo;
            }
            else
            {
                // Include the full name of the schema to make the adapter class name unique
                string adapterClassName = "ContentServiceAdapter";
                // The name is "ContentServiceAdapter", then ":" and the schema's full name when
                // there is a schema, then ":" and the class name.
                if(classToAdapt != null)
                {
                    if(classToAdapt.Schema != null)
                    {
                        adapterClassName+= ":"+classToAdapt.Schema.FullName;
                    }

                    adapterClassName+= ":"+classToAdapt.Name;
                }
                // Only creates a schema if there are field definitions
                if (m_container.ContentGroup.FieldDisplayInfos == null ||
                    m_container.ContentGroup.FieldDisplayInfos.Count == 0)
                {
                    return null;
                }
                string encodedName = adapterClassName;
                // Encoded in place into a valid EC name before the class is created; the unencoded
                // name is not used afterwards.
                ECNameValidation.EncodeToValidName(ref encodedName);
                
                adapterClassInfo = new CachedAdapter(CreateAdapterClass(encodedName, classToAdapt, elementAsCCLInstance));
                if(classToAdapt != null)
                {
                    m_adapterClasses[classToAdapt] = adapterClassInfo;
                }
                return adapterClassInfo;
            }
        }

		/// <summary>
		/// Returns a new adapter instance on each call, or the element's own instance when no
		/// adapter class exists, with container notification wired up. A non-instance element
		/// without field infos gives null.
		/// </summary>
		public ICCLInstance GetElementAsCCLInstance(ContentServiceElement element)
		{
            ICCLInstance elementAsCCLInstance = element.Element as ICCLInstance;
            ICCLan classToAdapt = null;

            object referenceObject = null;
            bool has3DData = false;
			if(elementAsCCLInstance != null)
            {
    			if(elementAsCCLInstance.ExtendedData.ContainsKey("Has3DData"))
	    		{
                    // The stored value is unboxed as bool and is copied onto the adapter below.
                    has3DData = (bool)elementAsCCLInstance.ExtendedData["Has3DData"];
    			}

                classToAdapt = elementAsCCLInstance.ClassDefinition;
                referenceObject = elementAsCCLInstance.ReferenceObject;
            }

			var cache = GetAdapterClass( classToAdapt, elementAsCCLInstance );

			ICCLInstance adapter;
			if(cache == null)
            {
				// Without an adapter class, the element instance itself is returned; it is added
				// to the change set first because edits will go to it directly.
				if(elementAsCCLInstance == null)
				{
					return null;
				}

				m_container.AddToChangeSet(elementAsCCLInstance);
				adapter = elementAsCCLInstance;
            }
            else
            {
                // The element becomes the adapter's instance data, which is what every callback
                // receives as instanceData.
                adapter = ((LightweightClass)cache.AdapterClass).CreateInstance(element, LightweightHelper.GetHeavyweightPropertyValue);
				if(has3DData)
				{
                    adapter.ExtendedDataValueSetter.Add("Has3DData", has3DData);
				}
				if(elementAsCCLInstance != null)
				{
					// The element's own class definition is kept under this key on the adapter.
					adapter.ExtendedDataValueSetter.Add("HeightweightClassDefinition", elementAsCCLInstance.ClassDefinition);
				}
            }

            // Handlers are attached on every call, also when the element itself is returned.
            adapter.ECPropertyValueChanged += PropertyValueChangedHandler;
            adapter.ECArrayCountChanged += ArrayCountChangedHandler;
            adapter.ReferenceObject = referenceObject;
			
			return adapter;
		}

		/// <summary>
		/// Like GetElementAsCCLInstance but reuses one instance per adapter class and points it at
		/// the new element. Earlier references to the returned object then read the new element.
		/// </summary>
		public ICCLInstance GetElementAsFlyweightAdapterInstance(ContentServiceElement element)
		{
            ICCLInstance elementAsCCLInstance = element.Element as ICCLInstance;
            bool has3DData = false;
            ICCLan classToAdapt = null;
            object referenceObject = null;
			if(elementAsCCLInstance != null)
			{
				if(elementAsCCLInstance.ExtendedData.ContainsKey("Has3DData"))
				{
					has3DData = (bool)elementAsCCLInstance.ExtendedData["Has3DData"];
				}

                classToAdapt = elementAsCCLInstance.ClassDefinition;
                referenceObject = elementAsCCLInstance.ReferenceObject;
            }

			var cache = GetAdapterClass( classToAdapt, elementAsCCLInstance );

			if(cache != null && cache.FlyweightInstance != null)
            {
                // Cleared first so a flag from the previous element does not carry over.
                cache.FlyweightInstance.ExtendedData.Remove("Has3DData");

				if(has3DData)
				{
                    cache.FlyweightInstance.ExtendedDataValueSetter.Add("Has3DData", has3DData);
				}
                
                // The reused instance is repointed and returned without attaching handlers again;
                // they were attached when it was created.
                cache.FlyweightInstance.InstanceData = element;
                cache.FlyweightInstance.ReferenceObject = referenceObject;
                return cache.FlyweightInstance;
            }

			ICCLInstance adapter;
			if(cache == null)
            {
				if(elementAsCCLInstance == null)
				{
					return null;
				}

				m_container.AddToChangeSet(elementAsCCLInstance);
				adapter = elementAsCCLInstance;
            }
            else
            {
                // The first request for this class creates the reusable instance and stores it in
                // the cache.
                cache.FlyweightInstance = (LightweightInstance)((LightweightClass)cache.AdapterClass).CreateInstance(element, LightweightHelper.GetHeavyweightPropertyValue);
				adapter = cache.FlyweightInstance;

				if(has3DData)
				{
                    adapter.ExtendedDataValueSetter.Add("Has3DData", has3DData);
				}
            }

            adapter.ECPropertyValueChanged += PropertyValueChangedHandler;
            adapter.ECArrayCountChanged += ArrayCountChangedHandler;
            adapter.ReferenceObject = referenceObject;
            return adapter;
		}

		/// <summary>
		/// Clears the shared last-lookup record so the next read resolves again after the change,
		/// then tells the container which value changed.
		/// </summary>
		private void PropertyValueChangedHandler( object sender, ECPropertyValueChangedEventArgs args)
		{
			if(args == null || args.PropertyValue == null)
			{
				return;
			}
			
			m_lastAccessedPropertyValueMember = new PropertyValueMember(null, null, null, false, null, null);
			m_container.RaiseContainerModified(args.PropertyValue);
		}

		/// <summary>
		/// Array count changes go to the container without clearing the last-lookup record.
		/// </summary>
		private void ArrayCountChangedHandler( object sender, ECArrayCountChangedEventArgs args)
		{
			if(args == null || args.Array == null)
			{
				return;
			}
			
			m_container.RaiseContainerModified(args.Array);
		}
	}
}
