using System;
using System.Globalization;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Base of the property values of <see cref="CCLInstance"/> and of the lightweight instances: a
    /// value knows its property, its type, the container holding it and the instance it belongs
    /// to. Only primitive values have a native value.
    /// </summary>
    public abstract class ECPropertyValueBase : IECPropertyValue
    {
        #region Fields

        private readonly IECProperty m_property;
        private readonly IECType m_type;
        private readonly ICCLUnitContainer m_container;
        private readonly ICCLInstance m_instance;

        #endregion

        /// <summary>
        /// Creates a value.
        /// </summary>
        /// <param name="property">The property of the value; for an array element, the array property.</param>
        /// <param name="type">The type of the value; for an array element, the element type.</param>
        /// <param name="container">The instance, struct value or array value holding the value.</param>
        /// <param name="instance">The instance the value belongs to.</param>
        internal ECPropertyValueBase(IECProperty property, IECType type, ICCLUnitContainer container, ICCLInstance instance)
        {
            m_property = property;
            m_type = type;
            m_container = container;
            m_instance = instance;
        }

        #region IECPropertyValue

        /// <summary>
        /// Gets the access string of the value from its instance, for example "Prop",
        /// "Struct.Prop" or "Array[2]".
        /// </summary>
        public abstract string AccessString { get; }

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
        public virtual bool IsReadOnly
        {
            get { return m_property.IsReadOnly; }
        }

        /// <summary>
        /// Gets or sets the value as an object of the native type of its primitive type. Only
        /// primitive values have one: other values give null and throw on setting.
        /// </summary>
        public virtual object NativeValue
        {
            get { return null; }
            set { throw ThrowingPolicy.Apply(new ProgrammerException("The value '" + AccessString + "' is not a primitive value and has no native value.")); }
        }

        /// <summary>
        /// Gets or sets the value as a string. Only primitive values have one: other values give
        /// null and throw on setting.
        /// </summary>
        public virtual string StringValue
        {
            get { return null; }
            set { throw ThrowingPolicy.Apply(new ProgrammerException("The value '" + AccessString + "' is not a primitive value and has no string value.")); }
        }

        /// <summary>
        /// Gets or sets the native value as a double.
        /// </summary>
        public virtual double DoubleValue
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
        public virtual bool TryGetNativeValue(out object value)
        {
            value = NativeValue;
            return value != null;
        }

        #endregion
    }
}
