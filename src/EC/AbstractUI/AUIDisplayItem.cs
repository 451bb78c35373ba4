using System.Runtime.Serialization;
using System.Xml.Serialization;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// Abstract class implementing a display item
	/// </summary>
	[DataContract]
    [SerializeExtendedDataAttribute]
	public abstract class AUIDisplayItem: IExtendable
	{
		/// <summary>
		/// Initializes a new instance of the display item.
		/// </summary>
		protected AUIDisplayItem()
		{		
		}

        /// <summary>
        /// Gets or sets the key. The key uniquely identifies the displayed instance
        /// </summary>
        /// <value>The key.</value>
        [DataMember]
        public ECTypedKey Key
        {
            get 
            {
                return this.m_key;
            }
            set 
            {
                this.m_key = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the item to be displayed in AUI Presentations
        /// </summary>
        /// <value>The label.</value>
        [DataMember]
        public  string Label
		{
			get 
			{ 
                return this.m_label; 
			}
			set 
			{  
                this.m_label = value; 
			}
		}
        
        /// <summary>
        /// Gets or sets the descriptive info of this item to be displayed 
        /// in AUI Presentations
        /// </summary>
        /// <value>The description.</value>
        [DataMember]
        public string Description
        {
            get 
            { 
                return this.m_description; 
            }
            set 
            {  
                this.m_description = value; 
            }
        }

        /// <summary>
        /// Gets or sets the ICCL instance related with this Displayitem
        /// </summary>
        /// <value>The ICCL instance.</value>
        [XmlIgnore]
        [DataMember]
        public ICCLInstance ICCLInstance
        {
            get
            {
                return m_instance;
            }
            set
            {
                this.m_instance = value;
            }
        }
    
        #region Properties - IsFileBacked

        /// <summary>
        /// Gets or sets a value indicating whether this instance is file backed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is file backed; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsFileBacked
        {
            get
            {
                return this.m_isFileBacked;
            }
            set
            {
                this.m_isFileBacked = value;
            }
        }
        #endregion Properties - IsFileBacked

        /// <summary>
        /// Gets the Setter of the ExtendedData collection.
        /// </summary>
        /// <seealso cref="ExtendedData" />
        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            get
            {
                // The dictionary field is passed by reference, so the helper can create the
                // dictionary on first write.
                return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData);
            }
        }

        /// <summary>
        /// Gets the extended data being serialized
        /// </summary>
        /// <value>Collection of parameters</value>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            get 
            {
                // This read view gets the field by value, so it can be used while the dictionary
                // has not been created yet.
                return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData);
            }
        }

        private ECTypedKey m_key;
		/// <summary>
		/// Label and description start out as empty strings rather than null.
		/// </summary>
		private string m_label = string.Empty;
		private string m_description = string.Empty;
        private bool m_isFileBacked;
        private ICCLInstance m_instance;
        private OptimizedDictionary<object> m_extendedData;
	}
}
