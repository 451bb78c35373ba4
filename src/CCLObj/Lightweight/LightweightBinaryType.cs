namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight binary type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightBinaryType : LightweightByRefPrimitiveType<byte[]>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightBinaryType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.BinaryType.Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }
    }
}
