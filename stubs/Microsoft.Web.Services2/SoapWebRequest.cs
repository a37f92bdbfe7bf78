// Stand-in for Microsoft.Web.Services2.SoapWebRequest (WSE 2.0), which no registry serves: only what the client calls.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Web.Services2.Attachments;

namespace Microsoft.Web.Services2
{
    /// <summary>
    /// Wraps an HTTP request: the SOAP layer writes its envelope here, and the request
    /// sends it with the attachments as records (<see cref="AttachmentRecords"/>).
    /// </summary>
    public class SoapWebRequest : WebRequest
    {
        private readonly SoapContext _requestContext;
        private readonly SoapContext _responseContext;
        private readonly MemoryStream _envelope = new MemoryStream();

        /// <summary>
        /// Wraps <paramref name="request"/>, sending the attachments of <paramref name="requestContext"/>
        /// and putting those of the answer into <paramref name="responseContext"/>.
        /// </summary>
        public SoapWebRequest(HttpWebRequest request, SoapContext requestContext, SoapContext responseContext)
        {
            Request = request;
            _requestContext = requestContext;
            _responseContext = responseContext;
        }

        /// <summary>
        /// The HTTP request that this one wraps.
        /// </summary>
        public HttpWebRequest Request { get; private set; }

        /// <summary>
        /// The wrapped request's method.
        /// </summary>
        public override string Method
        {
            get { return Request.Method; }
            set { Request.Method = value; }
        }

        /// <summary>
        /// The wrapped request's headers.
        /// </summary>
        public override WebHeaderCollection Headers
        {
            get { return Request.Headers; }
            set { Request.Headers = value; }
        }

        /// <summary>
        /// The content type of the SOAP envelope.
        /// </summary>
        public override string ContentType { get; set; }

        /// <summary>
        /// Where the SOAP layer writes its envelope.
        /// </summary>
        public override Stream GetRequestStream()
        {
            return _envelope;
        }

        /// <summary>
        /// Sends the envelope and the attachments, and answers the envelope of the response;
        /// its attachments go to the response context. A SOAP fault (HTTP 500) is answered too.
        /// </summary>
        public override WebResponse GetResponse()
        {
            Request.ContentType = "application/octet-stream";
            using (Stream body = Request.GetRequestStream())
            {
                AttachmentRecords.Write(body, new Attachment(ContentType, new MemoryStream(_envelope.ToArray())));
                foreach (Attachment attachment in _requestContext.Attachments)
                    AttachmentRecords.Write(body, attachment);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)Request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (Stream body = response.GetResponseStream())
            {
                var records = AttachmentRecords.Read(body);
                _responseContext.Attachments.Clear();
                foreach (Attachment attachment in records.Skip(1))
                    _responseContext.Attachments.Add(attachment);
                return new SoapWebResponse(response, records[0]);
            }
        }

        /// <summary>
        /// Starts <see cref="GetRequestStream"/> on the thread pool.
        /// </summary>
        public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            return Start(GetRequestStream, callback, state);
        }

        /// <summary>
        /// Ends <see cref="BeginGetRequestStream"/>.
        /// </summary>
        public override Stream EndGetRequestStream(IAsyncResult asyncResult)
        {
            return ((Task<Stream>)asyncResult).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Starts <see cref="GetResponse"/> on the thread pool.
        /// </summary>
        public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            return Start(GetResponse, callback, state);
        }

        /// <summary>
        /// Ends <see cref="BeginGetResponse"/>.
        /// </summary>
        public override WebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            return ((Task<WebResponse>)asyncResult).GetAwaiter().GetResult();
        }

        private static Task<T> Start<T>(Func<T> work, AsyncCallback callback, object state)
        {
            Task<T> task = Task.Factory.StartNew(_ => work(), state);
            if (callback != null)
                task.ContinueWith(done => callback(done));
            return task;
        }

        /// <summary>
        /// The SOAP envelope of a response, with the wrapped response's headers.
        /// </summary>
        private class SoapWebResponse : WebResponse
        {
            private readonly HttpWebResponse _response;
            private readonly Attachment _envelope;

            internal SoapWebResponse(HttpWebResponse response, Attachment envelope)
            {
                _response = response;
                _envelope = envelope;
            }

            public override WebHeaderCollection Headers
            {
                get { return _response.Headers; }
            }

            public override string ContentType
            {
                get { return _envelope.ContentType; }
            }

            public override long ContentLength
            {
                get { return _envelope.Stream.Length; }
            }

            public override Stream GetResponseStream()
            {
                return _envelope.Stream;
            }

            public override void Close()
            {
                _response.Close();
            }
        }
    }
}
