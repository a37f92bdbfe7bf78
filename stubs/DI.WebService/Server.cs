// Stand-in for the DI.WebService server (Service.asmx), which is not to be had: answers SelfTest,
// EntryPoint31 and EntryPoint on loopback, with the attachment records of the Microsoft.Web.Services2 stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DI.Classes;
using LANBEFEN.Application;
using Microsoft.Web.Services2.Attachments;

namespace DI.WebService
{
    /// <summary>
    /// Serves the workspace over SOAP 1.1 at http://localhost:PORT/DI.WebService/, until disposed.
    /// </summary>
    public class Server : IDisposable
    {
        private const string CookieName = "DISession";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Dri = "http://dri-wefa.com/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly RSACryptoServiceProvider _keyPair = new RSACryptoServiceProvider();
        private readonly TimeSpan _sessionTimeout;
        private readonly IDictionary<string, string> _users;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();

        /// <summary>
        /// Starts serving on <paramref name="port"/>; sessions idle past <paramref name="sessionTimeout"/>
        /// expire; <paramref name="users"/> maps each user name to its password.
        /// </summary>
        public Server(int port, TimeSpan sessionTimeout, IDictionary<string, string> users)
        {
            _sessionTimeout = sessionTimeout;
            _users = users;
            Prefix = "http://localhost:" + port + "/DI.WebService/";
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The address served.
        /// </summary>
        public string Prefix { get; private set; }

        /// <summary>
        /// Stops serving.
        /// </summary>
        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        /// <summary>
        /// Answers one SOAP request; whatever fails is answered with a SOAP fault and HTTP 500.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            List<Attachment> attachments = new List<Attachment>();
            XElement content;
            try
            {
                List<Attachment> request = AttachmentRecords.Read(context.Request.InputStream);
                XElement call = XDocument.Load(request[0].Stream).Root.Element(Soap + "Body").Elements().First();
                content = new XElement(Dri + (call.Name.LocalName + "Response"));
                if (call.Name.LocalName == "SelfTest")
                    content.Add(new XElement(Dri + "SelfTestResult", SelfTest()));
                else
                    attachments = EntryPoint31((string)call.Element(Dri + "name"), request[1], context);
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                content = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
            }

            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", content));
            using (Stream body = context.Response.OutputStream)
            {
                AttachmentRecords.Write(body, new Attachment("text/xml; charset=utf-8", new MemoryStream(Encoding.UTF8.GetBytes(envelope.ToString()))));
                foreach (Attachment attachment in attachments)
                    AttachmentRecords.Write(body, attachment);
            }
        }

        /// <summary>
        /// Invokes the call in <paramref name="attachment"/> on the workspace and answers its result,
        /// then the server's trace where the session asked for it.
        /// </summary>
        private List<Attachment> EntryPoint31(string name, Attachment attachment, HttpListenerContext context)
        {
            Cookie cookie = context.Request.Cookies[CookieName];
            Session session = null;
            if (cookie != null && _sessions.TryGetValue(cookie.Value, out session) && DateTime.Now - session.LastCall > _sessionTimeout)
            {
                _sessions.Remove(session.Id);
                session = null;
            }
            if (session == null && name != "GetPublicKey" && name != "Login2")
                throw new InvalidOperationException("Session has expired.");
            if (session != null)
                session.LastCall = DateTime.Now;

            Trace trace = new Trace(true) { QueryId = Guid.NewGuid().ToString() };
            Serializable call = Serializable.FromStream(attachment.Stream, _keyPair, session?.Key, trace);
            ServerWorkspace workspace = new ServerWorkspace(_keyPair, _users, session);
            object result;
            try
            {
                result = typeof(ServerWorkspace).GetMethod(name).Invoke(workspace, call.ac.Arguments);
            }
            catch (TargetInvocationException e)
            {
                result = new ExceptionInfo { Message = e.InnerException.Message };
            }
            trace.Note("Invoked " + name);

            if (workspace.Session != session)
            {
                if (session != null)
                    _sessions.Remove(session.Id);
                if (workspace.Session != null)
                {
                    _sessions.Add(workspace.Session.Id, workspace.Session);
                    context.Response.AppendCookie(new Cookie(CookieName, workspace.Session.Id, "/"));
                }
            }

            // Login2 answers under the key that it just received.
            LoginParameters login = name == "Login2" ? (LoginParameters)call.ac.Arguments[0] : null;
            SessionKeyClass key = login != null ? login.sessionKeyForXml : session?.Key;
            bool traced = login != null ? login.trace : session != null && session.Trace;

            EnumEncryptionType encryption = call.EncryptionType == EnumEncryptionType.None ? EnumEncryptionType.None : EnumEncryptionType.SessionKey;
            List<Attachment> answer = new List<Attachment>();
            foreach (object part in traced ? new[] { result, trace } : new[] { result })
            {
                Serializable reply = new Serializable(encryption, call.CompressionType, call.SerializationType);
                reply.ac.Result = part;
                answer.Add(new Attachment("application/octet-stream", reply.ToStream(null, key, trace)));
            }
            return answer;
        }

        private string SelfTest()
        {
            int live = _sessions.Values.Count(session => DateTime.Now - session.LastCall <= _sessionTimeout);
            return "OK: " + live + " live session(s), RSA key of " + _keyPair.KeySize + " bits";
        }
    }
}
