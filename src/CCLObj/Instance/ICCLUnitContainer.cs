namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Something that holds property values: an instance, a struct value or an array value.
    /// </summary>
    public interface ICCLUnitContainer
    {
        /// <summary>
        /// Gets the value at the access string, relative to this container ("Prop", "Struct.Prop",
        /// "Array[2]"; "[2]" inside an array), creating it when it is not allocated yet.
        /// </summary>
        IECPropertyValue this[string accessString] { get; }

        /// <summary>
        /// Removes a value held directly by this container, so that it is no longer allocated.
        /// </summary>
        void RemoveValue(IECPropertyValue value);
    }
}
