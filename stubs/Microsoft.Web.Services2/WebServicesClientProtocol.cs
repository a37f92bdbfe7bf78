// Stand-in for Microsoft.Web.Services2 (WSE 2.0), which no registry serves: only what the client calls.
// Attachments travel in the HTTP body as records after the SOAP envelope (see AttachmentRecords).
using System;
using System.Net;
using System.Web.Services.Protocols;
using Microsoft.Web.Services2.Attachments;

namespace Microsoft.Web.Services2
{
    /// <summary>
    /// A SOAP client protocol that sends the attachments of <see cref="RequestSoapContext"/>
    /// and fills those of <see cref="ResponseSoapContext"/> from the answer.
    /// </summary>
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        /// <summary>
        /// What goes with the next request.
        /// </summary>
        public SoapContext RequestSoapContext { get; } = new SoapContext();

        /// <summary>
        /// What came with the last response.
        /// </summary>
        public SoapContext ResponseSoapContext { get; } = new SoapContext();

        /// <summary>
        /// Wraps the HTTP request that the SOAP layer sets up.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            return new SoapWebRequest((HttpWebRequest)base.GetWebRequest(uri), RequestSoapContext, ResponseSoapContext);
        }
    }

    /// <summary>
    /// The attachments of one request or response.
    /// </summary>
    public class SoapContext
    {
        /// <summary>
        /// The attachments, in order.
        /// </summary>
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();
    }
}
