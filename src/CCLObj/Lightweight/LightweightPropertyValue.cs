using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// Base of the property values of a <see cref="LightweightInstance"/>: a value knows its
    /// instance, its property, its type, the container holding it and its access string. Only
    /// primitive values have a native value.
    /// </summary>
    public abstract class LightweightPropertyValue : ECPropertyValueBase
    {
        private readonly string m_accessString;

        /// <summary>
        /// Creates a value.
        /// </summary>
        /// <param name="instance">The lightweight instance the value belongs to.</param>
        /// <param name="property">The property of the value; for an array element, the array property.</param>
        /// <param name="type">The type of the value; for an array element, the element type.</param>
        /// <param name="container">The instance, struct value or array value holding the value.</param>
        /// <param name="accessString">The access string of the value from the instance.</param>
        internal LightweightPropertyValue(LightweightInstance instance, IECProperty property, IECType type,
                                          ICCLUnitContainer container, string accessString)
            : base(property, type, container, instance)
        {
            m_accessString = accessString;
        }

        /// <summary>
        /// Gets the lightweight instance the value belongs to.
        /// </summary>
        public LightweightInstance LWInstance
        {
            get { return (LightweightInstance)Instance; }
        }

        #region IECPropertyValue

        /// <summary>
        /// Gets the access string of the value from its instance.
        /// </summary>
        public override string AccessString
        {
            get { return m_accessString; }
        }

        #endregion

        /// <summary>
        /// Gets the data of the property handed to the lightweight types; null when the property
        /// is not a <see cref="LightweightProperty"/>.
        /// </summary>
        protected object PropertyData
        {
            get
            {
                LightweightProperty property = Property as LightweightProperty;
                return property == null ? null : property.PropertyData;
            }
        }
    }
}
