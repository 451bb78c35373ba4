using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Serialization;

namespace RENRALIO.EC.Presentation.Content
{
   #region ContentService interface

   /// <summary>
   /// Defines the operations provided by service contract <see cref="ContentServicePolicy"/>.
   /// </summary>
   [ServiceContract(Namespace = "http://RENRALIO.EC.Presentation",
      Name = "ContentService", CallbackContract = typeof(IECServiceContractCallback))]
   [ServiceKnownType(typeof(DynamicType))]
   internal interface IContentServiceContract : IECServiceContract<ContentServicePolicy>
   {
      /// <summary>
      /// Returns the set of ECContent representing the roots of the set of contents
      /// associated with a session.
      /// </summary>
      /// <param name="session"> The ECSession holding the root ContentGroup used during content 
      /// construction. </param>
      /// <param name="contentGroup"> The contentGroup that views the content to be returned. The items
      /// as well as the element fields are computed according to the view type of the provided
      /// contentGroup; the element sequence is trimmed according to the group's filter string, and
      /// ordered according to the sort field specified in the composition.</param>
      /// <param name="pageSize"> The number of elements to be processed in each round trip to the
      /// repository.</param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. See the remarks for recognized parameters of this method.</param>
      /// <returns> A pageable container of ECContent items. </returns>
      /// <remarks>
      /// <para> <list type="bullet">
      /// <item>
      /// <term>NavigationService.IncludeRecentOnly</term>
      /// <description> Pass a Boolean value, indicating whether the set of returned root nodes should
      /// be restricted to only those objects and relationships considered recent; default is False. 
      /// Use of this value requires that the data source will override and implement
      /// <see cref="IContentServiceHost.CanReturnRecentResults"/> issuing results only of such objects.
      /// The property value is ignored when combined <see cref="IECSession.IsClient">Anonymous</see>
      /// sessions </description>
      /// </item>
      /// <item>
      /// <term>ContentService.PageCachingMode</term>
      /// <description> Pass a value from the <see cref="PageCachingMode"/> enumeration; default is
      /// CurrentPageOnly. This value is recognized by Client type <see cref="IECSession">sessions</see>
      /// only. Use of the value CurrentPageOnly can prove particularly useful when the data source is
      /// large and heterogeneous because caching the data in temporary table and sorting the content
      /// can be very time-consuming; however, the sort order of the individual pages should be expected
      /// to be inconsistent. </description>
      /// </item>
      /// </list>
      /// </para>
      /// </remarks>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ContentServicePageableContainer GetRootContents(ECSession session, ContentGroup contentGroup,
         int pageSize, IExtendedParameters extendedParameters);

      /// <summary>
      /// Overload of GetContents without extended parameters. WCF operation names must be unique
      /// within a contract, so the overload taking extended parameters is published under the name
      /// GetContentsEx. Removing or renaming either one breaks clients built against that operation
      /// name. The client parameter inspector is applied to the repository connection before the
      /// call is sent.
      /// </summary>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ContentServicePageableContainer GetContents(RepositoryConnection connection, ContentGroup contentGroup,
         IAUISelectionControl selectionControl, int pageSize);

      /// <summary>
      /// Published as GetContentsEx because WCF does not allow two operations with the same name in
      /// one contract. Changing this Name value breaks existing clients bound to the wire name. The
      /// selection control and page size have the same meaning as in the shorter overload. The
      /// extended parameters give room for additional named parameters without adding another
      /// contract method.
      /// </summary>
      [OperationContract(Name = "GetContentsEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ContentServicePageableContainer GetContents(RepositoryConnection connection, ContentGroup contentGroup,
         IAUISelectionControl selectionControl, int pageSize, IExtendedParameters extendedParameters);

      /// <summary>
      /// Commits the provided ContentServicePageableContainer.
      /// </summary>
      /// <param name="container"> The ContentServicePageableContainer to commit changes for. </param>
      /// <param name="comments"> The comments to be associated with the entire commit operation. </param>
      /// <param name="writeModifiers"> The write modifiers for the instances being written. </param>
      /// <param name="preCommitSequence"> The sequence of operations to be performed prior to committing
      /// the data. </param>
      /// <param name="postCommitSequence"> The sequence of operations to be performed subsequent to
      /// committing the data. </param>
      /// <param name="batchExecutionController"> The object controlling the execution of
      /// each batch submitted to the repository; <c>null</c> indicates that no delayed
      /// execution should be performed. </param>
      /// <param name="extendedParameters"> The possibly-empty collection of additional named parameters;
      /// this may only exist for future enhancements that do not require a new service contract method
      /// to be defined. </param>
      /// <remarks>
      /// <para> <list type="bullet">
      /// <item>
      /// <term>PersistenceService.HaltOnErrorStatus</term>
      /// <description> Pass a Boolean value, indicating whether the process of writing should halt; 
      /// default is False. </description>
      /// </item>
      /// <item>
      /// <term>PersistenceService.Report</term>
      /// <description> Pass a CCLInstance of CCL type RENRALIO.EC.PersistenceServiceResult (or derived)
      /// for the service to return an instance of this type, based on the template instance 
      /// passed in the argument, representing all errors that may have occurred in the course of 
      /// committing the changes; default is the empty instance, indicating no changes to the the 
      /// CCLType may be needed. </description> </item>
      /// </list>
      /// </para>
      /// </remarks>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      void CommitChanges(ContentServicePageableContainer container, string comments,
         WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence,
         BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters);
   }
   #endregion

   /// <summary>
   /// Defines the interface for adding the elements of a ContentGroup to a DataSet.
   /// </summary>
   public interface IElementToDatasetMapper
   {
      /// <summary>
      /// Adds one element of the content group to the supplied DataSet. The connection and content
      /// group give the context for mapping it. The caller owns the DataSet, and the method adds to
      /// it rather than returning a new one.
      /// </summary>
      void AddElementToDataset(RepositoryConnection connection, ContentGroup contentGroup, object element, DataSet dataSet);
   }
}
