using System.Globalization;
using System.Xml;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Base of the property values of <see cref="CCLInstance"/>: a value knows its property, its
    /// type, the container holding it and the instance it belongs to.
    /// </summary>
    public abstract class ECPropertyValue : ECPropertyValueBase
    {
        #region Fields

        internal const string XmlElementValue = "Value";
        internal const string XmlElementItem = "Item";
        internal const string XmlAttributeName = "name";
        internal const string XmlAttributeIsNull = "isNull";

        #endregion

        /// <summary>
        /// Creates a value.
        /// </summary>
        /// <param name="property">The property of the value; for an array element, the array property.</param>
        /// <param name="type">The type of the value; for an array element, the element type.</param>
        /// <param name="container">The instance, struct value or array value holding the value.</param>
        /// <param name="instance">The instance the value belongs to.</param>
        protected ECPropertyValue(IECProperty property, IECType type, ICCLUnitContainer container, CCLInstance instance)
            : base(property, type, container, instance)
        {
        }

        /// <summary>
        /// Creates the value matching a type: an array value, a struct value or a primitive value.
        /// </summary>
        internal static ECPropertyValue Create(IECProperty property, IECType type, ICCLUnitContainer container, CCLInstance instance)
        {
            // Arrays are tested first: an array type may also present itself as a class.
            IECArrayType arrayType = type as IECArrayType;
            if (arrayType != null)
            {
                return new ECArrayValue(property, arrayType, container, instance);
            }

            ICCLan structClass = type as ICCLan;
            if (structClass != null)
            {
                return new ECStructValue(property, structClass, container, instance);
            }

            return new ECPrimitiveValue(property, type, container, instance);
        }

        #region IECPropertyValue

        /// <summary>
        /// Gets the access string of the value from its instance, for example "Prop",
        /// "Struct.Prop" or "Array[2]".
        /// </summary>
        public override string AccessString
        {
            get
            {
                ECArrayValue array = Container as ECArrayValue;
                if (array != null)
                {
                    return array.AccessString + "[" + array.IndexOf(this).ToString(CultureInfo.InvariantCulture) + "]";
                }

                IECPropertyValue structValue = Container as IECPropertyValue;
                if (structValue != null)
                {
                    return structValue.AccessString + "." + Property.Name;
                }

                return Property.Name;
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Gets the instance the value belongs to.
        /// </summary>
        internal CCLInstance OwningInstance
        {
            get { return (CCLInstance)Instance; }
        }

        /// <summary>
        /// Raises the property value changed event of the instance for this value.
        /// </summary>
        protected void OnChanged()
        {
            OwningInstance.OnPropertyValueChanged(this);
        }

        /// <summary>
        /// Copies the content of this value into a value of the same property, without raising
        /// events.
        /// </summary>
        internal abstract void CopyTo(ECPropertyValue target);

        /// <summary>
        /// Writes the attributes and content of the value inside its element.
        /// </summary>
        internal abstract void WriteContent(XmlWriter writer, IExtendedParameters parameters);

        /// <summary>
        /// Reads the content of the value from its element, consuming the element, without raising
        /// events.
        /// </summary>
        internal abstract void ReadContent(XmlReader reader, IExtendedParameters parameters);

        #endregion
    }
}
