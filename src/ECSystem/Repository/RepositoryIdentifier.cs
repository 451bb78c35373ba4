using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// Identifies a repository: the plug-in that serves it and its location, a string whose
    /// meaning is up to that plug-in.
    /// </summary>
    [DataContract]
    public class RepositoryIdentifier
    {
        /// <summary>
        /// Creates a repository identifier.
        /// </summary>
        /// <param name="ecPluginID">The ID of the plug-in that serves the repository.</param>
        /// <param name="location">The location of the repository.</param>
        /// <param name="displayLabel">The label shown for the repository, or null to show its location.</param>
        /// <param name="description">A description of the repository, or null.</param>
        /// <param name="imageMoniker">The moniker of the image shown for the repository, or null.</param>
        public RepositoryIdentifier(string ecPluginID, string location, string displayLabel, string description, string imageMoniker)
        {
            m_ecPluginID = ecPluginID;
            m_location = location;
            m_displayLabel = displayLabel;
            m_description = description;
            m_imageMoniker = imageMoniker;
        }

        /// <summary>
        /// Gets the ID of the plug-in that serves the repository.
        /// </summary>
        public string ECPluginID
        {
            get { return m_ecPluginID; }
        }

        /// <summary>
        /// Gets the location of the repository.
        /// </summary>
        public string Location
        {
            get { return m_location; }
        }

        /// <summary>
        /// Gets the label shown for the repository: the given label, or else the location.
        /// </summary>
        public string DisplayLabel
        {
            get { return m_displayLabel ?? m_location; }
        }

        /// <summary>
        /// Gets the description of the repository, or null.
        /// </summary>
        public string Description
        {
            get { return m_description; }
        }

        /// <summary>
        /// Gets the moniker of the image shown for the repository, or null.
        /// </summary>
        public string ImageMoniker
        {
            get { return m_imageMoniker; }
        }

        /// <summary>
        /// Returns the plug-in ID and the location.
        /// </summary>
        public override string ToString()
        {
            return m_ecPluginID + ":" + m_location;
        }

        [DataMember]
        private string m_ecPluginID;

        [DataMember]
        private string m_location;

        [DataMember]
        private string m_displayLabel;

        [DataMember]
        private string m_description;

        [DataMember]
        private string m_imageMoniker;
    }
}
