// Stand-in for the maker's RENRALIO.GeometryNET library: IGeometry of RENRALIO.GeometryNET.Common (own code, written from its callers).
namespace RENRALIO.GeometryNET.Common
{
    /// <summary>
    /// A geometry, the value of geometry properties. The code only passes it on.
    /// </summary>
    public interface IGeometry
    {
    }
}
