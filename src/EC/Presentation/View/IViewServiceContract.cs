using System.ServiceModel;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Serialization;

namespace RENRALIO.EC.Presentation.View
{
   #region ViewService interface

   /// <summary>
   /// Defines the methods interface for the <see cref="ViewServicePolicy">Presentation</see> service contract.
   /// </summary>
   [ServiceContract(Namespace = "http://RENRALIO.EC.Presentation",
      Name = "ViewService", CallbackContract = typeof(IECServiceContractCallback))]
   [ServiceKnownType(typeof(DynamicType))]
   internal interface IViewServiceContract : IECServiceContract<ViewServicePolicy>
   {
      /// <summary>
      /// Gets theECView representing an ECSession.
      /// </summary>
      /// <param name="session"> The ECSession. </param>
      /// <param name="requiredFields"> The required view fields; may be <c>null</c>. </param>
      /// <param name="preferredDisplayType">The view display type, used to disambiguate between two or
      /// more presentation options, or <c>null</c> of no such existing schema.</param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. </param>
      /// <returns> A view returning a concatenation of field values of the ECSession's <see cref="ECPresentationOption"/>
      /// for items of all of its connections (some may be inaccessible, in which case they are 
      /// represented as "&lt;value unavailable&gt;"), prefixed by the name of the connection. </returns>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ECView GetRootView(ECSession session, string[] requiredFields, string preferredDisplayType,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the ECView representing a selection.
      /// </summary>
      /// <param name="connection"> The RepositoryConnection whose active presentation option is to be
      /// used to compute the view. </param>
      /// <param name="selectionControl"> The ECSelection for which the view is sought; may not be <c>null</c>. </param>
      /// <param name="requiredFields"> The required view fields; may be <c>null</c>. </param>
      /// <param name="preferredDisplayType">The view display type, used to disambiguate between two or
      /// more presentation options, or <c>null</c> of no such existing schema.</param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. </param>
      /// <returns> A view consisting of all the selections. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ECView GetView(RepositoryConnection connection, IAUISelectionControl selectionControl, 
         string[] requiredFields, string preferredDisplayType, IExtendedParameters extendedParameters);
   }
   #endregion
}
