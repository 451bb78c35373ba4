using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The type of a <see cref="LightweightProperty"/>: a primitive type
    /// (<see cref="LightweightPrimitiveType"/>), an array type (<see cref="LightweightArrayType"/>)
    /// or a struct (<see cref="LightweightClass"/>). It decides which kind of value a lightweight
    /// instance gives for the property.
    /// </summary>
    public interface IECLightweightType : IECType
    {
    }
}
