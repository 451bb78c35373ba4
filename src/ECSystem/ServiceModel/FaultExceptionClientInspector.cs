using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Takes serialization information from the ExceptionSerializationInfo and unpacks 
    /// it into a serializable form
    /// </summary>
    public class FaultExceptionClientInspector : IClientMessageInspector, IEndpointBehavior
    {
        /// <summary>
        /// Invoked after the service direction responds
        /// </summary>
        /// <param name="reply"></param>
        /// <param name="correlationState"></param>
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (!reply.IsFault)
                return;

            // A Message can be read only once, so the reply is buffered. The fault is parsed from
            // one copy and the caller still gets an unread message.
            MessageBuffer buffer = reply.CreateBufferedCopy(Int32.MaxValue);
            MessageFault fault = MessageFault.CreateFault(buffer.CreateMessage(), Int32.MaxValue);
            // The original reply was consumed by CreateBufferedCopy, so the caller's reference is
            // replaced with a fresh copy from the buffer.
            reply = buffer.CreateMessage();

            ExceptionSerializationInfo ei = null;
            if (fault.HasDetail)
            {
                try
                {
                    // GetDetail throws when the detail is not an ExceptionSerializationInfo. In
                    // that case ei stays null and a plain Exception carrying the fault reason is
                    // thrown instead.
                    ei = fault.GetDetail<ExceptionSerializationInfo>();
                }
                catch
                {
                    // Eat the deserialization exception and check the generic one below
                    // If its not there then no need to worry
                    // This can happen if the exception being thrown is defined in our assembly
                    //  but not in the client
                }
            }

            Exception retEx = null; // Default exception if we dont find any
            if (ei == null)
            {
                // We havent got the detail info that we need
                retEx = new Exception(fault.Reason.ToString());
            }
            else
            {
                retEx = ei.Deserialize(fault.Reason.ToString());
            }

            // Throwing here gives the proxy caller the server's exception rather than a
            // FaultException.
            if (retEx != null)
                throw retEx;
        }

        /// <summary>
        /// Default implementation for this method
        /// </summary>
        /// <param name="request"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            return null;
        }

        /// <summary>
        /// Default implementation for this method
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="bindingParameters"></param>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        /// <summary>
        /// Default implementation for this method - inserts the error handler
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="clientRuntime"></param>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Registering itself makes AfterReceiveReply run for every reply on this endpoint.
            clientRuntime.MessageInspectors.Add(this);
        }

        /// <summary>
        /// Default implementation for this method
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="endpointDispatcher"></param>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        /// <summary>
        /// Default implementation for this method
        /// </summary>
        /// <param name="endpoint"></param>
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
