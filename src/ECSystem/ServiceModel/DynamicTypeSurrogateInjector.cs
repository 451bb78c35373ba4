using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using RENRALIO.Serialization;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Inserts the DynamicTypeSurrogate into the dataContractSerializerOperationBehavior for each of
    /// the methods in the service description definition
    /// </summary>
    [Obsolete("Deprecated: This class has been absorbed into the DynamicTypeSurrogate class.")]
    public static class DynamicTypeSurrogateInjector
    {
        /// <summary>
        /// This method is the real method used to insert the type surrogate into the service model
        /// </summary>
        /// <param name="contractDescription">definition of all of the services that we want to insert the dynamic type surrogate into</param>
        public static void SetSurrogateOnAllOperations(ContractDescription contractDescription)
        {
            // This is only a forwarder, and all behaviour lives in DynamicTypeSurrogate. The
            // Obsolete attribute makes remaining callers get a compiler warning.
            DynamicTypeSurrogate.SetSurrogateOnAllOperations(contractDescription);
        }
    }
}
