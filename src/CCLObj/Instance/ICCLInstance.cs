using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// An instance of a class: values for the properties of its class, its relationships to other
    /// instances and extended data.
    /// </summary>
    public interface ICCLInstance : ICCLUnitContainer, IECNamedValueContainer, IExtendable
    {
        /// <summary>
        /// Gets the class of the instance.
        /// </summary>
        ICCLan ClassDefinition { get; }

        /// <summary>
        /// Gets or sets the id of the instance in its repository.
        /// </summary>
        string InstanceId { get; set; }

        /// <summary>
        /// Gets whether the instance cannot be changed.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Gets or sets an object the caller attaches to the instance; it is not serialized.
        /// </summary>
        object ReferenceObject { get; set; }

        /// <summary>
        /// Gets the value at the access string when it is allocated.
        /// </summary>
        /// <returns>The value, or null when it is not allocated or the class has no such property.</returns>
        IECPropertyValue GetPropertyValue(string accessString);

        /// <summary>
        /// Looks up the value at the access string.
        /// </summary>
        /// <param name="accessString">The access string, for example "Prop", "Struct.Prop" or "Array[2]".</param>
        /// <param name="createIfNotFound">Whether a value that is not allocated is created.</param>
        /// <param name="throwIfNotFound">Whether a property missing from the class throws <see cref="CCLObjException.PropertyNotFound"/>
        /// instead of giving null.</param>
        /// <param name="ignoreCase">Whether property names are matched regardless of case.</param>
        /// <returns>The value, or null.</returns>
        IECPropertyValue FindPropertyValue(string accessString, bool createIfNotFound, bool throwIfNotFound, bool ignoreCase);

        /// <summary>
        /// Sets the value at the access string from a string.
        /// </summary>
        void SetAsString(string accessString, string value);

        /// <summary>
        /// Gets the relationships the instance takes part in.
        /// </summary>
        ICCLRelationshipInstanceCollection GetRelationshipInstances();

        /// <summary>
        /// Raised when a value of the instance changes.
        /// </summary>
        event ECPropertyValueChangedHandler ECPropertyValueChanged;

        /// <summary>
        /// Raised when the number of elements of an array value of the instance changes.
        /// </summary>
        event ECArrayCountChangedHandler ECArrayCountChanged;
    }
}
