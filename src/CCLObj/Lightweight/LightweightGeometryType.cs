using RENRALIO.CCLObj.Schema;
using RENRALIO.GeometryNET.Common;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight geometry type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightGeometryType : LightweightTypedPrimitiveType<IGeometry>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightGeometryType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(((IECPrimitiveType)CCLObj.GeometryType.IGeometry).Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }
    }
}
