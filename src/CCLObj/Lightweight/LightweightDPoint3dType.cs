using RENRALIO.GeometryNET;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight 3D point type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightDPoint3dType : LightweightByRefPrimitiveType<DPoint3d>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightDPoint3dType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.PointType.Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }
    }
}
