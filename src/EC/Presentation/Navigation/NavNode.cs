using System;
using System.Runtime.Serialization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using System.Xml.Serialization;
using System.Diagnostics;
using RENRALIO.EC.AbstractUI;

namespace RENRALIO.EC.Presentation.Navigation
{
	/// <summary>
	/// NavNode objects represent elements in the element selection tree visible to the user.
	/// </summary>
	/// <remarks>
	/// The NavigationNode hierarchy is an abstraction that is provided to support the
	/// generic main-tree notion.  This abstraction in conjunction with the NavigationService
	/// allow the main-tree user interface logic to be implemented as an ADP.  The ADP as a
	/// graph could be comprised of RepositoryConnection nodes, HierarchyItem and CM Belong-to
	/// relationship nodes, and/or any other node in the hierarchy.  This flexibility is made 
	/// possible by the NavigationService.
	/// </remarks>
	[DataContract]
	public class NavNode : AUIDisplayItem
	{
        /// <summary>
        /// Empty rather than null, so the image fallback in the two getters below can apply to a
        /// node that only sets one image.
        /// </summary>
        private string m_collapsedImageID = "";
        private string m_expandedImageID = "";
        private bool m_selectable = true;
        /// <summary>
        /// Nodes start selectable, with an enabled checkbox and dragging allowed; each must be
        /// switched off per node.
        /// </summary>
        private bool m_isCheckBoxEnabled = true;

        /// <summary>
        /// This attribute affects only field-based serializers; the DataContract serializer goes by
        /// the DataMember on the Connection property instead.
        /// </summary>
        [NonSerialized]
        private RepositoryConnection m_connection;
        private bool m_hasChildren;
        /// <summary>
        /// Nullable so the checkbox can show a third, indeterminate state; new nodes start
        /// unchecked, not indeterminate.
        /// </summary>
        private bool? m_isChecked = false;
        private bool m_isEditable;
        private bool m_isCheckBoxVisible;
        private bool m_isDragEnabled = true;

        #region constructors

        public NavNode()
        {
        }

        public NavNode(ECTypedKey key)
        {
            Key = key;
        }

        public NavNode(string typeSystem, string classType, string id)
        {
            Key = new ECTypedKey(typeSystem, classType, id);
        }

        public NavNode(string typeSystem, string schemaName, string classType, string id)
        {
            Key = new ECTypedKey(typeSystem, schemaName, classType, id);
        }

        /// <summary>
        /// The key is built from the instance first, then the label and instance are set.
        /// </summary>
        public NavNode(ICCLInstance instance)
            :this(new ECTypedKey(instance))
		{
			Label = InstanceLabel.Get(instance);
			ICCLInstance = instance;
		}
        #endregion

        #region public properties
        [XmlIgnore]
        [DataMember]
        public RepositoryConnection Connection
        {
            [DebuggerStepThrough]
            get { return m_connection; }
            set { m_connection = value; }
        }

        [DataMember]
        public bool HasChildren
        {
            [DebuggerStepThrough]
            get { return m_hasChildren; }
            set { m_hasChildren = value; }
        }

        [DataMember]
        public string CollapsedImageID
        {
            // Falls back to the expanded image only when the collapsed one is empty and the
            // expanded one is not. With collapsed "" and expanded "open", both getters return
            // "open". A null on either side turns off the fallback and the raw field is returned.
            get
            {
                //if CollapsedImage is missing, fake it by returning the ExpandedImage
                if (m_collapsedImageID != null && m_expandedImageID != null && m_collapsedImageID.Length<1 && m_expandedImageID.Length>0)
                    return this.ExpandedImageID;
                return this.m_collapsedImageID;
            }
            set
            {
                this.m_collapsedImageID=value;
            }
        }

        [DataMember]
        public string ExpandedImageID
        {
            // Mirror of the collapsed fallback. The two conditions can never both hold, so these
            // getters never call each other in a loop.
            get
            {
                //if the ExpandedImage is missing, fake it by returning the CollapsedImage
                if (m_expandedImageID != null && m_collapsedImageID != null && m_expandedImageID.Length<1 && m_collapsedImageID.Length>0)
                    return this.CollapsedImageID;
                return m_expandedImageID;
            }
            set
            {
                m_expandedImageID = value;
            }
        }

        [DataMember]
        public bool Selectable
        {
            get { return m_selectable; }
            set { m_selectable = value; }
        }

        [DataMember]
        public bool? IsChecked
        {
            [DebuggerStepThrough]
            get { return m_isChecked; }
            set { m_isChecked = value; }
        }
        
        [DataMember]
        public bool IsEditable
        {
            [DebuggerStepThrough]
            get { return m_isEditable; }
            set { m_isEditable = value; }
        }

        [DataMember]
        public bool IsCheckBoxVisible
        {
            [DebuggerStepThrough]
            get { return m_isCheckBoxVisible; }
            set { m_isCheckBoxVisible = value; }
        }

        [DataMember]
        public bool IsCheckBoxEnabled
        {
            [DebuggerStepThrough]
            get { return m_isCheckBoxEnabled; }
            set { m_isCheckBoxEnabled = value; }
        }

        [DataMember]
        public bool IsDragEnabled
        {
            [DebuggerStepThrough]
            get { return m_isDragEnabled; }
            set { m_isDragEnabled = value; }
        }
        #endregion public properties

        #region others
        public override string ToString()
        {
            return "{NavNode: " + this.Key.ToString() + "}";
        }
        #endregion others
    }
}
