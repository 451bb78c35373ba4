using System.Collections.Generic;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// A container whose allocated property values can be enumerated.
    /// </summary>
    public interface IECNamedValueContainer : IEnumerable<IECPropertyValue>
    {
    }
}
