namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// How strongly the instances of a relationship depend on each other.
    /// </summary>
    public enum StrengthType
    {
        /// <summary>
        /// The instances refer to each other and live independently.
        /// </summary>
        Referencing,

        /// <summary>
        /// The instance at the strength end holds the other one; the held instance lives as long
        /// as some instance holds it.
        /// </summary>
        Holding,

        /// <summary>
        /// The instance at the strength end owns the other one exclusively.
        /// </summary>
        Embedding,
    }
}
