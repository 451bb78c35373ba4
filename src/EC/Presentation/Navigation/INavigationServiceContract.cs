using System;
using System.Collections.Generic;
using System.ServiceModel;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Serialization;

namespace RENRALIO.EC.Presentation.Navigation
{
   #region NavigationService inteface
   /// <summary>
   /// Defines the methods interface for the <see cref="NavigationServicePolicy">Navigation</see>
   /// service contract.
   /// </summary>
   [ServiceContract(Namespace = "http://RENRALIO.EC.Presentation",
      Name = "NavigationService", CallbackContract = typeof(IECServiceContractCallback))]
   [ServiceKnownType(typeof(DynamicType))]
   internal interface INavigationServiceContract : IECServiceContract<NavigationServicePolicy>
   {
      /// <summary>
      /// Gets the ECNavigationResults representing the roots of a navigation model associated with a
      /// session; the individual items contribute values for the required fields as given by the
      /// navigation model's active navigation presentation option.
      /// </summary>
      /// <param name="session"> The ECSession holding the connections and presentation options.</param>
      /// <param name="pageSize"> The number of elements to be prepared per page. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. See the remarks for recognized parameters of this method.</param>
      /// <returns> A pageable container of ECNavigationResults representing the roots of a navigation
      /// model defined by a session. </returns>
      /// <remarks>
      /// <para> <list type="bullet">
      /// <item>
      /// <term>NavigationService.IncludeRecentOnly</term>
      /// <description> Pass a Boolean value, indicating whether the set of returned root nodes should
      /// be restricted to only those objects and relationships considered recent; default is False. 
      /// Use of this value requires that the data source will override and implement
      /// <see cref="INavigationServiceHost.CanReturnRecentResults"/> issuing root results
      /// only of such objects. The property value is ignored when combined <see cref="IECSession.IsClient">
      /// Anonymous</see> sessions </description>
      /// </item>
      /// <item>
      /// <term>NavigationService.PresentationOption</term>
      /// <description> Pass a string indicating the presentation option to use instead of any presentation
      /// option activation settings. The active presentation option must be enabled and support navigation
      /// presentation, otherwise the NavNode results will reflect an empty view; default is the active
      /// presentation option. </description>
      /// </item>
      /// </list>
      /// </para>
      /// </remarks>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavigationResults GetRootNodes(ECSession session, int pageSize, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets an ECNavigationResults representing the children of the provided NavNode.
      /// </summary>
      /// <param name="connection"> The connection to the repository. </param>
      /// <param name="ecNavNode"> The parent whose children are sought. </param>
      /// <param name="pageSize"> The number of elements to be processed in each round trip to the
      /// repository.</param>
      /// <returns> A pageable container of ECNavigationResults representing the elements of Model that
      /// are children of ecNavNode, if any. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize);

      /// <summary>
      /// Published under the wire name GetChildrenEx because WCF operation names must be unique
      /// within the contract. It returns the children of the given node with the same paging as
      /// GetChildren. The extended parameters carry additional named values to the server. Renaming
      /// either operation breaks clients compiled against the existing names.
      /// </summary>
      [OperationContract(Name = "GetChildrenEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavigationResults GetChildren(RepositoryConnection connection,
         NavNode ecNavNode, int pageSize, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the parent of the provided ECNavigationResult.
      /// </summary>
      /// <param name="connection"> The connection to the repository. </param>
      /// <param name="ecNavNode"> The NavNode whose parent is sought; if the provided node is a parent
      /// node, then set it to null is required.</param>
      /// <returns> An NavNode instance representing the parent of the provided nav result, or
      /// <c>null</c> if the provided nav result is a root. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavNode GetParent(RepositoryConnection connection, NavNode ecNavNode,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the NavNode corresponding to the provided key.
      /// </summary>
      /// <param name="connection"> The connection to the repository. </param>
      /// <param name="key"> The ECTypedKey whose corresponding NavNode is sought. </param>
      /// <returns> An NavNode instance representing the root corresponding the the provided key, or
      /// <c>null</c> if no root exists for the provided key. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key);

      /// <summary>
      /// Wire name GetNodeFromKeyEx. This is the second of three GetNodeFromKey overloads, and each
      /// one needs its own operation Name for WCF to accept the contract. Like the shorter form, it
      /// returns null when no node corresponds to the key.
      /// </summary>
      [OperationContract(Name = "GetNodeFromKeyEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key, IExtendedParameters extendedParameters);

      /// <summary>
      /// Wire name GetNodeFromKeyByParentEx. This overload resolves the key relative to a given
      /// parent node instead of at the root level. The distinct Name is required because the C#
      /// overloads all share one method name, and WCF operation names must be unique.
      /// </summary>
      [OperationContract(Name = "GetNodeFromKeyByParentEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavNode GetNodeFromKey(RepositoryConnection connection, NavNode parent, ECTypedKey key,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the ECNavigationResult corresponding to the provided moniker.
      /// </summary>
      /// <param name="connection"> The connection to the repository. </param>
      /// <param name="moniker"> The moniker indicating the nav node whose corresponding NavNode is sought. </param>
      /// <returns> An NavNode instance representing the root corresponding the the provided moniker, or
      /// <c>null</c> if no result exists for the provided moniker. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker);

      /// <summary>
      /// Wire name GetNodeByMonikerEx, kept distinct from GetNodeByMoniker so that both can coexist
      /// in the WCF contract. It returns null when no node matches the moniker, just as the shorter
      /// overload does.
      /// </summary>
      [OperationContract(Name = "GetNodeByMonikerEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the moniker indicating the provided ECNavigationResult.
      /// </summary>
      /// <param name="connection"> The connection to the repository. </param>
      /// <param name="navNode"> The ECNavigationResult to get the moniker for. </param>
      /// <returns> An moniker if matching ECNavigationResult exists. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      string GetMonikerByNode(RepositoryConnection connection, NavNode navNode);

      /// <summary>
      /// Wire name GetMonikerByNodeEx, needed to separate it from GetMonikerByNode in the contract.
      /// Apart from the extended parameters passed to the server, its result has the same meaning
      /// as the shorter overload.
      /// </summary>
      [OperationContract(Name = "GetMonikerByNodeEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      string GetMonikerByNode(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters);

      /// <summary>
      /// Returns the display path for a node.
      /// </summary>
      /// <param name="connection"> The connection to the repository. </param>
      /// <param name="navNode"> The ECNavigationResult to get the path for. </param>
      /// <returns> The display path of the node. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      string GetDisplayPath(RepositoryConnection connection, NavNode navNode);

      /// <summary>
      /// Wire name GetDisplayPathEx, kept unique within the contract because WCF requires distinct
      /// operation names. It returns the display path of the node, taking the additional named
      /// parameters into account.
      /// </summary>
      [OperationContract(Name = "GetDisplayPathEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      string GetDisplayPath(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the collection of TreePrestationOptionsSchema.TreePresentationOption instances
      /// enabled for the specified tree view.
      /// </summary>
      /// <param name="connection"> The connection to the repository. </param>
      /// <returns> TreePresentationOptions enabled for the specified tree view. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection connection);

      /// <summary>
      /// Wire name GetTreePresentationOptionsInfoEx, needed because WCF does not allow two
      /// operations with the same name. It returns the same collection as
      /// GetTreePresentationOptionsInfo, with the extended parameters passed through to the server.
      /// </summary>
      [OperationContract(Name = "GetTreePresentationOptionsInfoEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection connection, IExtendedParameters extendedParameters);
   }
#endregion
}
