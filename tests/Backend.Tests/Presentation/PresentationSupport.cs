using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Presentation;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.Tests.Presentation
{
    /// <summary>
    /// Short forms of what the presentation tests do besides the calls they test: read and change
    /// instances of the sample repository through the persistence service, select display items,
    /// and read labels of node lists.
    /// </summary>
    public static class PresentationSupport
    {
        /// <summary>The sample repository's own schema.</summary>
        public static ICCFWork Schema(RepositoryConnection connection)
        {
            return PersistenceServiceFactory.GetService().LocateSchema(connection, "StandInRepository", 1, 0, SchemaMatchType.Latest);
        }

        /// <summary>The class of the sample repository's own schema.</summary>
        public static ICCLan Class(RepositoryConnection connection, string className)
        {
            return Schema(connection).GetClass(className);
        }

        /// <summary>A query of the instance of the id selecting all its values.</summary>
        public static ECQuery ById(RepositoryConnection connection, string className, string instanceId)
        {
            ECQuery query = QueryHelper.CreateQuery(Schema(connection), true, true, className);
            query.WhereClause.Add(new CCLInstanceIdExpression(new[] { instanceId }));
            return query;
        }

        /// <summary>Loads the instance of the id with all its values, or null.</summary>
        public static ICCLInstance Load(RepositoryConnection connection, string className, string instanceId)
        {
            using (QueryResults results = PersistenceServiceFactory.GetService().ExecuteQuery(connection, ById(connection, className, instanceId), new ECQuerySettings()))
            {
                return results.ElementsInAllPages.SingleOrDefault();
            }
        }

        /// <summary>Sets a property of a stored instance and commits the change.</summary>
        public static void SetValue(RepositoryConnection connection, string className, string instanceId, string propertyName, string value)
        {
            ICCLInstance instance = Load(connection, className, instanceId);
            ChangeSet changeSet = new ChangeSet();
            changeSet.Add(instance, ChangeSetElementState.Existing);
            instance.SetAsString(propertyName, value);
            PersistenceServiceFactory.GetService().CommitChangeSet(connection, changeSet);
        }

        /// <summary>A selection of the given items.</summary>
        public static IAUISelectionControl Select(params AUIDisplayItem[] items)
        {
            return new AUISelectionControlAdapter(items);
        }

        /// <summary>Extended parameters asking the tree for documents besides folders.</summary>
        public static IExtendedParameters ShowingDocuments()
        {
            IExtendedParameters parameters = ExtendedParameters.Create();
            PresentationOptions.SetShowNonContainerNodes(parameters, true);
            return parameters;
        }

        /// <summary>The labels of the nodes of all pages.</summary>
        public static List<string> Labels(PageableContainer<NavNode> nodes)
        {
            return nodes.ElementsInAllPages.Select(node => node.Label).ToList();
        }

        /// <summary>The node of the label among the nodes of all pages.</summary>
        public static NavNode Node(PageableContainer<NavNode> nodes, string label)
        {
            return nodes.ElementsInAllPages.Single(node => node.Label == label);
        }
    }
}
