namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// An object with a name and a display label.
    /// </summary>
    public interface IECNamed
    {
        /// <summary>
        /// The name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The label shown to users; the name when no label is defined.
        /// </summary>
        string DisplayLabel { get; set; }

        /// <summary>
        /// Tells whether a display label other than the name was given.
        /// </summary>
        bool IsDisplayLabelDefined { get; }
    }
}
