using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace RENRALIO.EC.Presentation.View
{
    /// <summary>
    /// Describes a particular view of a class instance census.  An end result is that a structure comparable to a
    /// class View describes what data should be provided and how that data will be displayed. The structure should be
    /// suitable for processing into a UI and for manual authoring.  The auto or manual authoring aspects as well as the
    /// actual viewer rendering the data are outside of the scope of this class
    /// </summary>    
    [DataContract]
    public class ECView
    {
        /// <summary>
        /// Fields, not properties, are the data contract members, so renaming a field changes the
        /// serialized form.
        /// </summary>
        [DataMember]
        string m_id = "";
        [DataMember]
        string m_label = "";
        [DataMember]
        string m_description = "";
        [DataMember]
        string m_appliesTo = "";
        /// <summary>
        /// Not initialised: a new or deserialized view may have a null list until ContentGroups is
        /// set.
        /// </summary>
        [DataMember]
        List<ContentGroup> m_contentGroups;

        /// <summary>
        /// Creates an empty view.
        /// </summary>
        public ECView()
        {
        }

        /// <summary>
        /// Unique identifier for the View
        /// </summary>
        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        /// <summary>
        /// Display label
        /// </summary>
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }
        /// <summary>
        /// Description for the View
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        /// <summary>
        /// AppliesTo attribute - identifies a query expression representing the class (node set) to be viewed.
        /// This should be the Class to be show in the view
        /// AppliesTo= a queries the Id of Classes that appliesTo the view
        /// </summary>
        public string AppliesTo
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return m_appliesTo; }
            [System.Diagnostics.DebuggerStepThrough]
            set { m_appliesTo = value; }
        }
        /// <summary>
        /// Describes a field to be shown either in Tile view with layout hints.
        /// </summary>
        public List<ContentGroup> ContentGroups
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return m_contentGroups; }
            [System.Diagnostics.DebuggerStepThrough]
            set { m_contentGroups = value; }
        }
    }
}
