// Stand-in for the maker's RENRALIO.GeometryNET library: DPoint3d (own code, written from its callers).
namespace RENRALIO.GeometryNET
{
    /// <summary>
    /// A point in three dimensions, the value of point properties. The code only passes it on.
    /// </summary>
    public struct DPoint3d
    {
    }
}
