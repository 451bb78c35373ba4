/*
 * Resolves lightweight adapter properties and values to the heavyweight objects behind them, so
 * that code such as the units type converter can work with the full property value.
 * GetHeavyweightProperty reads the wrapped object from the lightweight property's PropertyData.
 * GetHeavyweightPropertyValue first handles adhoc values backed by a lightweight struct by
 * recursing on that backing struct. Otherwise it takes the lightweight instance and property from
 * the value and asks ContentGroupToPresentationInstanceAdapter.GetAdapterPropertyValue for the
 * real value. Inputs that are not lightweight come back unchanged.
 */
using RENRALIO.Exceptions;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.UI;
using RENRALIO.CCLObj.Lightweight;
using RENRALIO.CCLObj.Units;
using RENRALIO.EC.Plugin;


namespace RENRALIO.EC.Presentation.Content
{
    /// <summary>
    /// A helper class for the lightweight adapter object model
    /// </summary>
    /// <remarks>
    /// This class providers helper methods for coercing lightweight object model 
    /// classes to the full corresponding heavy weight classes.
    /// </remarks>
    public static class LightweightHelper
    {
        /// <summary>
        /// Returns the actual ECProperty when given an IECProperty
        /// </summary>
        /// <param name="property">The property instance.</param>
        /// <returns>The ECProperty being adapted by the IECProperty instance if it is a LightweightProperty</returns>
        public static IECProperty GetHeavyweightProperty(IECProperty property)
        {
            // A property that is not a LightweightProperty is returned as it is.
            var prop = property as LightweightProperty;
            if (prop != null)
            {
                // PropertyData can hold either adapter data that wraps the property or the
                // property itself, and adapter data is checked first.
                object obj = prop.PropertyData;
                ContentGroupToPresentationInstanceAdapter.AdapterPropertyData adapterPropertyData = null;
                adapterPropertyData = obj as ContentGroupToPresentationInstanceAdapter.AdapterPropertyData;
                if (adapterPropertyData != null) return adapterPropertyData.Property;
                var ecProperty = obj as IECProperty;
                if (ecProperty != null) return ecProperty;
                // A lightweight property whose data has neither shape yields null, not the
                // wrapper.
                return null;
            }
            return property;
        }

        /// <summary>
        /// Returns the actual IECPropertyValue when given an IECPropertyValue
        /// </summary>
        /// <param name="propertyValue">The property value.</param>
        /// <returns>The actual IECPropertyValue instance</returns>
        public static IECPropertyValue GetHeavyweightPropertyValue(IECPropertyValue propertyValue)
        {
            LightweightProperty prop = null;
            LightweightInstance instance = null;
            
            // For an adhoc value backed by a lightweight struct, the recursive call resolves that
            // struct. The result is used as an array, and ArrayIndex picks the struct element. A
            // new adhoc value is then built on that struct's instance, using the array property's
            // name. If any step yields null, the code falls through to the general path below.
            var adhocValue = propertyValue as IECAdhocValue;
            if (adhocValue != null && adhocValue.BackingValue is LightweightStructValue)
            {
                var arrayValue = GetHeavyweightPropertyValue(adhocValue.BackingValue) as IECArrayValue;
                var structValue = arrayValue != null
                                      ? arrayValue[adhocValue.BackingValue.ArrayIndex] as IECStructValue
                                      : null;
                var lwInstance = structValue != null ? structValue.Instance : null;
                if (lwInstance != null)
                    return AdhocPropertyHelper.CreateAdhocValue(lwInstance,
                            arrayValue.Property.Name, structValue);
            }

            {
                // Each of the three lightweight value kinds gives up its instance and property. A
                // property that is not a LightweightProperty makes the cast throw
                // InvalidCastException.
                var lwValue = propertyValue as LightweightValue;
                if (lwValue != null)
                {
                    prop = (LightweightProperty)lwValue.Property;
                    instance = (LightweightInstance)lwValue.Instance;
                }
                else
                {
                    var arrayValue = propertyValue as LightweightArrayValue;
                    if (arrayValue != null)
                    {
                        instance = arrayValue.LWInstance;
                        prop = (LightweightProperty)arrayValue.Property;
                    }
                    else
                    {
                        var structValue = propertyValue as LightweightStructValue;
                        if (structValue != null)
                        {
                            instance = structValue.LWInstance;
                            prop = (LightweightProperty)structValue.Property;
                        }
                    }
                }
            }

            // Only values whose instance data is a ContentServiceElement go through the adapter.
            // Any other value is returned as passed.
            if (instance != null && prop != null)
            {
                var element = instance.InstanceData as ContentServiceElement;
                if (element != null)
                {
                    var prData = prop.PropertyData;
                    ContentGroupToPresentationInstanceAdapter.AdapterPropertyData adapterPropertyData = null;
                    // adapterPropertyData is passed by ref and stays null when the property data
                    // is not adapter data.
                    var cspServiceContext = prData as ContentGroupToPresentationInstanceAdapter.AdapterPropertyData;
                    if (cspServiceContext != null)
                    {
                        adapterPropertyData = cspServiceContext;
                    }
                    // The instance returned through the out parameter is not used here.
                    ICCLInstance dummyEcInstance;
                    return ContentGroupToPresentationInstanceAdapter.GetAdapterPropertyValue(element,
                        ref adapterPropertyData, propertyValue, true, out dummyEcInstance);
                }
            }
            return propertyValue;
        
        }

    }
}
