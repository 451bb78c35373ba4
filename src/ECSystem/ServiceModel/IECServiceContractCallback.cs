using System.ServiceModel;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.ECSystem.ServiceModel
{
   /// <summary>
   /// The back-end service to front-end (i.e. client) callback service contract.
   /// </summary>
   public interface IECServiceContractCallback
   {
      /// <summary>
      /// One-way, so the service does not wait for a reply when it notifies a client that the host
      /// has closed.
      /// </summary>
      [OperationContract(IsOneWay = true)]
      void ServiceHostHasClosed();
   }
}
