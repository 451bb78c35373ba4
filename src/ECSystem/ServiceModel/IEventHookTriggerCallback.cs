/*
 * Defines the one-way callback through which a server pushes event notifications, with untyped
 * arguments, to a client.
 */
using System.ServiceModel;
using RENRALIO.Serialization;

namespace RENRALIO.ECSystem.ServiceModel
{
    [ServiceKnownType(typeof(DynamicType))]
    public interface IEventHookTriggerCallback
    {
        [OperationContract(IsOneWay = true)]
        void EventHookTrigger(string appType, int eventCode, object args);
    }
}
