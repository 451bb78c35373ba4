using System.Runtime.Serialization;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Threading;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Inserts a message inspector that serializes the CurrentCulture to the service and then reinstates
    /// the same CurrentCulture on the server-side process
    /// </summary>
    internal class LocalizationMessageInspector : IClientMessageInspector, IDispatchMessageInspector
    {
        #region IClientMessageInspector Members

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            LocalizationHeader lh = new LocalizationHeader();
            // Cultures travel as name strings. The server rebuilds them with new CultureInfo,
            // which throws if the name is unknown there.
            lh.Culture = CultureInfo.CurrentCulture.ToString();
            lh.CultureUI = CultureInfo.CurrentUICulture.ToString();

            // The name and namespace must match the FindHeader lookup in AfterReceiveRequest, or
            // the server ignores the header.
            MessageHeader data = MessageHeader.CreateHeader("Localization", "RENRALIO.ECSystem", lh);

            request.Headers.Add(data);

            return null;
        }

        #endregion

        #region IDispatchMessageInspector Members

        public object AfterReceiveRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Requests without the header run with the server thread's existing culture.
            int headPos = request.Headers.FindHeader("Localization", "RENRALIO.ECSystem");
            if (-1 == headPos)
                return null;

            // From MSDN
            //---------------------------------------------------------
            // The HTTP transport infrastructure always verifies that 
            // the SOAP-specified mustUnderstand headers are understood, 
            // with the exception of the Transport.ReceiveTimeout client 
            // transport binding element.
            //
            // For the default HTTP transport channel components to 
            // understand a SOAP header, use the 
            // MessageHeaders.AddUnderstood method. 
            // For more information on the AddUnderstood method, 
            // see AddUnderstood.
            //--------------------------------------------------------- 
            if (request.Headers[headPos].MustUnderstand)
                request.Headers.UnderstoodHeaders.Add(request.Headers[headPos]);

            // The header is marked understood before it is read, so a mustUnderstand check does
            // not reject the message.
            LocalizationHeader lh = request.Headers.GetHeader<LocalizationHeader>(headPos);
            if (null == lh)
                return null;

            // Both cultures are set on the thread that runs this request. BeforeSendReply does not
            // change them.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(lh.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lh.CultureUI);

            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        #endregion

        /// <summary>
        /// DataContract lets MessageHeader.CreateHeader and GetHeader serialize both properties.
        /// Client and server use the same nested type.
        /// </summary>
        [DataContract]
        private class LocalizationHeader
        {
            string m_culture;
            string m_uiCulture;
            [DataMember]
            public string Culture
            {
                get { return m_culture; }
                set { m_culture = value; }
            }
            [DataMember]
            public string CultureUI
            {
                get { return m_uiCulture; }
                set { m_uiCulture = value; }
            }
        }
    }
}
