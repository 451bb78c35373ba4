using System;
using System.Collections.Generic;
using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// A property of a <see cref="LightweightClass"/>. Its values are read and written through its
    /// lightweight type, which is handed the property data given here with every call, so one
    /// type can serve many properties.
    /// </summary>
    public class LightweightProperty : IECProperty
    {
        private readonly string m_name;
        private readonly IECLightweightType m_type;
        private readonly object m_propertyData;
        private ICCLan m_classDefinition;
        private string m_displayLabel;
        private bool m_isReadOnly;
        private readonly CustomAttributeCollection m_customAttributes = new CustomAttributeCollection();

        /// <summary>
        /// Creates a property. Throws <see cref="CCLObjException.InvalidECNameException"/> when
        /// the name is not a valid name.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="type">The lightweight type that reads and writes the values.</param>
        /// <param name="propertyData">Data handed to the type with every call; may be null.</param>
        public LightweightProperty(string name, IECLightweightType type, object propertyData)
        {
            if (!ECNameValidation.IsValidName(name))
            {
                throw ThrowingPolicy.Apply(new CCLObjException.InvalidECNameException(name));
            }
            if (type == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("type"));
            }

            m_name = name;
            m_type = type;
            m_propertyData = propertyData;
        }

        /// <summary>
        /// The data handed to the type with every read and write of a value.
        /// </summary>
        public object PropertyData
        {
            get { return m_propertyData; }
        }

        /// <summary>
        /// The name of the property.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The label shown to users; the name when no label is defined.
        /// </summary>
        public string DisplayLabel
        {
            get { return IsDisplayLabelDefined ? m_displayLabel : m_name; }
            set { m_displayLabel = value; }
        }

        /// <summary>
        /// Tells whether a display label was given.
        /// </summary>
        public bool IsDisplayLabelDefined
        {
            get { return !string.IsNullOrEmpty(m_displayLabel); }
        }

        /// <summary>
        /// The lightweight type of the property.
        /// </summary>
        public IECType Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// The class that defines the property; set when the property is added to a class.
        /// </summary>
        public ICCLan ClassDefinition
        {
            get { return m_classDefinition; }
            set { m_classDefinition = value; }
        }

        /// <summary>
        /// Tells whether values of the property cannot be changed.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_isReadOnly; }
            set { m_isReadOnly = value; }
        }

        #region Custom attributes

        /// <summary>
        /// Returns the custom attributes of the property.
        /// </summary>
        public ICCLInstance[] GetCustomAttributes()
        {
            return m_customAttributes.With(new ICCLInstance[0][]);
        }

        /// <summary>
        /// Returns the custom attribute of the class of the schema, or null.
        /// </summary>
        public ICCLInstance GetCustomAttributes(string schemaName, string className)
        {
            return CustomAttributeCollection.Find(m_customAttributes.Local, schemaName, className);
        }

        /// <summary>
        /// Attaches a custom attribute, replacing the one of the same class.
        /// </summary>
        public void SetCustomAttribute(ICCLInstance customAttribute)
        {
            m_customAttributes.Set(customAttribute);
        }

        /// <summary>
        /// Returns the custom attributes attached to the property.
        /// </summary>
        public IList<ICCLInstance> GetLocalCustomAttributes()
        {
            return m_customAttributes.Local;
        }

        #endregion

        /// <summary>
        /// Returns the name of the property.
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }
    }
}
