namespace RENRALIO.EC.Persistence.FileSystemResource
{
    using System;

    using RENRALIO.Collections;
    using RENRALIO.ECSystem;

    /// <summary>
    /// Represent the meta-data information about a resource file and its correspond data source.
    /// </summary>
    public class FileMetaData : IExtendable
    {
        /// <summary>
        /// Key of corresponding resource.
        /// </summary>
        private ECTypedKey m_key;

        /// <summary>
        /// Name of the provider which provide the resource.
        /// </summary>
        private string m_providerId;

        /// <summary>
        /// Name of the physical file, case insensetive.
        /// </summary>
        private string m_phsyicalFileName;

        /// <summary>
        /// Last modified time of the file when it was saved last time.
        /// </summary>
        private DateTime m_lastUpdateTimeAtSynchronization;

        /// <summary>
        /// Checksum of the file when it was saved last time.
        /// </summary>
        private string m_checksum;

        /// <summary>
        /// Name of the Hash algorithm which was used to calculate the checksum.
        /// </summary>
        private string m_hashName;

        /// <summary>
        /// Other data.
        /// </summary>
        private OptimizedDictionary<object> m_extendedData;



        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public FileMetaData()
        {
            // Default sync time is midnight of the next local day, e.g. created at 2000-01-01
            // 15:30 gives 2000-01-02 00:00. It is not a real sync time and is persisted unless
            // overwritten.
            DateTime now = DateTime.Now;
            // The new value has DateTimeKind.Unspecified, which ToUniversalTime treats as local
            // when saving.
            now = new DateTime(now.Year, now.Month, now.Day);

            this.m_lastUpdateTimeAtSynchronization = now.AddDays(1);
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
        public string PluginID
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
            get { return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData); }
        }

        /// <summary>
        /// returns the the object via wich you can read or remove extendable properties
        /// </summary>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            get { return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData); }
        }

        #endregion
        /// <summary>
        /// Name of the physical resource file, case insensetive.
        /// </summary>
        public string FileName
        {
            get
            {
                return m_phsyicalFileName;
            }
            set
            {
                m_phsyicalFileName = value;
            }
        }

        /// <summary>
        /// Last modified time of the file when it was saved last time.
        /// </summary>
        public DateTime LastUpdateTimeAtSynchronization
        {
            get
            {
                return m_lastUpdateTimeAtSynchronization;
            }
            set
            {
                m_lastUpdateTimeAtSynchronization = value;
            }
        }

        /// <summary>
        /// Checksum of the file when it was saved last time.
        /// </summary>
        public string Checksum
        {
            get
            {
                return m_checksum;
            }
            set
            {
                m_checksum = value;
            }
        }

        /// <summary>
        /// Name of the Hash algorithm which is used to calculate the checksum.
        /// </summary>
        public string HashName
        {
            get
            {
                return m_hashName;
            }
            set
            {
                m_hashName = value;
            }
        }
    }
}
