namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// A value presented as a property of an instance although it is held elsewhere: it stands for
    /// its backing struct value.
    /// </summary>
    public interface IECAdhocValue : IECPropertyValue
    {
        /// <summary>
        /// Gets the struct value the adhoc value stands for.
        /// </summary>
        IECStructValue BackingValue { get; }
    }
}
