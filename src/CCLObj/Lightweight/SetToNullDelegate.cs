using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// Sets a lightweight property value to null.
    /// </summary>
    /// <param name="instanceData">The data adapted by the lightweight instance.</param>
    /// <param name="propertyData">The data of the lightweight property.</param>
    /// <param name="arrayIndex">The index of the value in its array, or 0 outside arrays.</param>
    /// <param name="propVal">The property value to clear.</param>
    public delegate void SetToNullDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);
}
