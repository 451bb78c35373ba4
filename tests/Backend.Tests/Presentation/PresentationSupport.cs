using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Tests.Persistence;

namespace RENRALIO.Tests.Presentation
{
    /// <summary>
    /// Short forms of what the presentation tests do besides the calls they test: change
    /// instances of the sample repository through the persistence service, select display items,
    /// and read labels of node lists.
    /// </summary>
    public static class PresentationSupport
    {
        /// <summary>The class of the sample repository's own schema.</summary>
        public static ICCLan Class(RepositoryConnection connection, string className)
        {
            return RepositoryQueries.Schema(connection).GetClass(className);
        }

        /// <summary>Sets a property of a stored instance and commits the change.</summary>
        public static void SetValue(RepositoryConnection connection, string className, string instanceId, string propertyName, string value)
        {
            ICCLInstance instance = RepositoryQueries.Load(connection, className, instanceId);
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
