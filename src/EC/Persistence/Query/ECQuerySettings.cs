namespace RENRALIO.EC.Persistence.Query
{
    using System.Runtime.Serialization;

    using RENRALIO.Collections;

    /// <summary>
    /// How a query is to be executed: the paging of its results, what is loaded with the
    /// instances, and the extended parameters for the service and its providers.
    /// </summary>
    [DataContract]
    public class ECQuerySettings : IReadOnlyQuerySettings
    {
        /// <summary>
        /// -1 means no paging: all results are fetched at once.
        /// </summary>
        [DataMember]
        private int m_pageSize = -1;

        [DataMember]
        private PagingMode m_pagingMode = PagingMode.ForwardOnly;

        /// <summary>
        /// -1 keeps every page read, as the containers do by default.
        /// </summary>
        [DataMember]
        private int m_cachedPageCount = -1;

        [DataMember]
        private bool m_noCount;

        [DataMember]
        private LoadModifiers m_loadModifiers = LoadModifiers.None;

        [DataMember]
        private IExtendedParameters m_extendedParameters;

        /// <summary>
        /// Settings for unpaged results with nothing extra loaded.
        /// </summary>
        public ECQuerySettings()
        {
        }

        /// <summary>
        /// Settings for unpaged results that load what the modifiers ask for.
        /// </summary>
        /// <param name="loadModifiers">What is loaded with the instances.</param>
        public ECQuerySettings(LoadModifiers loadModifiers)
        {
            m_loadModifiers = loadModifiers;
        }

        /// <summary>
        /// Settings with a page size, load modifiers and extended parameters.
        /// </summary>
        /// <param name="pageSize">The number of instances per page; -1 for no paging.</param>
        /// <param name="loadModifiers">What is loaded with the instances.</param>
        /// <param name="extendedParameters">Extended parameters for the service and its providers; may be null.</param>
        public ECQuerySettings(int pageSize, LoadModifiers loadModifiers, IExtendedParameters extendedParameters)
        {
            m_pageSize = pageSize;
            m_loadModifiers = loadModifiers;
            m_extendedParameters = extendedParameters;
        }

        /// <summary>
        /// Gets or sets the number of instances per page; -1 means no paging.
        /// </summary>
        public int PageSize
        {
            get { return m_pageSize; }
            set { m_pageSize = value; }
        }

        /// <summary>
        /// Gets whether the results can only be paged forward or also backward.
        /// </summary>
        public PagingMode PagingMode
        {
            get { return m_pagingMode; }
        }

        /// <summary>
        /// Gets the number of pages of the results kept in memory at once.
        /// </summary>
        public int CachedPageCount
        {
            get { return m_cachedPageCount; }
        }

        /// <summary>
        /// Gets whether the results are returned without counting them first.
        /// </summary>
        public bool NoCount
        {
            get { return m_noCount; }
        }

        /// <summary>
        /// Gets what is loaded with the instances.
        /// </summary>
        public LoadModifiers LoadModifiers
        {
            get { return m_loadModifiers; }
        }

        /// <summary>
        /// Gets or sets the extended parameters for the service and its providers; may be null.
        /// </summary>
        public IExtendedParameters ExtendedParameters
        {
            get { return m_extendedParameters; }
            set { m_extendedParameters = value; }
        }
    }
}
