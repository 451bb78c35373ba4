using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// Tells whether a lightweight property value is null.
    /// </summary>
    /// <param name="instanceData">The data adapted by the lightweight instance.</param>
    /// <param name="propertyData">The data of the lightweight property.</param>
    /// <param name="arrayIndex">The index of the value in its array, or 0 outside arrays.</param>
    /// <param name="propVal">The property value asked about.</param>
    public delegate LWIsNullReturnValue IsNullDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);
}
