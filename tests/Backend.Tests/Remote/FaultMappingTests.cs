using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.Exceptions;
using Xunit;

namespace RENRALIO.Tests.Remote
{
    /// <summary>
    /// The fault a hosted service's ErrorHandlerBehavior makes of an exception is turned back
    /// into that exception on the client by FaultExceptionClientInspector.
    /// </summary>
    public class FaultMappingTests
    {
        private static readonly MessageVersion s_version = MessageVersion.Soap12WSAddressing10;

        [Fact]
        public void AFaultComesBackAsTheExceptionItCarries()
        {
            ErrorHandlerBehaviorAttribute handler = new ErrorHandlerBehaviorAttribute();
            FaultExceptionClientInspector inspector = new FaultExceptionClientInspector();

            Message fault = null;
            handler.ProvideFault(new ProgrammerException("No provider {0}.", "X"), s_version, ref fault);
            Assert.True(fault.IsFault);
            ProgrammerException thrown = Assert.Throws<ProgrammerException>(() => inspector.AfterReceiveReply(ref fault, null));
            Assert.Equal("No provider X.", thrown.Message);

            // A fault without the exception's details comes back as an exception with its reason.
            Message plain = Message.CreateMessage(s_version, MessageFault.CreateFault(new FaultCode("Sender"), "Plain reason"), "urn:fault");
            Assert.Equal("Plain reason", Assert.Throws<Exception>(() => inspector.AfterReceiveReply(ref plain, null)).Message);

            // Other replies pass as they are.
            Message reply = Message.CreateMessage(s_version, "urn:reply", "body");
            Message received = reply;
            inspector.AfterReceiveReply(ref received, null);
            Assert.Same(reply, received);
        }
    }
}
