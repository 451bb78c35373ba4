using System;
using System.Globalization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.GeometryNET.Common;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// A primitive lightweight type. Every read and write of a value goes through the type with
    /// the value's instance data, property data, array index and the value itself. A derived type
    /// supplies the native value; the string, integer, double and geometry forms are converted
    /// from and to it with the invariant culture unless the derived type overrides them.
    /// </summary>
    public abstract class LightweightPrimitiveType : LightweightType, IECPrimitiveType
    {
        private string m_name;

        /// <summary>
        /// Creates a primitive type with the given type name.
        /// </summary>
        /// <param name="typeName">The name of the type, for example "string" or "int".</param>
        protected LightweightPrimitiveType(string typeName)
        {
            m_name = typeName;
        }

        /// <summary>
        /// The name of the type.
        /// </summary>
        public override string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The CLR type of the native values of this type.
        /// </summary>
        public abstract Type NativeCLRType { get; }

        #region Native value

        /// <summary>
        /// Returns the native value.
        /// </summary>
        public abstract object GetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        /// <summary>
        /// Returns whether a value could be read, and the native value read.
        /// </summary>
        public abstract bool TryGetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out object objectValue);

        /// <summary>
        /// Writes a native value, converted to <see cref="NativeCLRType"/> where it is of another
        /// type.
        /// </summary>
        public abstract void SetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, object value);

        #endregion

        #region Converted values

        /// <summary>
        /// Returns the value as a string.
        /// </summary>
        public virtual string GetStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return Convert.ToString(GetNativeValue(instanceData, propertyData, arrayIndex, propVal), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the value as an integer.
        /// </summary>
        public virtual int GetIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return Convert.ToInt32(GetNativeValue(instanceData, propertyData, arrayIndex, propVal), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the value as a double.
        /// </summary>
        public virtual double GetDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return Convert.ToDouble(GetNativeValue(instanceData, propertyData, arrayIndex, propVal), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the value as a geometry; a value of another type throws InvalidCastException.
        /// </summary>
        public virtual IGeometry GetGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return (IGeometry)GetNativeValue(instanceData, propertyData, arrayIndex, propVal);
        }

        /// <summary>
        /// Returns whether a value could be read, and the value as a string.
        /// </summary>
        public virtual bool TryGetStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out string stringValue)
        {
            object value;
            if (TryGetNativeValue(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                stringValue = Convert.ToString(value, CultureInfo.InvariantCulture);
                return true;
            }

            stringValue = null;
            return false;
        }

        /// <summary>
        /// Returns whether a value could be read, and the value as an integer.
        /// </summary>
        public virtual bool TryGetIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out int intValue)
        {
            object value;
            if (TryGetNativeValue(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                intValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                return true;
            }

            intValue = 0;
            return false;
        }

        /// <summary>
        /// Returns whether a value could be read, and the value as a double.
        /// </summary>
        public virtual bool TryGetDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out double doubleValue)
        {
            object value;
            if (TryGetNativeValue(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                doubleValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }

            doubleValue = 0;
            return false;
        }

        /// <summary>
        /// Returns whether a value could be read, and the value as a geometry.
        /// </summary>
        public virtual bool TryGetGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out IGeometry geometryValue)
        {
            object value;
            if (TryGetNativeValue(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                geometryValue = (IGeometry)value;
                return true;
            }

            geometryValue = null;
            return false;
        }

        /// <summary>
        /// Writes a string value as a native value.
        /// </summary>
        public virtual void SetStringValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, string value)
        {
            SetNativeValue(instanceData, propertyData, arrayIndex, propVal, value);
        }

        /// <summary>
        /// Writes an integer value as a native value.
        /// </summary>
        public virtual void SetIntValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, int value)
        {
            SetNativeValue(instanceData, propertyData, arrayIndex, propVal, value);
        }

        /// <summary>
        /// Writes a double value as a native value.
        /// </summary>
        public virtual void SetDoubleValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, double value)
        {
            SetNativeValue(instanceData, propertyData, arrayIndex, propVal, value);
        }

        /// <summary>
        /// Writes a geometry value as a native value.
        /// </summary>
        public virtual void SetGeometryValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, IGeometry value)
        {
            SetNativeValue(instanceData, propertyData, arrayIndex, propVal, value);
        }

        #endregion
    }
}
