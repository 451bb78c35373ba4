namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Identifies an instance by its schema name, class name and instance id.
    /// </summary>
    public interface IECKey
    {
        /// <summary>
        /// Gets the name of the schema of the class.
        /// </summary>
        string CCLName { get; }

        /// <summary>
        /// Gets the name of the class.
        /// </summary>
        string ClassName { get; }

        /// <summary>
        /// Gets the id of the instance.
        /// </summary>
        string InstanceId { get; }
    }
}
