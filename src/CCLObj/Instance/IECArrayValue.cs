namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The value of an array property: a list of element values.
    /// </summary>
    public interface IECArrayValue : IECPropertyValue, ICCLUnitContainer
    {
        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the element at the index; the array grows with null elements to reach it.
        /// </summary>
        IECPropertyValue this[int index] { get; }

        /// <summary>
        /// Gets whether the number of elements cannot change.
        /// </summary>
        bool IsFixedSize { get; }

        /// <summary>
        /// Removes the element at the index.
        /// </summary>
        void RemoveAt(int index);

        /// <summary>
        /// Removes all elements.
        /// </summary>
        void Clear();
    }
}
