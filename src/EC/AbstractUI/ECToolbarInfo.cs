using System.Runtime.Serialization;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// This class represents the toolbar info
    /// </summary>
    [DataContract]
    [SerializeExtendedData]
    public class ECToolBarInfo
    {

        /// <summary>
        /// Private fields and the public properties are both DataMembers, so each value appears
        /// twice in the serialized form.
        /// </summary>
        [DataMember] private DockLocation m_dock;

        /// <summary>
        /// Defaults to false.
        /// </summary>
        [DataMember] private bool m_stretch;

        /// <summary>
        /// Defaults to false.
        /// </summary>
        [DataMember] private bool m_searchBar;

        /// <summary>
        /// Replaced by whatever the constructor receives, including null.
        /// </summary>
        [DataMember] private string m_providerName = string.Empty;

        /// <summary>
        /// Defaults to true when built through a constructor. DataContract deserialization skips
        /// initializers, so a missing member leaves this false.
        /// </summary>
        [DataMember] private bool m_visible = true;


        /// <summary>
        /// Initializes a new instance of the <see cref="ECToolBarInfo" /> class.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        public ECToolBarInfo(string providerName)
        {

            // Dock keeps its default enum value.
            this.m_providerName = providerName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ECToolBarInfo" /> class.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="dock">The dock.</param>
        public ECToolBarInfo(string providerName, DockLocation dock)
        {
            this.m_providerName = providerName;
            this.m_dock = dock;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ECToolBarInfo" /> class.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="dock">The dock.</param>
        /// <param name="visible">if set to <c>true</c> [visible].</param>
        public ECToolBarInfo(string providerName, DockLocation dock, bool visible)
        {
            this.m_providerName = providerName;
            this.m_dock = dock;
            // Only this overload can create the info hidden.
            this.m_visible = visible;
        }

        /// <summary>
        /// Gets or sets the name of the provider.
        /// </summary>
        /// <value>
        /// The name of the provider.
        /// </value>
        [DataMember]
        public string ProviderName
        {
            get { return m_providerName; }
            set { m_providerName = value; }
        }

        /// <summary>
        /// Gets or sets the dock.
        /// </summary>
        /// <value>
        /// The dock.
        /// </value>
        [DataMember]
        public DockLocation Dock
        {
            get { return m_dock; }
            set { m_dock = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ECToolBarInfo" /> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool Visible
        {
            // The private field is also a DataMember, so both names carry this value.
            get { return m_visible; }
            set { m_visible = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ECToolBarInfo" /> is stretch.
        /// </summary>
        /// <value>
        ///   <c>true</c> if stretch; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool Stretch
        {
            get { return m_stretch; }
            set { m_stretch = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ECToolBarInfo" /> to contain a Search bar.
        /// </summary>
        /// <value>
        ///   <c>true</c> if searchbar; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool SearchBar
        {
            get { return m_searchBar; }
            set { m_searchBar = value; }
        }
    }
}
