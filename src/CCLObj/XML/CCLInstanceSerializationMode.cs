namespace RENRALIO.CCLObj.XML
{
    /// <summary>
    /// How instances are written to XML. Without serialization behaviors in the extended
    /// parameters, an instance is written with its relationships and the instances they lead to.
    /// </summary>
    public enum CCLInstanceSerializationMode
    {
        /// <summary>Each instance is written on its own, without its relationships.</summary>
        None
    }
}
