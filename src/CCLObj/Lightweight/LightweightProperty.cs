using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// A property of a <see cref="LightweightClass"/>. Its values are read and written through its
    /// lightweight type, which is handed the property data given here with every call, so one
    /// type can serve many properties. A lightweight class has no base classes, so the custom
    /// attributes of the property are its own.
    /// </summary>
    public class LightweightProperty : ECProperty
    {
        private readonly object m_propertyData;

        /// <summary>
        /// Creates a property. Throws <see cref="CCLObjException.InvalidECNameException"/> when
        /// the name is not a valid name.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="type">The lightweight type that reads and writes the values.</param>
        /// <param name="propertyData">Data handed to the type with every call; may be null.</param>
        public LightweightProperty(string name, IECLightweightType type, object propertyData)
            : base(name, type)
        {
            m_propertyData = propertyData;
        }

        /// <summary>
        /// The data handed to the type with every read and write of a value.
        /// </summary>
        public object PropertyData
        {
            get { return m_propertyData; }
        }
    }
}
