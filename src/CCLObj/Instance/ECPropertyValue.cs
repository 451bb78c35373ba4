using System;
using System.Globalization;
using System.Xml;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Base of the property values of <see cref="CCLInstance"/>: a value knows its property, its
    /// type, the container holding it and the instance it belongs to.
    /// </summary>
    public abstract class ECPropertyValue : IECPropertyValue
    {
        #region Fields

        internal const string XmlElementValue = "Value";
        internal const string XmlElementItem = "Item";
        internal const string XmlAttributeName = "name";
        internal const string XmlAttributeIsNull = "isNull";

        private readonly IECProperty m_property;
        private readonly IECType m_type;
        private readonly ICCLUnitContainer m_container;
        private readonly CCLInstance m_instance;

        #endregion

        /// <summary>
        /// Creates a value.
        /// </summary>
        /// <param name="property">The property of the value; for an array element, the array property.</param>
        /// <param name="type">The type of the value; for an array element, the element type.</param>
        /// <param name="container">The instance, struct value or array value holding the value.</param>
        /// <param name="instance">The instance the value belongs to.</param>
        protected ECPropertyValue(IECProperty property, IECType type, ICCLUnitContainer container, CCLInstance instance)
        {
            m_property = property;
            m_type = type;
            m_container = container;
            m_instance = instance;
        }

        /// <summary>
        /// Creates the value matching a type: an array value, a struct value or a primitive value.
        /// </summary>
        internal static ECPropertyValue Create(IECProperty property, IECType type, ICCLUnitContainer container, CCLInstance instance)
        {
            // Arrays are tested first: an array type may also present itself as a class.
            IECArrayType arrayType = type as IECArrayType;
            if (arrayType != null)
            {
                return new ECArrayValue(property, arrayType, container, instance);
            }

            ICCLan structClass = type as ICCLan;
            if (structClass != null)
            {
                return new ECStructValue(property, structClass, container, instance);
            }

            return new ECPrimitiveValue(property, type, container, instance);
        }

        #region IECPropertyValue

        /// <summary>
        /// Gets the access string of the value from its instance, for example "Prop",
        /// "Struct.Prop" or "Array[2]".
        /// </summary>
        public string AccessString
        {
            get
            {
                ECArrayValue array = m_container as ECArrayValue;
                if (array != null)
                {
                    return array.AccessString + "[" + array.IndexOf(this).ToString(CultureInfo.InvariantCulture) + "]";
                }

                IECPropertyValue structValue = m_container as IECPropertyValue;
                if (structValue != null)
                {
                    return structValue.AccessString + "." + m_property.Name;
                }

                return m_property.Name;
            }
        }

        /// <summary>
        /// Gets the instance, struct value or array value holding the value.
        /// </summary>
        public ICCLUnitContainer Container
        {
            get { return m_container; }
        }

        /// <summary>
        /// Gets the instance the value belongs to.
        /// </summary>
        public ICCLInstance Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Gets the property of the value; for an array element, the array property.
        /// </summary>
        public IECProperty Property
        {
            get { return m_property; }
        }

        /// <summary>
        /// Gets the type of the value; for an array element, the element type.
        /// </summary>
        public IECType Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Gets the name of the type of the value.
        /// </summary>
        public string TypeName
        {
            get { return m_type.Name; }
        }

        /// <summary>
        /// Gets whether the value is null.
        /// </summary>
        public abstract bool IsNull { get; }

        /// <summary>
        /// Gets whether the value is an array value.
        /// </summary>
        public virtual bool IsArray
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether the value is a struct value.
        /// </summary>
        public virtual bool IsStruct
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether the property of the value is read-only. A read-only value can still be set,
        /// for example when an instance is loaded.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_property.IsReadOnly; }
        }

        /// <summary>
        /// Gets or sets the value as an object of the native type of its primitive type. Only
        /// primitive values have one.
        /// </summary>
        public virtual object NativeValue
        {
            get { return null; }
            set { throw ThrowingPolicy.Apply(new ProgrammerException("The value '" + AccessString + "' is not a primitive value and has no native value.")); }
        }

        /// <summary>
        /// Gets or sets the value as a string. Only primitive values have one.
        /// </summary>
        public virtual string StringValue
        {
            get { return null; }
            set { throw ThrowingPolicy.Apply(new ProgrammerException("The value '" + AccessString + "' is not a primitive value and has no string value.")); }
        }

        /// <summary>
        /// Gets or sets the value as a double.
        /// </summary>
        public double DoubleValue
        {
            get { return Convert.ToDouble(NativeValue, CultureInfo.InvariantCulture); }
            set { NativeValue = value; }
        }

        /// <summary>
        /// Sets the value to null.
        /// </summary>
        public abstract void SetToNull();

        /// <summary>
        /// Gets the native value when the value is not null.
        /// </summary>
        public bool TryGetNativeValue(out object value)
        {
            value = NativeValue;
            return value != null;
        }

        #endregion

        #region Internal

        /// <summary>
        /// Gets the instance the value belongs to.
        /// </summary>
        internal CCLInstance OwningInstance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Raises the property value changed event of the instance for this value.
        /// </summary>
        protected void OnChanged()
        {
            m_instance.OnPropertyValueChanged(this);
        }

        /// <summary>
        /// Copies the content of this value into a value of the same property, without raising
        /// events.
        /// </summary>
        internal abstract void CopyTo(ECPropertyValue target);

        /// <summary>
        /// Writes the attributes and content of the value inside its element.
        /// </summary>
        internal abstract void WriteContent(XmlWriter writer, IExtendedParameters parameters);

        /// <summary>
        /// Reads the content of the value from its element, consuming the element, without raising
        /// events.
        /// </summary>
        internal abstract void ReadContent(XmlReader reader, IExtendedParameters parameters);

        #endregion
    }
}
