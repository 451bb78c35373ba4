namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Creates adhoc values: values presented as a property of an instance that are held elsewhere.
    /// </summary>
    public static class AdhocPropertyHelper
    {
        /// <summary>
        /// Creates a value that presents a struct value as the property of the name on the instance.
        /// </summary>
        /// <param name="instance">The instance the value is presented on.</param>
        /// <param name="propertyName">The name the value is presented under.</param>
        /// <param name="backingValue">The struct value presented.</param>
        /// <returns>The adhoc value.</returns>
        public static IECPropertyValue CreateAdhocValue(ICCLInstance instance, string propertyName, IECStructValue backingValue)
        {
            return new ECAdhocValue(instance, propertyName, backingValue);
        }
    }
}
