using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// A persistence provider of the tests, handed to private services only (it is no
    /// [ECExtension]). Its priority comes from its node in the ProviderPriorities section of ecom.config. A query
    /// gets one instance of the first search class per tag, in the given order, with the tag in
    /// its "Tag" property; the provider skips the result range offset and cuts to the maximum number
    /// of results only when it claims SupportsResultRangeOffset or SupportsMaxResults, and never sorts. Its policies claim the assertions it is given.
    /// </summary>
    public class TestPersistenceProvider : PersistenceProvider
    {
        private readonly string m_id;
        private readonly string[] m_supportedAssertions;

        public TestPersistenceProvider(string id, params string[] supportedAssertions)
        {
            m_id = id;
            m_supportedAssertions = supportedAssertions;
            Tags = new List<string>();
        }

        /// <summary>The tags of the instances a query returns.</summary>
        public List<string> Tags { get; private set; }

        /// <summary>The maximum number of results of the last query the provider ran.</summary>
        public int LastMaxResults { get; private set; }

        /// <summary>The result range offset of the last query the provider ran.</summary>
        public int LastResultRangeOffset { get; private set; }

        /// <summary>The number of change sets committed through the provider.</summary>
        public int Commits { get; private set; }

        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
        {
            return new ECPluginIdentifier(m_id, m_id, 1, 0);
        }

        public override string[] GetLocalCCLNames(RepositoryConnection connection)
        {
            return null;
        }

        public override ICCFWork GetSchema(RepositoryConnection connection, string schemaFullName)
        {
            return null;
        }

        public override QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query, ECQuerySettings querySettings)
        {
            LastMaxResults = query.MaxResults;
            LastResultRangeOffset = query.ResultRangeOffset;

            IEnumerable<string> tags = Tags;
            if (query.ResultRangeOffset > 0 && m_supportedAssertions.Contains(PersistenceServicePolicy.PolicyAssertionNames.SupportsResultRangeOffset))
            {
                tags = tags.Skip(query.ResultRangeOffset);
            }
            if (query.MaxResults >= 0 && m_supportedAssertions.Contains(PersistenceServicePolicy.PolicyAssertionNames.SupportsMaxResults))
            {
                tags = tags.Take(query.MaxResults);
            }
            List<ICCLInstance> instances = new List<ICCLInstance>();
            foreach (string tag in tags)
            {
                ICCLInstance instance = query.SearchClasses[0].Class.CreateInstance();
                instance.InstanceId = m_id + "-" + tag;
                instance.SetAsString("Tag", tag);
                instances.Add(instance);
            }
            return new QueryResults(connection, instances.Count, querySettings, new ListBasedRandomCursorDataSupplier<ICCLInstance>(instances), query);
        }

        public override void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, string comments, WriteModifiers writeModifiers,
            IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, BatchExecutionController<ICCLInstance> batchExecutionController,
            IExtendedParameters extendedParameters)
        {
            Commits++;
        }

        public override void ExecuteOperations(RepositoryConnection connection, PageableContainer<ICCLInstance> container, string comments,
            IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers,
            BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
        }

        public override void GetProviderPolicy(PersistenceServicePolicy policy, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
            Claim(policy, policyAssertions);
        }

        public override void GetRepositoryPolicy(PersistenceServicePolicy policy, RepositoryIdentifier repositoryIdentifier, ICollection<string> policyAssertions,
            IExtendedParameters extendedParameters)
        {
            Claim(policy, policyAssertions);
        }

        public override void GetRepositoryConnectionPolicy(PersistenceServicePolicy policy, RepositoryConnection repositoryConnection, ICollection<string> policyAssertions,
            IExtendedParameters extendedParameters)
        {
            Claim(policy, policyAssertions);
        }

        private void Claim(PersistenceServicePolicy policy, ICollection<string> policyAssertions)
        {
            foreach (string name in policyAssertions.Intersect(m_supportedAssertions))
            {
                policy.SetAssertionValue(name, new PolicyAssertion(true));
            }
        }
    }

    /// <summary>
    /// A provider type without a section of its own in ecom.config: its priority is read from the
    /// section of its base type.
    /// </summary>
    public class DerivedTestPersistenceProvider : TestPersistenceProvider
    {
        public DerivedTestPersistenceProvider(string id)
            : base(id)
        {
        }
    }
}
