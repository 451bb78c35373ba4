using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A property of a class, with its type, label, read-only flag and custom attributes. It
    /// inherits the custom attributes of the properties of the same name in the base classes of
    /// its class.
    /// </summary>
    public class ECProperty : IECProperty
    {
        private readonly string m_name;
        private readonly IECType m_type;
        private ICCLan m_classDefinition;
        private string m_displayLabel;
        private bool m_isReadOnly;
        private readonly CustomAttributeCollection m_customAttributes = new CustomAttributeCollection();

        /// <summary>
        /// Creates a property. Throws <see cref="CCLObjException.InvalidECNameException"/> when
        /// the name is not a valid name.
        /// </summary>
        public ECProperty(string name, IECType type)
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
        /// The type of the property.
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
        /// Returns the custom attributes of this property, then those of the properties of the
        /// same name in the base classes that are not overridden here.
        /// </summary>
        public ICCLInstance[] GetCustomAttributes()
        {
            List<ICCLInstance[]> inherited = new List<ICCLInstance[]>();
            if (m_classDefinition != null)
            {
                foreach (ICCLan baseClass in m_classDefinition.BaseClasses)
                {
                    IECProperty baseProperty = baseClass[m_name];
                    if (baseProperty != null && baseProperty != this)
                    {
                        inherited.Add(baseProperty.GetCustomAttributes());
                    }
                }
            }
            return m_customAttributes.With(inherited);
        }

        /// <summary>
        /// Returns the custom attribute of the class of the schema, own or inherited, or null.
        /// </summary>
        public ICCLInstance GetCustomAttributes(string schemaName, string className)
        {
            return CustomAttributeCollection.Find(GetCustomAttributes(), schemaName, className);
        }

        /// <summary>
        /// Attaches a custom attribute, replacing the one of the same class.
        /// </summary>
        public void SetCustomAttribute(ICCLInstance customAttribute)
        {
            m_customAttributes.Set(customAttribute);
        }

        /// <summary>
        /// Returns the custom attributes attached to this property itself.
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
