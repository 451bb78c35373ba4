using System.Drawing;
using System.ServiceModel;
using RENRALIO.Collections;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Serialization;

namespace RENRALIO.EC.Presentation.Image
{
   #region ImageService interface

   /// <summary>
   /// Defines the methods interface for the <see cref="ImageServicePolicy">ImageService</see>
   /// service contract; endows resulting proxies with ICommunicationObject.
   /// </summary>
   [ServiceContract(Namespace = "http://RENRALIO.EC.Presentation",
      Name = "ImageService", CallbackContract = typeof(IECServiceContractCallback))]
   [ServiceKnownType(typeof(DynamicType))]
   internal interface IImageServiceContract : IECServiceContract<ImageServicePolicy>
   {
      /// <summary>
      /// Gets an ECImage having a format in accordance with the provided ImageKey;
      /// the RepositoryConnection provides the context for obtaining the bytes.
      /// </summary>
      /// <param name="connection"> The RepositoryConnection associated with the appropriately-derived
      /// RepositoryConnectionProvider intended to service the request. </param>
      /// <param name="imageKey"> The key specifying the desired ECImage. </param>
      /// <returns> The image bytes. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ECImage GetImage(RepositoryConnection connection, ImageKey imageKey);

      /// <summary>
      /// The wire name GetImageEx keeps this overload distinct from GetImage, because WCF contracts
      /// cannot expose two operations with the same name. The connection and image key mean the
      /// same as in the shorter overload. Extended parameters are passed through to the server as
      /// additional named values.
      /// </summary>
      [OperationContract(Name = "GetImageEx")]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ECImage GetImage(RepositoryConnection connection, ImageKey imageKey,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets a reference to an ECImage given the schema class name.
      /// </summary>
      /// <param name="connection"> The RepositoryConnection associated with the 
      /// connected repository. </param>
      /// <param name="schemaName"> The schema name. </param>
      /// <param name="className"> The class name. </param> 
      /// <param name="size"> The desired height and width of the resulting image; should the image not
      /// be available in the image cache, this returns a reference to a placeholder of the provided
      /// size. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. </param>
      /// <returns> A reference to the encapsulated image in the form of an ImageKey; <c>ImageKey.Null</c>
      /// represents a failure to obtain an image for the indicated class. </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ImageKey GetKeyFromClass(RepositoryConnection connection,
         string schemaName, string className, Size size, IExtendedParameters extendedParameters);
   }
   #endregion
}
