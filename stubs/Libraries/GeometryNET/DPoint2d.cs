// Stand-in for the maker's RENRALIO.GeometryNET library: DPoint2d (own code, written from its callers).
namespace RENRALIO.GeometryNET
{
    /// <summary>
    /// A point in two dimensions, the value of 2D point properties. The code only passes it on.
    /// </summary>
    public struct DPoint2d
    {
    }
}
