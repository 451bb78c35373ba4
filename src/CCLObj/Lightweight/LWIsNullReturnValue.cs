namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The answer of an <see cref="IsNullDelegate"/> about a lightweight property value.
    /// </summary>
    public enum LWIsNullReturnValue
    {
        /// <summary>
        /// The value is null.
        /// </summary>
        Null,

        /// <summary>
        /// The value is not null.
        /// </summary>
        NotNull,

        /// <summary>
        /// The data behind the value does not exist yet, but a value written to it will create
        /// that data, so the value is treated as not null.
        /// </summary>
        NotNullButProxied
    }
}
