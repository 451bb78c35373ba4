namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>Defines the arithmetic operators that UpdatePropertyValueTrackedChangesOperation can apply </summary>
    public enum UpdatePropertyValueOperator
    {
        /// <summary>
        /// Declaration order gives Multiply the value 0. Reordering changes stored and serialized
        /// values.
        /// </summary>
        Multiply,
        Add,
        Subtract,
        Divide
    }
}
