using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// Tells whether a lightweight instance or property value is read-only.
    /// </summary>
    /// <param name="instanceData">The data adapted by the lightweight instance.</param>
    /// <param name="propertyData">The data of the lightweight property, or null for an instance.</param>
    /// <param name="arrayIndex">The index of the value in its array, or 0 outside arrays.</param>
    /// <param name="propVal">The property value asked about, or null for an instance.</param>
    public delegate bool IsReadOnlyDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);
}
