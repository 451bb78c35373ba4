using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The value of a property of an instance: a primitive value, a struct value or an array value,
    /// or an element of an array value.
    /// </summary>
    public interface IECPropertyValue
    {
        /// <summary>
        /// Gets the access string of the value from its instance, for example "Prop", "Struct.Prop"
        /// or "Array[2]".
        /// </summary>
        string AccessString { get; }

        /// <summary>
        /// Gets the container holding the value: the instance, or the struct or array value.
        /// </summary>
        ICCLUnitContainer Container { get; }

        /// <summary>
        /// Gets the instance the value belongs to.
        /// </summary>
        ICCLInstance Instance { get; }

        /// <summary>
        /// Gets the property the value is for; for an array element, the array property.
        /// </summary>
        IECProperty Property { get; }

        /// <summary>
        /// Gets the type of the value; for an array element, the element type.
        /// </summary>
        IECType Type { get; }

        /// <summary>
        /// Gets the name of <see cref="Type"/>.
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// Gets whether the value is null.
        /// </summary>
        bool IsNull { get; }

        /// <summary>
        /// Gets whether the value is an array value.
        /// </summary>
        bool IsArray { get; }

        /// <summary>
        /// Gets whether the value is a struct value.
        /// </summary>
        bool IsStruct { get; }

        /// <summary>
        /// Gets whether the property of the value is read-only.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Gets or sets the value as an object of the native type of its primitive type.
        /// </summary>
        object NativeValue { get; set; }

        /// <summary>
        /// Gets or sets the value as a string.
        /// </summary>
        string StringValue { get; set; }

        /// <summary>
        /// Gets or sets the value as a double.
        /// </summary>
        double DoubleValue { get; set; }

        /// <summary>
        /// Sets the value to null.
        /// </summary>
        void SetToNull();

        /// <summary>
        /// Gets the native value when the value is not null.
        /// </summary>
        /// <returns>true when a value was returned.</returns>
        bool TryGetNativeValue(out object value);
    }
}
