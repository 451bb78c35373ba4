using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Inserts the FaultException error handler so that exceptions within the service are properly
    /// returned to the client 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ErrorHandlerBehaviorAttribute : System.Attribute, IServiceBehavior, IErrorHandler
    {
        #region IServiceBehavior Members

        /// <summary>
        /// Empty implementation
        /// </summary>
        /// <param name="serviceDescription"></param>
        /// <param name="serviceHostBase"></param>
        /// <param name="endpoints"></param>
        /// <param name="bindingParameters"></param>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        /// <summary>
        /// Walks through all current channels adding the ErrorHandlerBehavior to each one
        /// </summary>
        /// <param name="serviceDescription"></param>
        /// <param name="serviceHostBase"></param>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Each entry is cast to ChannelDispatcher, so a dispatcher of another type throws
            // InvalidCastException here.
            foreach (ChannelDispatcherBase item in serviceHostBase.ChannelDispatchers)
            {
                ((ChannelDispatcher)item).ErrorHandlers.Add(this);
            }
        }

        /// <summary>
        /// Empty implementation
        /// </summary>
        /// <param name="serviceDescription"></param>
        /// <param name="serviceHostBase"></param>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { 
        
        }

        #endregion

        #region IErrorHandler Members

        /// <summary>
        /// Empty implementation
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool HandleError(Exception error) { return false; }

        /// <summary>
        /// Wraps the exception into a fault carrying its serialization info
        /// </summary>
        /// <param name="error"></param>
        /// <param name="version"></param>
        /// <param name="fault"></param>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            try
            {
                // The detail carries the exception's serialization info so
                // FaultExceptionClientInspector can rebuild it on the client. error.Message
                // becomes the fault reason the client falls back to.
                FaultException fe = new FaultException<ExceptionSerializationInfo>(new ExceptionSerializationInfo(error), error.Message);
                MessageFault msgFault = fe.CreateMessageFault();
                // The fault carries the reply action of the operation when there is one, so that
                // clients which match replies to requests by action take it as the reply.
                fault = Message.CreateMessage(version, msgFault, GetReplyAction(fe.Action));
            }
            catch (Exception newEx)
            {
                // Try by just creating a new Fault 
                FaultException fe = new FaultException(error.Message);
                // If the detail cannot be built, a plain fault still carries the message. The
                // client then throws a generic Exception with that reason.
                MessageFault msgFault = fe.CreateMessageFault();
                fault = Message.CreateMessage(version, msgFault, GetReplyAction(fe.Action));

                // The fallback fault is assigned before logging, so the reply is already set when
                // the log call runs.
                Exceptions.ExceptionPolicyConfiguration.LogException(newEx, newEx.Message, "There was an error when trying to create a new FaultException");
            }
        }

        /// <summary>
        /// Returns the reply action of the two-way operation being dispatched, or the given action
        /// outside such an operation.
        /// </summary>
        private static string GetReplyAction(string action)
        {
            OperationContext context = OperationContext.Current;
            if (context != null && context.EndpointDispatcher != null)
            {
                foreach (DispatchOperation operation in context.EndpointDispatcher.DispatchRuntime.Operations)
                {
                    if (operation.Action == context.IncomingMessageHeaders.Action && !operation.IsOneWay)
                    {
                        return operation.ReplyAction;
                    }
                }
            }
            return action;
        }

        #endregion
    }

    /// <summary>
    /// Inserts the above error handler behavior into the callbacks as well
    /// </summary>
    public class CallbackErrorHandlerBehaviorAttribute : ErrorHandlerBehaviorAttribute, IEndpointBehavior
    {
        /// <summary>
        /// applied to the proxy
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="clientRuntime"></param>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Server-to-client callbacks are dispatched on the client, so this gives exceptions
            // thrown in callback handlers the same fault form.
            clientRuntime.CallbackDispatchRuntime.ChannelDispatcher.ErrorHandlers.Add(this);
        }

        #region Unused Bindings Parameter Implementation

        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="bindingParameters"></param>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="endpointDispatcher"></param>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="endpoint"></param>
        public void Validate(ServiceEndpoint endpoint) { }

        #endregion
    }
}
