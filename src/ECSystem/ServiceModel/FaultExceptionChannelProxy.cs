using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Stands in front of the channel of a client and throws, in place of a fault that carries an
    /// <see cref="ExceptionSerializationInfo"/>, the exception the service threw. This is what
    /// <see cref="FaultExceptionClientInspector"/> does on runtimes that show a fault reply to the
    /// client message inspectors; runtimes that raise the fault before the inspectors run (Mono)
    /// leave it to this proxy. Every other call and exception passes through unchanged.
    /// </summary>
    internal class FaultExceptionChannelProxy : RealProxy, IRemotingTypeInfo
    {
        /// <summary>
        /// The channel the calls go to.
        /// </summary>
        private readonly object m_channel;

        private FaultExceptionChannelProxy(Type contractType, object channel)
            : base(contractType)
        {
            m_channel = channel;
        }

        /// <summary>
        /// Returns the channel behind a proxy that maps the faults of its calls.
        /// </summary>
        /// <typeparam name="T">The contract of the channel.</typeparam>
        /// <param name="channel">The channel.</param>
        /// <returns>The proxy, which can be cast to every type the channel can.</returns>
        public static T Create<T>(T channel)
        {
            return (T)new FaultExceptionChannelProxy(typeof(T), channel).GetTransparentProxy();
        }

        /// <summary>
        /// Calls the channel; a fault carrying an <see cref="ExceptionSerializationInfo"/> is
        /// thrown as the exception it describes.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] arguments = call.Args;
            try
            {
                object result = call.MethodBase.Invoke(m_channel, arguments);
                return new ReturnMessage(result, arguments, arguments.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                FaultException<ExceptionSerializationInfo> fault = e.InnerException as FaultException<ExceptionSerializationInfo>;
                Exception exception = fault != null ? fault.Detail.Deserialize(fault.Reason.ToString()) : e.InnerException;
                return new ReturnMessage(exception, call);
            }
        }

        #region IRemotingTypeInfo Members

        /// <summary>
        /// The type name of the channel.
        /// </summary>
        public string TypeName
        {
            get { return m_channel.GetType().FullName; }
            set { }
        }

        /// <summary>
        /// Tells whether the channel can be cast to the type.
        /// </summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInstanceOfType(m_channel);
        }

        #endregion
    }
}
