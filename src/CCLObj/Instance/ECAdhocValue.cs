using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// A struct value presented as a property of an instance under a name of its own. It belongs to
    /// that instance, and reads and writes go to the backing struct value.
    /// </summary>
    public class ECAdhocValue : IECAdhocValue, IECStructValue
    {
        private readonly ICCLInstance m_instance;
        private readonly string m_propertyName;
        private readonly IECStructValue m_backingValue;

        /// <summary>
        /// Creates the value presenting the backing value as the property of the name on the instance.
        /// </summary>
        public ECAdhocValue(ICCLInstance instance, string propertyName, IECStructValue backingValue)
        {
            m_instance = instance;
            m_propertyName = propertyName;
            m_backingValue = backingValue;
        }

        /// <summary>
        /// Gets the struct value presented.
        /// </summary>
        public IECStructValue BackingValue
        {
            get { return m_backingValue; }
        }

        /// <summary>
        /// Gets the name the value is presented under.
        /// </summary>
        public string AccessString
        {
            get { return m_propertyName; }
        }

        /// <summary>
        /// Gets the instance the value is presented on.
        /// </summary>
        public ICCLUnitContainer Container
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Gets the instance the value is presented on.
        /// </summary>
        public ICCLInstance Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Gets the property of the backing value.
        /// </summary>
        public IECProperty Property
        {
            get { return m_backingValue.Property; }
        }

        /// <summary>
        /// Gets the type of the backing value.
        /// </summary>
        public IECType Type
        {
            get { return m_backingValue.Type; }
        }

        /// <summary>
        /// Gets the name of the type of the backing value.
        /// </summary>
        public string TypeName
        {
            get { return m_backingValue.TypeName; }
        }

        /// <summary>
        /// Gets whether the backing value is null.
        /// </summary>
        public bool IsNull
        {
            get { return m_backingValue.IsNull; }
        }

        /// <summary>
        /// Gets false: the value is a struct.
        /// </summary>
        public bool IsArray
        {
            get { return false; }
        }

        /// <summary>
        /// Gets true: the value is a struct.
        /// </summary>
        public bool IsStruct
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether the backing value is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_backingValue.IsReadOnly; }
        }

        /// <summary>
        /// Gets or sets the native value of the backing value.
        /// </summary>
        public object NativeValue
        {
            get { return m_backingValue.NativeValue; }
            set { m_backingValue.NativeValue = value; }
        }

        /// <summary>
        /// Gets or sets the string value of the backing value.
        /// </summary>
        public string StringValue
        {
            get { return m_backingValue.StringValue; }
            set { m_backingValue.StringValue = value; }
        }

        /// <summary>
        /// Gets or sets the backing value as a double.
        /// </summary>
        public double DoubleValue
        {
            get { return m_backingValue.DoubleValue; }
            set { m_backingValue.DoubleValue = value; }
        }

        /// <summary>
        /// Gets -1: the value is presented as a property, not as an array element.
        /// </summary>
        public int ArrayIndex
        {
            get { return -1; }
        }

        /// <summary>
        /// Gets the member of the backing value at the access string.
        /// </summary>
        public IECPropertyValue this[string accessString]
        {
            get { return m_backingValue[accessString]; }
        }

        /// <summary>
        /// Removes a member of the backing value.
        /// </summary>
        public void RemoveValue(IECPropertyValue value)
        {
            m_backingValue.RemoveValue(value);
        }

        /// <summary>
        /// Sets the backing value to null.
        /// </summary>
        public void SetToNull()
        {
            m_backingValue.SetToNull();
        }

        /// <summary>
        /// Gets the native value of the backing value.
        /// </summary>
        public bool TryGetNativeValue(out object value)
        {
            return m_backingValue.TryGetNativeValue(out value);
        }
    }
}
