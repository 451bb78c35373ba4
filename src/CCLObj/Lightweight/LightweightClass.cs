using System;
using System.Collections;
using System.Collections.Generic;
using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// A class without base classes whose instances adapt an arbitrary object, the instance data,
    /// to the instance model: the values of its <see cref="LightweightProperty"/> properties are
    /// read and written through their lightweight types, those of its other properties are held by
    /// the instance. A struct lightweight class is also the type of struct properties and of the
    /// elements of struct arrays.
    /// </summary>
    public class LightweightClass : ICCLan, IECLightweightType
    {
        private readonly string m_name;
        private readonly bool m_isStruct;
        private ICCFWork m_schema;
        private string m_displayLabel;
        private bool m_isCustomAttribute;
        private IsReadOnlyDelegate m_isReadOnlyDelegate;
        private readonly List<IECProperty> m_properties = new List<IECProperty>();
        private readonly CustomAttributeCollection m_customAttributes = new CustomAttributeCollection();

        #region Constructors

        /// <summary>
        /// Creates a class of instances. Throws <see cref="CCLObjException.InvalidECNameException"/>
        /// when the name is not a valid name.
        /// </summary>
        public LightweightClass(string name)
            : this(name, false)
        {
        }

        /// <summary>
        /// Creates a class, or a struct used as a property type. Throws
        /// <see cref="CCLObjException.InvalidECNameException"/> when the name is not a valid name.
        /// </summary>
        public LightweightClass(string name, bool isStruct)
        {
            if (!ECNameValidation.IsValidName(name))
            {
                throw ThrowingPolicy.Apply(new CCLObjException.InvalidECNameException(name));
            }

            m_name = name;
            m_isStruct = isStruct;
        }

        #endregion

        #region Description

        /// <summary>
        /// The name of the class.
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
        /// A lightweight class has no description: null.
        /// </summary>
        public string Description
        {
            get { return null; }
        }

        /// <summary>
        /// The schema that holds the class; set by <see cref="ICCFWork.AddClass"/>.
        /// </summary>
        public ICCFWork Schema
        {
            get { return m_schema; }
            set { m_schema = value; }
        }

        /// <summary>
        /// Tells whether the class is a struct.
        /// </summary>
        public bool IsStruct
        {
            get { return m_isStruct; }
        }

        /// <summary>
        /// Tells whether the instances of the class are custom attributes attached to schema
        /// metadata.
        /// </summary>
        public bool IsCustomAttribute
        {
            get { return m_isCustomAttribute; }
            set { m_isCustomAttribute = value; }
        }

        /// <summary>
        /// Tells whether an instance of the class is read-only, from its instance data (called with
        /// null property data and property value); null when the instances can always be changed.
        /// </summary>
        public IsReadOnlyDelegate IsReadOnlyDelegate
        {
            get { return m_isReadOnlyDelegate; }
            set { m_isReadOnlyDelegate = value; }
        }

        #endregion

        #region Base classes

        /// <summary>
        /// A lightweight class has no base classes: an empty list.
        /// </summary>
        public IEnumerable<ICCLan> BaseClasses
        {
            get { return new ICCLan[0]; }
        }

        /// <summary>
        /// Tells whether the class is the given class (the same name in the same schema).
        /// </summary>
        public bool Is(ICCLan ccLan)
        {
            return CCLanHelper.AreEqual(this, ccLan);
        }

        /// <summary>
        /// Returns false: there are no base classes to visit.
        /// </summary>
        public bool TraverseBaseClasses(Func<ICCLan, object, bool> visitor, bool recursive, object arg)
        {
            return false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the property of the given name, or null.
        /// </summary>
        public IECProperty this[string propertyName]
        {
            get { return m_properties.Find(delegate(IECProperty property) { return property.Name == propertyName; }); }
        }

        /// <summary>
        /// Adds a property: a <see cref="LightweightProperty"/>, whose values go through its type,
        /// or another property, whose values the instances hold. Its class definition becomes this
        /// class. The class must not have a property of that name already.
        /// </summary>
        public void Add(IECProperty property)
        {
            if (property == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("property"));
            }
            if (this[property.Name] != null)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException(
                    string.Format("Class '{0}' already has a property '{1}'.", m_name, property.Name)));
            }

            property.ClassDefinition = this;
            m_properties.Add(property);
        }

        /// <summary>
        /// Enumerates the properties in the order they were added.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_properties.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Enumerates the properties in the order they were added; there are no inherited ones.
        /// </summary>
        public IEnumerator GetEnumerator(bool includeBaseClasses)
        {
            return GetEnumerator();
        }

        #endregion

        #region Custom attributes

        /// <summary>
        /// Returns the custom attributes of the class.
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

        #endregion

        #region Instances

        /// <summary>
        /// Creates an instance with no instance data.
        /// </summary>
        public ICCLInstance CreateInstance()
        {
            return CreateInstance(null, null);
        }

        /// <summary>
        /// Creates an instance adapting the instance data.
        /// </summary>
        public ICCLInstance CreateInstance(object instanceData)
        {
            return CreateInstance(instanceData, null);
        }

        /// <summary>
        /// Creates an instance adapting the instance data, with a function that maps its property
        /// values to the values they stand for in the adapted data (see
        /// <see cref="LightweightInstance.GetHeavyweightPropertyValue"/>).
        /// </summary>
        public ICCLInstance CreateInstance(object instanceData, Func<IECPropertyValue, IECPropertyValue> heavyweightPropertyValueGetter)
        {
            return new LightweightInstance(this, instanceData, heavyweightPropertyValueGetter);
        }

        #endregion

        /// <summary>
        /// Returns the name of the class, qualified by the full name of its schema when it has
        /// one.
        /// </summary>
        public override string ToString()
        {
            return m_schema == null ? m_name : m_schema.FullName + ":" + m_name;
        }
    }
}
