namespace RENRALIO.EC.Persistence.FileSystemResource
{
    using RENRALIO.Collections;
    using RENRALIO.ECSystem;

    /// <summary>
    /// Represent the meta-data information about a resource folder and its correspond data source.
    /// </summary>
    public class FolderMetaData: IExtendable
    {
        /// <summary>
        /// Name of the resource folder.
        /// </summary>
        private string m_folderName;

        /// <summary>
        /// Key of corresponding resource.
        /// </summary>
        private ECTypedKey m_key;

        /// <summary>
        /// Name of the provider which provide the resource.
        /// </summary>
        private string m_providerId;

        /// <summary>
        /// Other data.
        /// </summary>
        private OptimizedDictionary<object> m_extendedData;


        /// <summary>
        /// Name of the physical resource folder, case insensetive.
        /// </summary>
        public string FolderName
        {
            get { return m_folderName; }
            set { m_folderName = value; }
        }

        /// <summary>
        /// Key of the resource.
        /// </summary>
        public ECTypedKey Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        /// <summary>
        /// Name of the data provider which provide the resource.
        /// </summary>
        public string ProviderId
        {
            get { return m_providerId; }
            set { m_providerId = value; }
        }
        #region IExtendable Members

        /// <summary>
        /// returns the object via wich you can add or set extendable properties
        /// </summary>
        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            // Passed by ref so the dictionary can be created on first write; until then the field
            // stays null.
            get { return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData); }
        }

        /// <summary>
        /// returns the the object via wich you can read or remove extendable properties
        /// </summary>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            // Passes the possibly null field; reading never allocates the dictionary.
            get { return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData); }
        }

        #endregion
    }
}
