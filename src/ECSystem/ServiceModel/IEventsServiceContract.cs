/*
 * Duplex contract that lets a client subscribe to or unsubscribe from events, which the server
 * delivers through the one-way IEventHookTriggerCallback.
 */
using System.ServiceModel;
using RENRALIO.Serialization;

namespace RENRALIO.ECSystem.ServiceModel
{
    [ServiceContract(Namespace = "http://RENRALIO.ECSystem.ServiceModel", Name = "EventsManager",
        CallbackContract = typeof(IEventHookTriggerCallback))]     
    [ServiceKnownType(typeof(DynamicType))]
    public interface IEventsServiceContract
    {
        [OperationContract]
        void Subscribe();

        [OperationContract]
        void Unsubscribe();
    }
}
