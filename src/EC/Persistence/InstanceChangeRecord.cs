using System.Collections.Generic;
using System.Globalization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Describes one change of an instance in a repository: the kind of change, the class and the
    /// id of the instance before the change and, where the listener asked for it, the instance
    /// after the change and the property values that changed.
    /// </summary>
    public class InstanceChangeRecord : IExtendable
    {
        #region Fields

        private ChangeSetElementState m_instanceChangeType;
        private ChangeSetElementState m_resourceChangeType = ChangeSetElementState.Existing;
        private ICCLan m_classOfInstance;
        private string m_instanceIdBeforeChange;
        private ICCLInstance m_instanceAfterChange;
        private ICCLInstance m_deletedInstance;
        private IList<PropertyValueDifference> m_propertyValueDifferences;
        private OptimizedDictionary<object> m_extendedData;

        #endregion

        #region Constructors

        /// <summary>
        /// Records a change that carries the instance after the change.
        /// </summary>
        /// <param name="instanceChangeType">The kind of change.</param>
        /// <param name="instanceIdBeforeChange">The id the instance had before the change.</param>
        /// <param name="instanceAfterChange">The instance after the change.</param>
        public InstanceChangeRecord(ChangeSetElementState instanceChangeType, string instanceIdBeforeChange, ICCLInstance instanceAfterChange)
            : this(instanceChangeType, instanceIdBeforeChange, instanceAfterChange, null)
        {
        }

        /// <summary>
        /// Records a change that carries the instance after the change and the property values that changed.
        /// </summary>
        /// <param name="instanceChangeType">The kind of change.</param>
        /// <param name="instanceIdBeforeChange">The id the instance had before the change.</param>
        /// <param name="instanceAfterChange">The instance after the change.</param>
        /// <param name="propertyValueDifferences">The changed property values, or null.</param>
        public InstanceChangeRecord(ChangeSetElementState instanceChangeType, string instanceIdBeforeChange, ICCLInstance instanceAfterChange, IList<PropertyValueDifference> propertyValueDifferences)
        {
            m_instanceChangeType = instanceChangeType;
            m_classOfInstance = instanceAfterChange.ClassDefinition;
            m_instanceIdBeforeChange = instanceIdBeforeChange;
            m_instanceAfterChange = instanceAfterChange;
            m_propertyValueDifferences = propertyValueDifferences;
        }

        /// <summary>
        /// Records a change by the class and the id of the instance only.
        /// </summary>
        /// <param name="instanceChangeType">The kind of change.</param>
        /// <param name="classOfInstance">The class of the changed instance.</param>
        /// <param name="instanceIdBeforeChange">The id the instance had before the change.</param>
        public InstanceChangeRecord(ChangeSetElementState instanceChangeType, ICCLan classOfInstance, string instanceIdBeforeChange)
            : this(instanceChangeType, classOfInstance, instanceIdBeforeChange, null)
        {
        }

        /// <summary>
        /// Records a change by the class and the id of the instance and the property values that changed.
        /// </summary>
        /// <param name="instanceChangeType">The kind of change.</param>
        /// <param name="classOfInstance">The class of the changed instance.</param>
        /// <param name="instanceIdBeforeChange">The id the instance had before the change.</param>
        /// <param name="propertyValueDifferences">The changed property values, or null.</param>
        public InstanceChangeRecord(ChangeSetElementState instanceChangeType, ICCLan classOfInstance, string instanceIdBeforeChange, IList<PropertyValueDifference> propertyValueDifferences)
        {
            m_instanceChangeType = instanceChangeType;
            m_classOfInstance = classOfInstance;
            m_instanceIdBeforeChange = instanceIdBeforeChange;
            m_propertyValueDifferences = propertyValueDifferences;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The kind of change of the instance.
        /// </summary>
        public ChangeSetElementState InstanceChangeType
        {
            get { return m_instanceChangeType; }
        }

        /// <summary>
        /// The kind of change of the instance's resource (its backing file or folder);
        /// <see cref="ChangeSetElementState.Existing"/> when the resource did not change.
        /// </summary>
        public ChangeSetElementState ResourceChangeType
        {
            get { return m_resourceChangeType; }
            set { m_resourceChangeType = value; }
        }

        /// <summary>
        /// The class of the changed instance.
        /// </summary>
        public ICCLan ClassOfInstance
        {
            get { return m_classOfInstance; }
        }

        /// <summary>
        /// The id the instance had before the change.
        /// </summary>
        public string InstanceIdBeforeChange
        {
            get { return m_instanceIdBeforeChange; }
        }

        /// <summary>
        /// The instance after the change, or null if the record was made by class and id only.
        /// </summary>
        public ICCLInstance InstanceAfterChange
        {
            get { return m_instanceAfterChange; }
        }

        /// <summary>
        /// The instance as it was when it was deleted, where the recorder kept it.
        /// </summary>
        public ICCLInstance DeletedInstance
        {
            get { return m_deletedInstance; }
            set { m_deletedInstance = value; }
        }

        /// <summary>
        /// The property values that changed, or null if the recorder gave none.
        /// </summary>
        public IList<PropertyValueDifference> PropertyValueDifferences
        {
            get { return m_propertyValueDifferences; }
        }

        /// <summary>
        /// Gets the accessor for adding and setting extended data values.
        /// </summary>
        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            get { return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData); }
        }

        /// <summary>
        /// Gets the accessor for reading and removing extended data values.
        /// </summary>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            get { return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData); }
        }

        #endregion

        /// <summary>
        /// Returns the kind of change, the schema and class names and the id before the change,
        /// for example "Modified Files:Document:12". Two records of the same change of the same
        /// instance give the same text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}:{2}:{3}",
                m_instanceChangeType,
                m_classOfInstance.Schema == null ? string.Empty : m_classOfInstance.Schema.Name,
                m_classOfInstance.Name,
                m_instanceIdBeforeChange);
        }
    }
}
