namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The value of a struct property, or a struct element of an array: it holds values for the
    /// properties of the struct class.
    /// </summary>
    public interface IECStructValue : IECPropertyValue, ICCLUnitContainer
    {
        /// <summary>
        /// Gets the position of the value in its array, or -1 when it is not an array element.
        /// </summary>
        int ArrayIndex { get; }
    }
}
