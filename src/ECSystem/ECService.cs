/*
 * Gathers providers, keyed by the ECPlugin ID each reports, behind one service and answers policy
 * questions by letting the chosen providers write into a shared policy object. Providers are held
 * three ways that must stay in step: a map from plugin ID to provider, a provider list in query
 * order, and a list of IDs at the same positions. Providers come from the extension directory or
 * from a constructor list, and can later be reordered or sorted by priority. Most policy queries
 * choose providers through an optional ProviderFilter in the extended parameters and ask each in
 * order. They then fill unset assertions from DefaultPolicy and turn enforcement off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using RENRALIO;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;
using RENRALIO.EC.Plugin;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;
using RENRALIO.ECSystem;



namespace RENRALIO.ECSystem
{
	/// <summary>
	/// TServicePolicy needs a public parameterless constructor because every policy query builds an
	/// empty result with new TServicePolicy() before providers fill it.
	/// </summary>
	public abstract class ECService<TServicePolicy, TProvider> : IRefreshOnExtensionRegistration
		where TServicePolicy : ECPolicy, new()
		where TProvider : ECProvider<TServicePolicy>
	{
		#region Constructors

		/// <summary>
		/// Registers the shared providers from the extension directory, then checks the default
		/// policy. DefaultPolicy is abstract and is read here, during base construction, so a
		/// derived class must be able to return it before its own constructor body has run. A null
		/// or incomplete default policy makes construction throw.
		/// </summary>
		public ECService()
		{
			PopulateProvidersFromExtensionDirectory();

			ValidateDefaultPolicy();
		}
		
		/// <summary>
		/// Adds each provider the extension directory reports for TProvider and skips plugin IDs
		/// already registered. It can therefore run again after new extensions arrive, and it only
		/// appends newcomers at the end of the current order. A null or empty result leaves the
		/// service unchanged. Identifiers are read with a null session, here and in AddProvider.
		/// </summary>
		protected void PopulateProvidersFromExtensionDirectory()
		{
			TProvider[] availableProviders = (TProvider[])ExtensionDirectory.GetSharedImplementationsOf(typeof(TProvider));

			if (availableProviders == null || availableProviders.Length == 0) 
			{
				return;
			}

			foreach (TProvider provider in availableProviders)
			{
				string pluginID = provider.GetECPluginIdentifier(null).ECPluginID;

				// This check keeps a repeated directory scan from reaching the duplicate-ID
				// exception in AddProvider.
				if (!m_providerMap.ContainsKey(pluginID))
				{
					this.AddProvider(provider);
				}
			}
		}

		// IRefreshOnExtensionRegistration's OnExtensionRegistered
		void IRefreshOnExtensionRegistration.OnExtensionRegistered()
		{
			// Rescans when a new extension is registered. Because the interface is implemented
			// explicitly, subclasses reach this through the protected OnExtensionRegistered below.
			PopulateProvidersFromExtensionDirectory();
		}

		/// <remarks>
		/// Sub classes should add a call to this to their own OnExtensionRegistered() methods.
		/// They must do it this way because the IRefreshOnExtensionRegistration interface is
		/// explicitly implemented, and we do not want to expose that interface in the public
		/// sub-classes of ECService
		/// </remarks>
		protected void OnExtensionRegistered()
		{
			((IRefreshOnExtensionRegistration)this).OnExtensionRegistered();
		}
		
		/// <summary>
		/// Registers the given providers in list order, so list position becomes query order until
		/// the providers are reordered or sorted. A null list throws, and two providers sharing an
		/// ECPlugin ID make AddProvider throw on the second. The extension directory is not
		/// consulted here.
		/// </summary>
		public ECService(IList<TProvider> providers)
		{
			if (providers == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("providers"));
			}
			
			foreach (TProvider provider in providers)
			{
				AddProvider(provider);
			}

			ValidateDefaultPolicy();
		}

		#endregion

		#region Provider Maintenance

		/// <summary>
		/// Registers one provider under the ECPluginID it reports and appends it to both ordered
		/// lists so their positions stay aligned. Null throws ArgumentNullException. An ID already
		/// in the map throws ArgumentException and leaves all three collections untouched, because
		/// the check runs before any of them changes.
		/// </summary>
		public void AddProvider(TProvider provider)
		{
			if (provider == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("provider"));
			}
			
			string pluginID = provider.GetECPluginIdentifier(null).ECPluginID;
			
			if (m_providerMap.ContainsKey(pluginID))
			{
				throw ThrowingPolicy.Apply(new ArgumentException(typeof(TProvider).Name + " ECService can not add the specified provider because another provider is already registered for the ECPlugin " + pluginID));
			}
			
			m_providerMap[pluginID] = provider;
			m_providersInOrder.Add(provider);
			m_providerIDsInOrder.Add(pluginID);
		}
		
		/// <summary>
		/// Replaces the query order with the order of the given identifiers, looking each one up by
		/// ECPluginID in the map. The count must equal the number of registered providers and every
		/// ID must be registered, or a ProgrammerException is thrown. Example: with a, b and c
		/// registered, passing identifiers for c, a, b makes later queries ask c first, then a,
		/// then b.
		/// </summary>
		public void ReorderProviders(ICollection<ECPluginIdentifier> providersInNewOrder)
		{
			if (providersInNewOrder == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("providersInNewOrder"));
			}
			
			if (providersInNewOrder.Count != m_providersInOrder.Count)
			{
				throw ThrowingPolicy.Apply(new ProgrammerException("The reordered list of providers must have the same number of elements as the original list.  Orignal: {0}, Reordered: {1}", m_providersInOrder.Count, providersInNewOrder.Count));
			}
			
			// Both lists are rebuilt together so that index i in each refers to the same provider,
			// which GetProvidersInOrder depends on.
			m_providersInOrder = new List<TProvider>(providersInNewOrder.Count);
			m_providerIDsInOrder = new List<string>(providersInNewOrder.Count);
			
			foreach (ECPluginIdentifier identifier in providersInNewOrder)
			{
				if (!m_providerMap.ContainsKey(identifier.ECPluginID))
				{
					throw ThrowingPolicy.Apply(new ProgrammerException("The reordered list must not contain providers not in the original list.  \nProvider not in original list: {0}", identifier.ECPluginID));
				}
				
				m_providersInOrder.Add(m_providerMap[identifier.ECPluginID]);
				m_providerIDsInOrder.Add(identifier.ECPluginID);
			}
		}
		
		/// <summary>
		/// Sorts the list of providers from the highest priority value to the lowest priority value.
		/// </summary>
		public void SortProvidersByPriority()
		{
			// Rebuilds the order from the map rather than from the current list, so any order set
			// earlier by ReorderProviders is discarded.
			m_providersInOrder = new List<TProvider>(m_providersInOrder.Count);
			m_providerIDsInOrder = new List<string>(m_providersInOrder.Count);
			foreach (string key in m_providerMap.Keys)
			{
				TProvider provider = default(TProvider);
				m_providerMap.TryGetValue(key, out provider);
				m_providersInOrder.Add(provider);
			}
			
			// The comparison is negated to sort in descending order: priorities a=1, b=5, c=3 give
			// the order b, c, a. List.Sort is not stable, so providers with equal priority may end
			// up in any relative order.
			m_providersInOrder.Sort(delegate(TProvider lhs, TProvider rhs)
			{
			    return -(lhs.Priority.CompareTo(rhs.Priority));
			});

            // The ID list is filled after sorting, from each provider's own identifier, so it
            // lines up index for index with the sorted provider list.
            foreach (TProvider provider in m_providersInOrder)
            {
                m_providerIDsInOrder.Add(provider.GetECPluginIdentifier(null).ECPluginID);
            }
		}
		
		/// <summary>
		/// Allows derived sub-classes to get a provider instance via its unique ECPluginID.
		/// The sub-classes can then do interesting things with it.
		/// </summary>
		/// <param name="pluginID"> The unique ECPluginID of the provider you want.  This is not expected to be
		/// in use by users of the ECService but rather by the ECService sub-class to provide its API.</param>
		/// <returns>The TProvider with the matching pluginID, or null if it does not exist</returns>
		protected internal TProvider GetProviderInstance(string pluginID)
		{
			// Null is rejected before the dictionary lookup, which would otherwise throw on a null
			// key. An unknown ID yields null instead of throwing, and callers decide what that
			// means.
			if (pluginID == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("pluginID"));
			}
			
			TProvider result = default(TProvider);
			m_providerMap.TryGetValue(pluginID, out result);
			return result;
		}
		
		/// <summary>
		/// Sub-class implementors can use this method to apply a filtering expression from "extendedParameters"
		/// against a full list of provider IDs, to produce a downsized list of provider IDs.
		/// </summary>
		/// <param name="extendedParameters"> The extendedParameters that the user has passed to the service API, possibly
		/// containing a filter expression.</param>
		/// <returns> The set of provider IDs after pruning off anything that got filtered out.</returns>
		protected internal ICollection<string> FilterProviderCollection(IExtendedParameters extendedParameters)
		{
			// With no extended parameters, or no ProviderFilter in them, the full ordered ID list
			// is returned as it is, so callers see every registered provider in query order.
			// Otherwise the filter decides which IDs remain.
			ProviderFilter filter = null;
			
			if (extendedParameters != null && NamedValueAccessor<ProviderFilter, ProviderFilter>.IsContainedIn(extendedParameters))
			{
				filter = NamedValueAccessor<ProviderFilter, ProviderFilter>.GetFrom(extendedParameters);
			}
			
			if (filter == null)
			{
				return m_providerIDsInOrder;
			}
			
			return filter.Filter(m_providerIDsInOrder);
		}
		
		/// <summary>
		/// Works like the overload above, but also hands the filter a ProviderTypes value so it can
		/// select by provider type.
		/// </summary>
		protected internal ICollection<string> FilterProviderCollection(ProviderTypes providerType, IExtendedParameters extendedParameters)
		{
			ProviderFilter filter = null;

			if (extendedParameters != null && NamedValueAccessor<ProviderFilter, ProviderFilter>.IsContainedIn(extendedParameters))
			{
				filter = NamedValueAccessor<ProviderFilter, ProviderFilter>.GetFrom(extendedParameters);
			}

			if (filter == null)
			{
				return m_providerIDsInOrder;
			}

			return filter.Filter(m_providerIDsInOrder, providerType);
		}
		
		/// <summary>
		/// Sub-class implementations can use this to get a list of provider instances
		/// </summary>
		/// <param name="extendedParameters"> Pass a filtering expression in the providerfilter member of this structure
		/// to limit the set of providers that this returns</param>
		/// <returns>The set of TProviders</returns>
		protected internal IEnumerable<TProvider> GetProvidersInOrder(IExtendedParameters extendedParameters)
		{
			
			// With no filter, the ordered provider list itself is returned. With a filter, IDs and
			// providers are paired by position: each index whose ID the filter shows yields the
			// provider at that index, and hidden ones become null and are dropped. Example: IDs a,
			// b, c with b hidden yield providers a and c. The filtered query runs lazily, each
			// time the result is enumerated.
			ProviderFilter filter = null;
			if (extendedParameters == null || !NamedValueAccessor<ProviderFilter, ProviderFilter>.TryGetFrom(extendedParameters, out filter))
			{
				return m_providersInOrder;
			}
			
			return m_providerIDsInOrder
				   .Select((providerId, index) => filter.IsVisible(providerId) ? m_providersInOrder[index] : default(TProvider))
				   .Where(provider => provider != null);
		
		}
		
		/// <summary>
		/// Type-aware form of the method above; the same pairing by position applies, with the
		/// ProviderTypes value passed to IsVisible.
		/// </summary>
		protected internal IEnumerable<TProvider> GetProvidersInOrder(ProviderTypes providerType, IExtendedParameters extendedParameters)
		{
			ProviderFilter filter = null;
			if (extendedParameters == null || !NamedValueAccessor<ProviderFilter, ProviderFilter>.TryGetFrom(extendedParameters, out filter))
			{
				return m_providersInOrder;
			}
			return m_providerIDsInOrder
				  .Select((providerId, index) => filter.IsVisible(providerId, providerType) ? m_providersInOrder[index] : default(TProvider))
				  .Where(provider => provider != null);
		}
		
		#endregion

		#region Policy

		/// <summary>
		/// Supplies the fallback for every assertion a provider leaves unset. It is read in the
		/// constructor and on every policy query, must not be null, and must hold a value for each
		/// assertion of TServicePolicy.
		/// </summary>
		public abstract TServicePolicy DefaultPolicy { get; }

		/// <remarks>
		///	Any policy values that are not set by the providers are taken from this.DefaultPolicy
		///	since this is a many-to-one service, the values must be set and the policy enforcement set
		/// to none.  Any generated exceptions will be reported by the individual provider and the user
		/// will be able to choose whether or not a failure of one provider's policy will cause them to
		/// not consider the value of another provider's policy value.
		/// </remarks>
		private void FillDefaultAssertionValues(ECPolicy policy, ICollection<string> assertions)
		{
			// Fills only those requested assertions that no provider set, and only when
			// DefaultPolicy has a value for them; values set by providers are never overwritten.
			// Example: X and Y are requested and a provider set X, so only Y is copied from
			// DefaultPolicy.
			ECPolicy servicePolicy = DefaultPolicy;
			if (servicePolicy == null)
			{
				throw ThrowingPolicy.Apply(new ProgrammerException("An ECServices default policy can not be null."));
			}
			
			// Enforcement is switched off on the merged result after the providers have run, so a
			// value a provider set here does not survive.
			policy.PolicyEnforcement = ECPolicyEnforcement.None;
			foreach (string assertion in assertions)
			{
				if (!policy.ContainsAssertionValue(assertion))
				{
					PolicyAssertion defaultAssertion;
					if (servicePolicy.TryGetAssertionValue(assertion, out defaultAssertion))
					{
						policy.SetAssertionValue(assertion, defaultAssertion);
					}
				}
			}
		}
		
		/// <summary>
		/// Checks at construction time that DefaultPolicy covers every assertion name
		/// TServicePolicy defines. It throws a ProgrammerException naming the service type and the
		/// first missing assertion. This is what lets FillDefaultAssertionValues complete a result
		/// requested with the full assertion list.
		/// </summary>
		private void ValidateDefaultPolicy()
		{
			ECPolicy defaultPolicy = DefaultPolicy;
			if (defaultPolicy == null)
			{
				throw ThrowingPolicy.Apply(new ProgrammerException("An ECService's default policy can not be null."));
			}
			
			foreach (string name in ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>())
			{
				if (!defaultPolicy.ContainsAssertionValue(name))
				{
					throw ThrowingPolicy.Apply(new ProgrammerException("The default policy for the service '" + this.GetType() + "' does not contain a value for assertion '" + name + "'"));
				}
			}
		}

		#endregion

		#region Provider Inquiry

		/// <summary>
		/// Builds a fresh list in the current query order, asking each provider for its identifier
		/// with the caller's session; no filter is applied.
		/// </summary>
		public virtual ICollection<ECPluginIdentifier> GetECPluginIdentifierCollection(ECSession session)
		{
			List<ECPluginIdentifier> identifiers = new List<ECPluginIdentifier>();
			
			foreach (TProvider provider in m_providersInOrder)
			{
				identifiers.Add(provider.GetECPluginIdentifier(session));
			}
			
			return identifiers;
		}

		public virtual bool IsProviderRegistered(string pluginID)
		{
			if (pluginID == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("pluginID"));
			}
			
			return m_providerMap.ContainsKey(pluginID);
		}
		
		/// <summary>
		/// Unlike GetProviderPolicy, an unregistered ID returns null here rather than throwing.
		/// </summary>
		public virtual ECPluginIdentifier GetECPluginIdentifier(ECSession session, string pluginID)
		{
			if (pluginID == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("pluginID"));
			}
			
			TProvider provider = GetProviderInstance(pluginID);
			if (provider == null)
			{
				return null;
			}
			
			return provider.GetECPluginIdentifier(session);
		}

		#endregion

		#region Policy Inquiry

		public virtual TServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters extendedParameters)
		{

			// Passing null as the params array makes the overload below use every assertion of
			// TServicePolicy.
			return GetProviderPolicy(pluginID, extendedParameters, null);

		}


		/// <summary>
		/// Asks only the named provider, ignoring any ProviderFilter, then fills gaps from
		/// DefaultPolicy. An unregistered ID throws ProviderNotFoundException. Naming specific
		/// assertions limits both the provider query and the default filling to those names.
		/// </summary>
		public virtual TServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{

			if (pluginID == null)

			{

				throw ThrowingPolicy.Apply(new ArgumentNullException("pluginID"));

			}


			TProvider provider = GetProviderInstance(pluginID);

			if (provider == null)

			{

				throw ThrowingPolicy.Apply(new ProviderNotFoundException(pluginID, "GetProviderPolicy failed because the specified pluginID is not registered with the service for " + typeof(TServicePolicy).Name));

			}


			// A new, empty policy is made on each call; the provider writes into it and it is
			// returned to the caller.
			TServicePolicy policy = new TServicePolicy();

			ICollection<string> assertions;

			if (policyAssertions == null)

			{

				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();

			}

			else

			{

				assertions = policyAssertions;

			}

			provider.GetProviderPolicy(policy, assertions, extendedParameters);

			FillDefaultAssertionValues(policy, assertions);

			return policy;

		}
		
		public virtual TServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters extendedParameters)
		{
			return GetRepositoryPolicy(repositoryIdentifier, extendedParameters, null);
		}
		/// <summary>
		/// Asks each provider the filter leaves, in query order, to write into one shared result,
		/// then fills assertions still unset from DefaultPolicy. With no filter, all registered
		/// providers take part. If the filter leaves none, the result holds only default values.
		/// </summary>
		public virtual TServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryIdentifier == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryIdentifier"));
			}
			
			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			TServicePolicy result = new TServicePolicy();
			
			ICollection<string> assertions;
			if (policyAssertions == null)
			{
				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();
			}
			else
			{
				assertions = policyAssertions;
			}
			
			foreach (string providerID in providerFilter)
			{
				GetProviderInstance(providerID).GetRepositoryPolicy(result, repositoryIdentifier, assertions, extendedParameters);
			}
			
			FillDefaultAssertionValues(result, assertions);
			return result;
		}
		
		public virtual TServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters)
		{
			return GetRepositoryConnectionPolicy(repositoryConnection, extendedParameters, null);
		}
		/// <summary>
		/// Uses the same merging scheme as GetRepositoryPolicy, keyed by an open connection instead
		/// of a repository identifier.
		/// </summary>
		public virtual TServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryConnection == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
			}
			
			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			TServicePolicy result = new TServicePolicy();
			
			ICollection<string> assertions;
			if (policyAssertions == null)
			{
				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();
			}
			else
			{
				assertions = policyAssertions;
			}
			
			foreach (string providerID in providerFilter)
			{
				GetProviderInstance(providerID).GetRepositoryConnectionPolicy(result, repositoryConnection, assertions, extendedParameters);
			}
			
			FillDefaultAssertionValues(result, assertions);
			return result;
		}
		
		public virtual TServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters extendedParameters)
		{
			return GetClassPolicy(repositoryConnection, ccLan, extendedParameters, null);
		}
		/// <summary>
		/// Uses the same merging scheme for one class; both the connection and the class must be
		/// non-null.
		/// </summary>
		public virtual TServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryConnection == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
			}
			if (ccLan == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("ccLan"));
			}
			
			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			TServicePolicy result = new TServicePolicy();
			
			ICollection<string> assertions;
			if (policyAssertions == null)
			{
				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();
			}
			else
			{
				assertions = policyAssertions;
			}
			
			foreach (string providerID in providerFilter)
			{
				GetProviderInstance(providerID).GetClassPolicy(result, repositoryConnection, ccLan, assertions, extendedParameters);
			}
			
			FillDefaultAssertionValues(result, assertions);
			return result;

		}
		
		
		public virtual IDictionary<ICCLan, TServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters)
		{
			return GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters, null);
		}
		/// <summary>
		/// Builds a separate result for each class, so one class's answers never mix with
		/// another's. The filter and assertion list are worked out once and shared across classes.
		/// Each provider is asked once per class, so three classes and two selected providers make
		/// six provider calls. A class given twice makes the dictionary Add throw on the second.
		/// </summary>
		public virtual IDictionary<ICCLan, TServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryConnection == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
			}
			if (ccLanes == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("ccLanes"));
			}

			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			IDictionary<ICCLan, TServicePolicy> results = new Dictionary<ICCLan, TServicePolicy>();
			
			ICollection<string> assertions;
			if (policyAssertions == null)
			{
				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();
			}
			else
			{
				assertions = policyAssertions;
			}
			
			foreach (ICCLan ccLan in ccLanes)
			{
				TServicePolicy result = new TServicePolicy();
				
				foreach (string providerID in providerFilter)
				{
					GetProviderInstance(providerID).GetClassPolicy(result, repositoryConnection, ccLan, assertions, extendedParameters);
				}
				
				FillDefaultAssertionValues(result, assertions);
				results.Add(new KeyValuePair<ICCLan, TServicePolicy>(ccLan, result));
			}
			return results;
		}
		
		
		
		
		public virtual TServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters extendedParameters)
		{
			return GetInstancePolicy(repositoryConnection, typedKey, extendedParameters, null);
		}
		/// <summary>
		/// Uses the same merging scheme for one instance identified by a typed key.
		/// </summary>
		public virtual TServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryConnection == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
			}
			if (typedKey == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("typedKey"));
			}

			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			TServicePolicy result = new TServicePolicy();
			
			ICollection<string> assertions;
			if (policyAssertions == null)
			{
				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();
			}
			else
			{
				assertions = policyAssertions;
			}
			
			foreach (string providerID in providerFilter)
			{
				GetProviderInstance(providerID).GetInstancePolicy(result, repositoryConnection, typedKey, assertions, extendedParameters);
			}
			
			FillDefaultAssertionValues(result, assertions);
			return result;
		}
		
		
		public virtual IDictionary<ECTypedKey, TServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters)
		{
			return GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters, null);
		}
		/// <summary>
		/// Gives one result per typed key, as in GetClassesPolicy: each key gets a fresh policy
		/// filled by each selected provider and then from defaults. A repeated key throws from the
		/// dictionary Add.
		/// </summary>
		public virtual IDictionary<ECTypedKey, TServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryConnection == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
			}
			if (typedKeys == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("typedKeys"));
			}

			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			IDictionary<ECTypedKey, TServicePolicy> results = new Dictionary<ECTypedKey, TServicePolicy>();
			
			ICollection<string> assertions;
			if (policyAssertions == null)
			{
				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();
			}
			else
			{
				assertions = policyAssertions;
			}
			
			foreach (ECTypedKey typedKey in typedKeys)
			{
				TServicePolicy result = new TServicePolicy();
				
				foreach (string providerID in providerFilter)
				{
					GetProviderInstance(providerID).GetInstancePolicy(result, repositoryConnection, typedKey, assertions, extendedParameters);
				}
				
				FillDefaultAssertionValues(result, assertions);
				results.Add(new KeyValuePair<ECTypedKey, TServicePolicy>(typedKey, result));
			}
			return results;
		}
		
		
		
		public virtual TServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters extendedParameters)
		{
			return GetInstancePolicy(repositoryConnection, instance, extendedParameters, null);
		}
		/// <summary>
		/// Works like the typed-key form but passes the instance object itself to each provider.
		/// </summary>
		public virtual TServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryConnection == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
			}
			if (instance == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
			}

			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			TServicePolicy result = new TServicePolicy();
			
			ICollection<string> assertions;
			if (policyAssertions == null)
			{
				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();
			}
			else
			{
				assertions = policyAssertions;
			}
			
			foreach (string providerID in providerFilter)
			{
				GetProviderInstance(providerID).GetInstancePolicy(result, repositoryConnection, instance, assertions, extendedParameters);
			}
			
			FillDefaultAssertionValues(result, assertions);
			return result;
		}
		
		
		
		
		public virtual IDictionary<ICCLInstance, TServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters)
		{
			return GetInstancesPolicy(repositoryConnection, instances, extendedParameters, null);
		}
		/// <summary>
		/// Gives one result per instance; an instance the dictionary sees as equal to an earlier
		/// one throws on Add.
		/// </summary>
		public virtual IDictionary<ICCLInstance, TServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryConnection == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
			}
			if (instances == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("instances"));
			}

			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			IDictionary<ICCLInstance, TServicePolicy> results = new Dictionary<ICCLInstance, TServicePolicy>();
			
			ICollection<string> assertions;
			if (policyAssertions == null)
			{
				assertions = ECPolicy.GetAllPolicyAssertionNames<TServicePolicy>();
			}
			else
			{
				assertions = policyAssertions;
			}
			
			foreach (ICCLInstance instance in instances)
			{
				TServicePolicy result = new TServicePolicy();
				
				foreach (string providerID in providerFilter)
				{
					GetProviderInstance(providerID).GetInstancePolicy(result, repositoryConnection, instance, assertions, extendedParameters);
				}
				
				FillDefaultAssertionValues(result, assertions);
				results.Add(new KeyValuePair<ICCLInstance, TServicePolicy>(instance, result));
			}
			return results;
		}
		
		#endregion
		
		
		

		/// <summary>
		/// Collects classes from each selected provider into one shared list in query order. This
		/// method does no de-duplication of its own, so the result holds whatever the providers
		/// append. Unlike in the policy queries, a null assertion list throws here instead of
		/// meaning all assertions.
		/// </summary>
		public virtual IEnumerable<ICCLan> GetClassesSupportingPolicyAssertions(RepositoryConnection repositoryConnection, ICollection<ICCFWork> schemas, IExtendedParameters extendedParameters, params string[] policyAssertions)
		{
			if (repositoryConnection == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
			}
			if (schemas == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("schemas"));
			}
			if (policyAssertions == null)
			{
				throw ThrowingPolicy.Apply(new ArgumentNullException("policyAssertions"));
			}

			ICollection<string> providerFilter = FilterProviderCollection(extendedParameters);
			List<ICCLan> result = new List<ICCLan>();
			foreach (string providerID in providerFilter)
			{
				GetProviderInstance(providerID).GetClassesSupportingPolicyAssertions(result, repositoryConnection, schemas, policyAssertions, extendedParameters);
			}
			return result;
		}



		/// <summary>
		/// Does nothing in this class; derived services may override it.
		/// </summary>
		public virtual void CloseChannel()
		{
		}

		 
		

		#region Members

		/// <summary>
		/// Maps plugin ID to provider and decides which providers count as registered; lookups and
		/// SortProvidersByPriority read from it.
		/// </summary>
		private Dictionary<string, TProvider> m_providerMap = new Dictionary<string, TProvider>();
		/// <summary>
		/// Holds the query order used by every call that reaches several providers;
		/// ReorderProviders and SortProvidersByPriority replace it wholesale.
		/// </summary>
		private List<TProvider> m_providersInOrder =new List<TProvider>();
		/// <summary>
		/// Holds plugin IDs at the same positions as m_providersInOrder; FilterProviderCollection
		/// hands this list to the filter.
		/// </summary>
		private List<string> m_providerIDsInOrder = new List<string>();

		#endregion
	}
}
