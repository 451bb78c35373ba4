using System;
using System.Xml;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.Serialization;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The value of a primitive property, or a primitive element of an array. It holds an object
    /// of the native type of its primitive type; values of other types and strings are converted
    /// through that type.
    /// </summary>
    public class ECPrimitiveValue : ECPropertyValue
    {
        private object m_value;

        /// <summary>
        /// Creates a null value.
        /// </summary>
        internal ECPrimitiveValue(IECProperty property, IECType type, ICCLUnitContainer container, CCLInstance instance)
            : base(property, type, container, instance)
        {
        }

        /// <summary>
        /// Gets whether the value is null.
        /// </summary>
        public override bool IsNull
        {
            get { return m_value == null; }
        }

        /// <summary>
        /// Gets or sets the value as an object of the native type of its primitive type; a value of
        /// another type is converted. Setting null sets the value to null.
        /// </summary>
        public override object NativeValue
        {
            get { return m_value; }
            set
            {
                Assign((value == null) ? null : ECValueConverter.ToNative(value, NativeType));
            }
        }

        /// <summary>
        /// Gets or sets the value in its string form (invariant culture). Setting null sets the
        /// value to null.
        /// </summary>
        public override string StringValue
        {
            get { return ECValueConverter.ToString(m_value); }
            set
            {
                Assign((value == null) ? null : ECValueConverter.FromString(value, NativeType));
            }
        }

        /// <summary>
        /// Sets the value to null.
        /// </summary>
        public override void SetToNull()
        {
            Assign(null);
        }

        /// <summary>
        /// Gets the native CLR type of the primitive type, or null when the type is not primitive.
        /// </summary>
        private Type NativeType
        {
            get
            {
                IECPrimitiveType primitiveType = Type as IECPrimitiveType;
                return (primitiveType == null) ? null : primitiveType.NativeCLRType;
            }
        }

        /// <summary>
        /// Stores a new value and reports the change when it differs from the old one.
        /// </summary>
        private void Assign(object value)
        {
            if (Equals(m_value, value))
            {
                return;
            }

            m_value = value;
            OnChanged();
        }

        internal override void CopyTo(ECPropertyValue target)
        {
            ((ECPrimitiveValue)target).m_value = m_value;
        }

        /// <summary>
        /// Writes the string form of the value as text, or, for a type without one, the value
        /// itself through DynamicXmlSerializer; a null value is marked by an attribute.
        /// </summary>
        internal override void WriteContent(XmlWriter writer, IExtendedParameters parameters)
        {
            if (m_value == null)
            {
                writer.WriteAttributeString(XmlAttributeIsNull, "true");
            }
            else if (ECValueConverter.HasStringForm(NativeType ?? m_value.GetType()))
            {
                writer.WriteString(ECValueConverter.ToString(m_value));
            }
            else
            {
                DynamicXmlSerializer.Serialize(writer, parameters, m_value);
            }
        }

        internal override void ReadContent(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader.GetAttribute(XmlAttributeIsNull) != null)
            {
                m_value = null;
                reader.Skip();
                return;
            }

            if (reader.IsEmptyElement)
            {
                m_value = ECValueConverter.FromString(String.Empty, NativeType);
                reader.Skip();
                return;
            }

            // The text is read as it stands, whitespace included; whitespace in front of a nested
            // element is indentation and is dropped.
            reader.ReadStartElement();
            string text = (reader.NodeType == XmlNodeType.Element) ? String.Empty : reader.ReadContentAsString();
            if (reader.NodeType == XmlNodeType.Element)
            {
                m_value = DynamicXmlSerializer.Deserialize(reader, parameters);
                reader.MoveToContent();
            }
            else
            {
                m_value = ECValueConverter.FromString(text, NativeType);
            }

            reader.ReadEndElement();
        }
    }
}
