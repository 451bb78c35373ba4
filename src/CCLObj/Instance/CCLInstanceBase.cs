using System;
using System.Collections;
using System.Collections.Generic;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Base of <see cref="CCLInstance"/> and the lightweight instances: the id, the attached
    /// object, the extended data, the relationships and the change events of an instance. How the
    /// values are held and found is left to the derived instance.
    /// </summary>
    public abstract class CCLInstanceBase : ICCLInstance
    {
        #region Fields

        /// <summary>
        /// The characters that end a property name in an access string.
        /// </summary>
        internal static readonly char[] s_accessSeparators = new char[] { '.', '[' };

        private string m_instanceId;
        private object m_referenceObject;
        private OptimizedDictionary<object> m_extendedData;
        private CCLRelationshipInstanceCollection m_relationships;

        #endregion

        #region ICCLInstance

        /// <summary>
        /// Gets the class of the instance.
        /// </summary>
        public abstract ICCLan ClassDefinition { get; }

        /// <summary>
        /// Gets or sets the id of the instance.
        /// </summary>
        public string InstanceId
        {
            get { return m_instanceId; }
            set { m_instanceId = value; }
        }

        /// <summary>
        /// Gets whether the instance cannot be changed.
        /// </summary>
        public abstract bool IsReadOnly { get; }

        /// <summary>
        /// Gets or sets an object the caller attaches to the instance; it is neither cloned nor
        /// serialized.
        /// </summary>
        public object ReferenceObject
        {
            get { return m_referenceObject; }
            set { m_referenceObject = value; }
        }

        /// <summary>
        /// Gets the extended data of the instance for reading and removing.
        /// </summary>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            get { return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData); }
        }

        /// <summary>
        /// Gets the extended data of the instance for adding and setting.
        /// </summary>
        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            get { return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData); }
        }

        /// <summary>
        /// Gets the value at the access string ("Prop", "Struct.Prop", "Array[2]").
        /// </summary>
        public abstract IECPropertyValue this[string accessString] { get; }

        /// <summary>
        /// Gets the value at the access string when it is allocated.
        /// </summary>
        public abstract IECPropertyValue GetPropertyValue(string accessString);

        /// <summary>
        /// Looks up the value at the access string.
        /// </summary>
        public abstract IECPropertyValue FindPropertyValue(string accessString, bool createIfNotFound, bool throwIfNotFound, bool ignoreCase);

        /// <summary>
        /// Sets the value at the access string from its string form.
        /// </summary>
        public void SetAsString(string accessString, string value)
        {
            this[accessString].StringValue = value;
        }

        /// <summary>
        /// Forgets a value of the instance.
        /// </summary>
        public abstract void RemoveValue(IECPropertyValue value);

        /// <summary>
        /// Gets the relationships the instance takes part in.
        /// </summary>
        public ICCLRelationshipInstanceCollection GetRelationshipInstances()
        {
            if (m_relationships == null)
            {
                m_relationships = new CCLRelationshipInstanceCollection(this);
            }
            return m_relationships;
        }

        /// <summary>
        /// Raised when a value of the instance, or a member or element of one, changes.
        /// </summary>
        public event ECPropertyValueChangedHandler ECPropertyValueChanged;

        /// <summary>
        /// Raised when the number of elements of an array value of the instance changes.
        /// </summary>
        public event ECArrayCountChangedHandler ECArrayCountChanged;

        /// <summary>
        /// Enumerates the values of the instance.
        /// </summary>
        public abstract IEnumerator<IECPropertyValue> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the class name and the instance id, as "ClassName:InstanceId".
        /// </summary>
        public override string ToString()
        {
            return ClassDefinition.Name + ":" + m_instanceId;
        }

        #endregion

        #region Internal

        /// <summary>
        /// Gets or sets the dictionary holding the extended data; null while there is none.
        /// </summary>
        internal OptimizedDictionary<object> ExtendedDataDictionary
        {
            get { return m_extendedData; }
            set { m_extendedData = value; }
        }

        /// <summary>
        /// Gets the relationships of the instance; null while nobody asked for them.
        /// </summary>
        internal CCLRelationshipInstanceCollection AllocatedRelationships
        {
            get { return m_relationships; }
        }

        /// <summary>
        /// Raises <see cref="ECPropertyValueChanged"/> for a value of the instance.
        /// </summary>
        internal void OnPropertyValueChanged(IECPropertyValue value)
        {
            ECPropertyValueChangedHandler handler = ECPropertyValueChanged;
            if (handler != null)
            {
                handler(this, new ECPropertyValueChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Raises <see cref="ECArrayCountChanged"/> for an array value of the instance.
        /// </summary>
        internal void OnArrayCountChanged(IECArrayValue array)
        {
            ECArrayCountChangedHandler handler = ECArrayCountChanged;
            if (handler != null)
            {
                handler(this, new ECArrayCountChangedEventArgs(array));
            }
        }

        /// <summary>
        /// Finds a property of a class by name, with its base classes.
        /// </summary>
        internal static IECProperty FindProperty(ICCLan ccLan, string name, bool ignoreCase)
        {
            IECProperty property = ccLan[name];
            if (property != null || !ignoreCase)
            {
                return property;
            }

            IEnumerator properties = ccLan.GetEnumerator(true);
            while (properties.MoveNext())
            {
                property = (IECProperty)properties.Current;
                if (String.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives null for an access string that leads to no value, or throws when throwIfNotFound
        /// is set.
        /// </summary>
        /// <exception cref="CCLObjException.PropertyNotFound">when throwIfNotFound is set.</exception>
        internal static T NotFound<T>(string accessString, bool throwIfNotFound) where T : class
        {
            if (throwIfNotFound)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.PropertyNotFound(accessString));
            }
            return null;
        }

        #endregion
    }
}
