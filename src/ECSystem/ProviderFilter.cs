using System.Collections.Generic;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// Limits the providers a service call uses to a set of plug-in IDs. A service finds the filter
    /// in the extended parameters of the call, stored as
    /// <c>NamedValueAccessor&lt;ProviderFilter, ProviderFilter&gt;</c>.
    /// </summary>
    [DataContract]
    public class ProviderFilter
    {
        /// <summary>
        /// The plug-in IDs of the visible providers.
        /// </summary>
        [DataMember]
        private List<string> m_visibleProviderIds;

        /// <summary>
        /// The kinds of providers the filter applies to; providers of other kinds stay visible.
        /// </summary>
        [DataMember]
        private ProviderTypes m_providerTypes;

        /// <summary>
        /// Creates a filter that applies to providers of every kind.
        /// </summary>
        /// <param name="visibleProviderIds">The plug-in IDs of the providers to keep.</param>
        public ProviderFilter(IEnumerable<string> visibleProviderIds)
            : this(visibleProviderIds, ProviderTypes.All)
        {
        }

        /// <summary>
        /// Creates a filter that applies to the given kinds of providers.
        /// </summary>
        /// <param name="visibleProviderIds">The plug-in IDs of the providers to keep.</param>
        /// <param name="providerTypes">The kinds of providers the filter applies to.</param>
        public ProviderFilter(IEnumerable<string> visibleProviderIds, ProviderTypes providerTypes)
        {
            if (visibleProviderIds == null)
            {
                throw ThrowingPolicy.Apply(new System.ArgumentNullException("visibleProviderIds"));
            }

            m_visibleProviderIds = new List<string>(visibleProviderIds);
            m_providerTypes = providerTypes;
        }

        /// <summary>
        /// Gets whether the provider with the given plug-in ID passes the filter.
        /// </summary>
        /// <param name="providerId">The plug-in ID.</param>
        public bool IsVisible(string providerId)
        {
            return m_visibleProviderIds.Contains(providerId);
        }

        /// <summary>
        /// Gets whether the provider with the given plug-in ID passes the filter when it is a
        /// provider of the given kind.
        /// </summary>
        /// <param name="providerId">The plug-in ID.</param>
        /// <param name="providerType">The kind of the provider.</param>
        public bool IsVisible(string providerId, ProviderTypes providerType)
        {
            return (m_providerTypes & providerType) == 0 || IsVisible(providerId);
        }

        /// <summary>
        /// Returns the plug-in IDs that pass the filter, in their given order.
        /// </summary>
        /// <param name="providerIds">The plug-in IDs.</param>
        public ICollection<string> Filter(ICollection<string> providerIds)
        {
            List<string> result = new List<string>(providerIds.Count);
            foreach (string providerId in providerIds)
            {
                if (IsVisible(providerId))
                {
                    result.Add(providerId);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the plug-in IDs that pass the filter as providers of the given kind, in their
        /// given order.
        /// </summary>
        /// <param name="providerIds">The plug-in IDs.</param>
        /// <param name="providerType">The kind of the providers.</param>
        public ICollection<string> Filter(ICollection<string> providerIds, ProviderTypes providerType)
        {
            List<string> result = new List<string>(providerIds.Count);
            foreach (string providerId in providerIds)
            {
                if (IsVisible(providerId, providerType))
                {
                    result.Add(providerId);
                }
            }
            return result;
        }
    }
}
