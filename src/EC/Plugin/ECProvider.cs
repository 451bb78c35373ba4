using System;
using System.Collections.Generic;
using System.Globalization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;
using System.Xml;
using System.Xml.XPath;

namespace RENRALIO.EC.Plugin
{
    /// <summary>
    /// Base class for ECProviders
    /// </summary>
    public abstract class ECProvider<TServicePolicy> : IECProvider where TServicePolicy : ECPolicy, new()
    {
        #region Methods

        /// <summary>
        /// Returns this provider's identifier
        /// </summary>
        public abstract ECPluginIdentifier GetECPluginIdentifier(ECSession session);

        /// <summary>
        /// Provides a policy of how the provider behaves
        /// </summary>
        public virtual void GetProviderPolicy(TServicePolicy policy, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
        }
        
        /// <summary>
        /// Provides a policy of how the provider behaves in the context of a particular repository
        /// </summary>
        public virtual void GetRepositoryPolicy(TServicePolicy policy, RepositoryIdentifier repositoryIdentifier, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
        }

        /// <summary>
        /// Provides a policy of how the provider behaves in the context of a particular repository connection
        /// </summary>
        public virtual void GetRepositoryConnectionPolicy(TServicePolicy policy, RepositoryConnection repositoryConnection, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
        }

        /// <summary>
        /// Provides a policy of how the provider behaves in the context of a particular repository connection and CCLan
        /// </summary>
        public virtual void GetClassPolicy(TServicePolicy policy, RepositoryConnection repositoryConnection, ICCLan ccLan, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
        }
        
        /// <summary>
        /// Provides a policy of how the provider behaves in the context of a particular repository connection and instance type
        /// </summary>
        public virtual void GetInstancePolicy(TServicePolicy policy, RepositoryConnection repositoryConnection, ECTypedKey typedKey, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
        }

        /// <summary>
        /// Provides a policy of how the provider behaves in the context of a particular repository connection and instance
        /// </summary>
        public virtual void GetInstancePolicy(TServicePolicy policy, RepositoryConnection repositoryConnection, ICCLInstance instance, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
        }
        
        /// <summary>
        /// Required helper method to take ICCLSchemas and for all CCLan's that some policyAssertions, fills in a collection with ICCLans
        /// </summary>
        public virtual void GetClassesSupportingPolicyAssertions(ICollection<ICCLan> ccLanes, RepositoryConnection repositoryConnection, ICollection<ICCFWork> schemas, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
            // A class is added only when every requested assertion is present in its class policy.
            // An empty assertion list accepts every class.
            foreach (ICCFWork schema in schemas)
            {
                foreach (ICCLan ccLan in schema.GetClasses())
                {
                    // A new policy object is made for each class, so assertions from one class
                    // never leak into another.
                    TServicePolicy servicePolicy = new TServicePolicy();
                    GetClassPolicy(servicePolicy, repositoryConnection, ccLan, policyAssertions, extendedParameters);

                    bool supported = true;
                    foreach (string policyAssertion in policyAssertions)
                    {
                        if (false == servicePolicy.ContainsAssertionValue(policyAssertion))
                        {
                            supported = false;
                            break;
                        }
                        // Providers only add assertions they support. A present assertion marked
                        // unsupported is a provider error, not a filter result.
                        if (false == servicePolicy.GetAssertionValue(policyAssertion).Supported)
                        {
                            throw ThrowingPolicy.Apply(new ProgrammerException("Provider should not provide false policies. Policy is opt-in for providers, so only supported policies should be provided here."));
                        }
                    }
                    if (supported)
                    {
                        ccLanes.Add(ccLan);
                    }
                }
            }
        }

        /// <summary>
        /// Any instance of an "IECProvider" must implement this operation
        /// </summary>
        /// <param name="visitor">A visitor</param>
        public virtual void AcceptVisitor(IECProviderVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor, "visitor");

            visitor.CatchUnknown<TServicePolicy>(this);
        }

        #endregion // Methods

        /// <summary>
        /// Gets this IECProvider's priority. The default implementation uses configuration node settings.
        /// </summary>
        public int Priority
        {
            get
            {
                // The configured value is read once and then cached. Setting a value, including 0,
                // skips configuration from then on.
                if (false == m_priorityDefined)
                {
                    m_priority = this.GetConfiguredPriority();
                    m_priorityDefined = true;
                }
                return m_priority;
            }
            set
            {
                m_priority = value;
                m_priorityDefined = true;
            }
        }

        private int m_priority;
        private bool m_priorityDefined = false;

        /// <summary>
        /// Helper method that reads the priority from the configuration node settings.
        /// </summary>
        private int GetConfiguredPriority()
        {
            int priority = 0;
            // The identifier is requested with a null session, so subclasses must be able to
            // return it without one.
            string tagValue = GetECPluginIdentifier(null).ECPluginID;

            // The search walks from the concrete type toward its base types and uses the first
            // type that has a configuration node. A node without Parameters matching this plug-in
            // ID, a missing priority attribute, or a value that does not parse as an integer gives
            // 0, without looking further.
            for (Type type = this.GetType(); type != null; type = type.BaseType)
            {
                try
                {
                    XmlNode providerNode = ConfigurationRoot.Node.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "descendant::{0}", type.Name));
                    if (providerNode == null)
                    {
                        continue;
                    }
                    XmlNode parametersNode = providerNode.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "Parameters[@name = \"{0}\"]", tagValue));
                    if (parametersNode == null)
                    {
                        return 0;
                    }
                    XmlAttribute priorityAttribute = parametersNode.Attributes["priority"];
                    if (priorityAttribute == null)
                    {
                        return 0;
                    }
                    if (false == Int32.TryParse(priorityAttribute.Value, out priority))
                    {
                        return 0;
                    }
                }
                catch (XPathException)
                {
                    continue;
                }
                break;
            }
            
            // Reaching this line with no node found for any type gives 0.
            return priority;
        }
    }
}
