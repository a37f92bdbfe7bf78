using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Cryptography;
using System.Threading;
using DI.Classes;
using LANBEFEN.Application;
using Magellan.Client.localhost;
using Microsoft.Practices.ServiceLocation;
using log4net;
using Microsoft.Web.Services2.Attachments;
using System.Net;
using System.Web.Services.Protocols;
using System.IO;

namespace Magellan.Client
{
    /// <summary>
    /// Implementation agent for the WorkspaceClient proxy.
    /// WorkspaceClient inherits from <see cref="WorkspaceInterface"/>.  WorkspaceInterface
    /// contains an exhaustive list of public methods, which lack bodies, which a proxy can
    /// stand in for.  RealProxy is the .NET class which is essentially a virtual proxy object
    /// which can stand in for (or 'fake') another class, and this class implements that proxy.
    /// </summary>
    internal class WorkspaceClientRealProxy : RealProxy
    {
        private StoredCall _callGetPublicKey = null;
        private StoredCall _callLogin = null;

        /// <summary>
        /// C'tor - intializes base class
        /// </summary>
        internal WorkspaceClientRealProxy() : base(typeof(WorkspaceClient)) { }

        /// <summary>
        /// Override of RealProxy.Invoke, standard with virtual proxy objects.  
        /// Any time a virtual proxy object has a method invoked against it,
        /// RealProxy's Invoke method is called.  It is passed a message containing
        /// the call information.  In this case, we defer to a private method which
        /// sends the message to the web service ('InternalInvoke'), and if that
        /// call fails due to an expired session, it uses cached call information
        /// to log back in again and resend the message ('InternalInternalInvoke')
        /// </summary>
        /// <param name="m">The message containing the method call to dispatch on the proxied object.</param>
        /// <returns>The return message from <see cref="InternalInvoke"/></returns>
        public override IMessage Invoke(IMessage m)
        {
            try
            {
                return InternalInvoke(m);
            }
            catch (Exception e)
            {
                IMethodCallMessage call = (IMethodCallMessage) m;

                // Relogin happens only for an exception whose message contains "Session has
                // expired.", never for Logout, and only after both a GetPublicKey and a Login2
                // call have passed through this proxy.
                if (!(e.Message.Contains("Session has expired.")
                    && call.MethodName != "Logout"
                    && _callGetPublicKey != null
                    && _callLogin != null))
                    throw;

                Log.Warn("Session expired - automatic relogin.");
                // Locks the same monitor InternalInvoke takes, so other calls wait until the
                // relogin has finished and then run on the new session. The failed call's monitor
                // was already released by InternalInvoke's finally block.
                lock (this)
                {
                    // GetPublicKey is replayed before Login2 because CreateAttachment encrypts
                    // with WorkspaceClient.PublicKey when a call uses ManagedRSA. The login must
                    // go out under the current key.
                    WorkspaceClient.PublicKey =
                        (RSAParameters) InternalInternalInvoke(_callGetPublicKey);
                    // Replays the first Login2 call with its stored arguments, so the same
                    // credentials and the same SessionKey object are sent again.
                    InternalInternalInvoke(_callLogin);
                }
                Log.Warn("Session expired - automatic relogin succeeded.");

                // Retried once only; if the retry fails, the exception goes to the caller.
                return InternalInvoke(m);
            }
        }

        /// <summary>
        /// Handles the making of the remote call - serializing the call parameters
        /// into attachment 1, deserializing the return value from attachment 1,
        /// and if a WebServiceQuery parameter is found in attachment 2, deserializing
        /// it and logging it.
        /// </summary>
        /// <param name="call">The method call received in the RealProxy Invoke call.</param>
        /// <returns>A deserialized return value, which is what gets passed back to
        /// the original caller of the method on the proxied object.</returns>
        private object InternalInternalInvoke(StoredCall call)
        {
            // Only the first GetPublicKey and Login2 calls on this proxy instance are kept for
            // relogin; later ones never replace them.
            if (call.MethodName == "GetPublicKey" && _callGetPublicKey == null)
                _callGetPublicKey = call;
            if (call.MethodName == "Login2" && _callLogin == null)
                _callLogin = call;

            object result = null;
            try
            {
                DateTime start = DateTime.Now;

                // Generate attachment 1, which contains the method call, at a minimum.
                //
                Attachment att = AttachmentProcessorUtility.CreateAttachment(call, WorkspaceClient.PublicKey,WorkspaceClient.SessionKey);
                WorkspaceClient.ClientProxy.RequestSoapContext.Attachments.Add(att);

                // Only the method name is sent as the SOAP parameter; the arguments travel in the
                // attachment added above.
                WorkspaceClient.ClientProxy.EntryPoint31(call.MethodName);

                // This is the returned value of the method call sent to the web service as part of attachment1
                //
                String WebServiceQueryId;

                result = AttachmentProcessorUtility.ProcessAttachment(WorkspaceClient.ClientProxy.ResponseSoapContext.Attachments, WorkspaceClient.SessionKey, out WebServiceQueryId);

                TimeSpan execTime = DateTime.Now - start;
                Log.Info("Call to server: " + call.MethodName + " " +
                    execTime + " WebServiceQueryId: " +
                    WebServiceQueryId);
            }
            finally
            {
                // Clean up - strip off those attachments, now that we're done with them
                if (WorkspaceClient.ClientProxy.RequestSoapContext != null)
                    WorkspaceClient.ClientProxy.RequestSoapContext.Attachments.Clear();
                // Clears both contexts even when the call throws. ClientProxy is static and
                // shared, so leftover attachments would otherwise go out with, or be read back by,
                // the next call.
                if (WorkspaceClient.ClientProxy.ResponseSoapContext != null)
                    WorkspaceClient.ClientProxy.ResponseSoapContext.Attachments.Clear();
            }

            return result;
        }

        /// <summary>
        /// Log4Net logger instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Serializes access to the web service and converts the result of a call
        /// into the return message for the proxy object.
        /// </summary>
        /// <param name="m">The message containing the method call to dispatch on the proxied object.</param>
        /// <returns>The return message to the proxy object.</returns>
        private IMessage InternalInvoke(IMessage m)
        {
            IMethodCallMessage call = (IMethodCallMessage)m;

            // In order to avoid an infinitely recursive situation of KeepAlive
            // through InternalInvoke to the Magellan attachment methods and then
            // back around again to KeepAlive, a KeepAlive call is skipped when
            // another call already holds the monitor.
            if (call.MethodName == "KeepAlive"
                && !Monitor.TryEnter(this))
            {
                // A skipped KeepAlive returns a null result with no out arguments, and the server
                // is never contacted.
                return new ReturnMessage(null,
                    null,
                    0,
                    null,
                    call);
            }
            // Any other call waits until the monitor is free.
            else if (call.MethodName != "KeepAlive")
            {
                Monitor.Enter(this);
            }

            try
            {
                StoredCall call1 = new StoredCall(m);

                object result = InternalInternalInvoke(call1);

                // A server-side ExceptionInfo is returned inside the message, not thrown here. The
                // transparent proxy raises it at the caller after Invoke returns, so Invoke's
                // catch block does not see it.
                return (result is ExceptionInfo
                    ? new ReturnMessage(new ApplicationException(((ExceptionInfo)result).Message),
                        call)
                    : new ReturnMessage(result,
                        null,
                        0,
                        null,
                        call));
            }
            finally
            {
                // Runs on every path that reached the try block: a KeepAlive that won TryEnter, or
                // any other call after Enter.
                Monitor.Exit(this);
            }
        }
    }

    public class AttachmentProcessorUtility
    {
        private readonly BackgroundWorker _bW;
        private readonly DoWorkEventArgs _e;

        public AttachmentProcessorUtility(BackgroundWorker _bW, DoWorkEventArgs _e)
        {
            this._bW = _bW;
            this._e = _e;
        }

        /// <summary>
        /// Returns true only when cancellation is pending. In that case it also sets e.Cancel and
        /// reports "Cancelled" instead of the given message. With no worker or no event args it
        /// does nothing and returns false.
        /// </summary>
        public bool ReportProgress(int percentProgress, string message)
        {
            if (_bW != null && _e != null)
            {
                if (_bW.CancellationPending)
                {
                    _e.Cancel = true;
                    _bW.ReportProgress(percentProgress, "Cancelled");

                    return true;
                }

                _bW.ReportProgress(percentProgress, message);
            }

            return false;
        }

        /// <summary>
        /// Graft a StoredCall object onto an attachment for transmission.
        /// </summary>
        /// <param name="storedCall">The StoredCall to transmit.</param>
        /// <param name="publicKey">The public half of the key pair used to transmit the session key.</param>
        /// <param name="sessionKey">The session key used to authenticate this session.</param>
        /// <returns></returns>
        public static Attachment CreateAttachment(StoredCall storedCall, RSAParameters publicKey, SessionKeyClass sessionKey)
        {
            Trace trace = new Trace(true);
            RSACryptoServiceProvider provider = null;
            // An RSA provider is built only for ManagedRSA; for any other encryption type,
            // ToStream gets a null provider.
            if (storedCall.EncryptionType == EnumEncryptionType.ManagedRSA)
            {
                provider = new RSACryptoServiceProvider();
                provider.ImportParameters(publicKey);
            }
            Serializable serializable = new Serializable(storedCall.EncryptionType, storedCall.CompressionType, storedCall.SerializationType);
            // Only the arguments are serialized; the method name goes separately through
            // EntryPoint31.
            serializable.ac.Arguments = storedCall.Args;

            System.IO.Stream stream = serializable.ToStream(provider, sessionKey, trace);

            return new Attachment("application/octet-stream", stream);
        }

        /// <summary>
        /// Strip the content off of an attachment
        /// </summary>
        /// <param name="attachments">The collection of attachments from the web service.</param>
        /// <param name="sessionKey">The session key used for encryption.</param>
        /// <param name="WebServiceQueryId">The WebServiceQueryId generated for later tracing.</param>
        /// <returns>The actual content returned - a BinaryFileResponse object, an
        /// ExceptionInfo object, or an object implementing WorkspaceInterface.</returns>
        public static object ProcessAttachment(AttachmentCollection attachments, SessionKeyClass sessionKey, out String WebServiceQueryId)
        {
            // Stays null when the server sends no Trace attachment or the third attachment is not
            // a Trace.
            WebServiceQueryId = null;
            
            Trace trace = new Trace(true);

            // Response attachments are read in a fixed order: the result first, the raw file bytes
            // next only when the result is a BinaryFileResponse, then an optional server Trace.
            int iNext = 0;
            System.IO.Stream stream = attachments[iNext++].Stream;
            Serializable deserializer = Serializable.FromStream(stream, null, sessionKey, trace);
            object result = deserializer.ac.Result;

            // If the object we got back is a file, we need to grab the results directly
            // from the attachment.
            BinaryFileResponse bfr = result as BinaryFileResponse;
            if (bfr != null)
            {
                stream = attachments[iNext++].Stream;
                stream.Position = 0;

                // The file attachment's stream must be a MemoryStream, or this cast throws
                // InvalidCastException.
                bfr.BinaryContent = ((MemoryStream)stream).ToArray();
            }

            // If there's another piece of content - it'll be a Trace object from the server.
            // If not, that's ok - it'll be null.
            if (attachments.Count > iNext)
            {
                stream = attachments[iNext++].Stream;
                deserializer = Serializable.FromStream(stream, null, sessionKey, trace);
                Trace serverTrace = deserializer.ac.Result as Trace;

                if(serverTrace != null)
                {
                    if (Log.IsDebugEnabled) {Log.Debug("Server trace:" + Environment.NewLine + serverTrace.toLogEntry(true));}
                    WebServiceQueryId = serverTrace.QueryId;
                }
            }
            return result;
        }

        /// <summary>
        /// Log4Net logger instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// Class used to hold the information contained in a method call on the client proxy object.
    /// It contains the method name, any parameters used in the method call, and then
    /// cached attributes on the method which dictate how it is to be transmitted.
    /// </summary>
    public class StoredCall
    {
        /// <summary>
        /// The name of the method called on the client proxy object (which will be the same as the method
        /// name on the web service object.)
        /// </summary>
        public readonly string MethodName;

        /// <summary>
        /// The parameters passed to that method.
        /// </summary>
        public readonly Object[] Args;

        /// <summary>
        /// The serialization, compression and encryption types used to transmit the parameters over the wire.
        /// </summary>
        public readonly EnumSerializationType SerializationType;
        public readonly EnumCompressionType CompressionType;
        public readonly EnumEncryptionType EncryptionType;


        /// <summary>
        /// Populate a StoredCall object with the information found in a method call
        /// message.
        /// </summary>
        /// <param name="m">The message with the method call info.</param>
        public StoredCall(IMessage m)
        {
            IMethodCallMessage mm = (IMethodCallMessage)m;
            MethodName = mm.MethodName;
            // The lookup is by name on WorkspaceInterface alone. An overloaded name throws
            // AmbiguousMatchException, and a name not declared on that type leaves methodInfo
            // null.
            MethodInfo methodInfo = typeof(WorkspaceInterface).GetMethod(mm.MethodName, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance);

            // Grab transmission-specific attributes from the method call.
            if (methodInfo.GetCustomAttributes(typeof(EncryptionAttribute), false).Length == 1)
            {
                EncryptionAttribute encryptionAttribute = methodInfo.GetCustomAttributes(typeof(EncryptionAttribute), false)[0] as EncryptionAttribute;
                if (encryptionAttribute != null) EncryptionType = encryptionAttribute.EncryptionType;
            }
            else
            {
                EncryptionAttribute encryptionAttribute = new EncryptionAttribute();
                EncryptionType = encryptionAttribute.EncryptionType;
            }
            if (methodInfo.GetCustomAttributes(typeof(SerializationAttribute), false).Length == 1)
            {
                SerializationAttribute serializationAttribute = methodInfo.GetCustomAttributes(typeof(SerializationAttribute), false)[0] as SerializationAttribute;
                if (serializationAttribute != null) SerializationType = serializationAttribute.SerializationType;
            }
            else
            {
                SerializationAttribute serializationAttribute = new SerializationAttribute();
                SerializationType = serializationAttribute.SerializationType;
            }
            if (methodInfo.GetCustomAttributes(typeof(CompressionAttribute), false).Length == 1)
            {
                CompressionAttribute compressionAttribute = methodInfo.GetCustomAttributes(typeof(CompressionAttribute), false)[0] as CompressionAttribute;
                if (compressionAttribute != null) CompressionType = compressionAttribute.CompressionType;
            }
            else
            {
                CompressionAttribute compressionAttribute = new CompressionAttribute();
                CompressionType = compressionAttribute.CompressionType;
            }

            // Grab the parameters for the method call.
            Args = mm.Args;
        }
    }

    public abstract class WorkspaceClient : WorkspaceInterface
    {
        public static Service ClientProxy;
        public static SessionKeyClass SessionKey;
        public static RSAParameters PublicKey;
        /// <summary>
        /// Stored in milliseconds; the properties below take and give seconds.
        /// </summary>
        private static int _connectionTimeout = 30 * 1000; // Defaults to 30 seconds, in milliseconds.
        private static int _timeout = 120 * 1000; // Defaults to 2 minutes, in milliseconds.

        /// <summary>
        /// Getter returns the value in seconds rather than milliseconds.
        /// </summary>
        public static int ConnectionTimeout
        {
            private get { return _connectionTimeout / 1000; }
            // Seconds to milliseconds, for example 45 becomes 45000. Values above 2147483 overflow
            // int.
            set { _connectionTimeout = value * 1000; }
        }

        /// <summary>
        /// Getter returns the value in seconds rather than milliseconds.
        /// </summary>
        public static int Timeout
        {
            private get { return _timeout / 1000; }
            set { _timeout = value * 1000; }
        }

        /// <summary>
        /// Initialize all data structures, establish a session with the web service,
        /// and then initialize all statics with the public key used for transmission,
        /// and the session key used to encrypt communications.
        /// </summary>
        /// <param name="cc">Information about the connection being established.</param>
        /// <param name="outUser">The User object identifying the session.</param>
        /// <param name="pc">Information about the proxy, if any, being used.</param>
        /// <returns>The proxy client.</returns>
        public static WorkspaceClient ConnectWithProxy(
            ConnectionConfig cc, out User outUser, ProxyConfig pc)
        {
            // Replaces the static ClientProxy, which every WorkspaceClient proxy sends through.
            ClientProxy = new Service();

            ClientProxy.Url = CreateUrlFromHostConfigurationEntry(cc.Host).AbsoluteUri;
            // Cookies set by the server are kept and sent back on later calls.
            ClientProxy.CookieContainer = new CookieContainer();

            SetupHTTPProxy(pc);

            // Each connect creates a new RealProxy, so its stored GetPublicKey and Login2 calls
            // start empty and are captured from this connection.
            WorkspaceClient client = (WorkspaceClient)new WorkspaceClientRealProxy().GetTransparentProxy();

            if (Log.IsDebugEnabled) Log.Debug("Connecting to " + ClientProxy.Url + "...");

            // The shorter connection timeout covers only the first round trip; every later call
            // uses _timeout.
            ClientProxy.Timeout = _connectionTimeout;

            // Must come before Login2, because the login parameters are sent using this key.
            PublicKey = client.GetPublicKey();

            ClientProxy.Timeout = _timeout;

            // A fresh TripleDES key and IV are made on every connect and replace the static
            // SessionKey used by all later calls.
            TripleDESCryptoServiceProvider cryptoServiceProvider = new TripleDESCryptoServiceProvider();
            cryptoServiceProvider.GenerateKey();
            cryptoServiceProvider.GenerateIV();

            SessionKey = new SessionKeyClass(cryptoServiceProvider.Key, cryptoServiceProvider.IV);

            LoginParameters lp = new LoginParameters();
            lp.username = cc.UserName;
            lp.password = cc.Password;
            lp.billingCode = cc.BillingCode;
            lp.clientVersion = cc.ClientVersion;
            lp.application = cc.ApplicationName;
            lp.sessionKeyForXml = SessionKey;
            lp.profile = false;
            // Asks the server for trace data only when Info logging is enabled.
            lp.trace = Log.IsInfoEnabled;
            lp.messaging = true;
            // Sent in seconds, for example 120 with the default _timeout of 120000 ms.
            lp.timeout = Timeout;
            outUser = client.Login2(lp);

            return client;
        }

        private static Uri CreateUrlFromHostConfigurationEntry(string host)
        {
            Uri uri;
            try
            {
                uri = new Uri(host);
                if (uri.Scheme != "http" && uri.Scheme != "https")
                    uri = new Uri("http://" + host + "/DI.WebService/Service.asmx");
            }
            catch (UriFormatException)
            {
                uri = new Uri("http://" + host + "/DI.WebService/Service.asmx");
            }
            return uri;
        }

        private static void SetupHTTPProxy(ProxyConfig pc)
        {
            if (pc.ProxyUseProxy)
            {
                if (pc.ProxyDetectProxy == true)
                {
                    ClientProxy.Proxy = WebRequest.DefaultWebProxy;

                    // On the detected proxy, default credentials are used unless both user and
                    // password are set.
                    if (string.IsNullOrEmpty(pc.ProxyUser) || string.IsNullOrEmpty(pc.ProxyPassword))
                    {
                        ClientProxy.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        ClientProxy.UseDefaultCredentials = true;
                    }
                    else
                    {
                        ClientProxy.Proxy.Credentials = new NetworkCredential(pc.ProxyUser, pc.ProxyPassword);
                    }
                }
                else
                {
                    // Int32.Parse throws FormatException on an empty or non-numeric port, and
                    // ProxyPort defaults to empty.
                    UriBuilder proxyUri = new UriBuilder("http", pc.ProxyAddress, Int32.Parse(pc.ProxyPort));
                    Uri uri = proxyUri.Uri;
                    WebProxy webProxy = new WebProxy(uri.AbsoluteUri);
                    // Here only the user name is checked; a set user with an empty password still
                    // gets explicit credentials.
                    if (string.IsNullOrEmpty(pc.ProxyUser))
                    {
                        webProxy.Credentials = CredentialCache.DefaultCredentials;
                        ClientProxy.UseDefaultCredentials = true;
                    }
                    else
                    {
                        webProxy.Credentials = new NetworkCredential(pc.ProxyUser, pc.ProxyPassword);
                    }
                    ClientProxy.Proxy = webProxy;
                }
            }
            // Applies whether or not a proxy is used, and puts the proxy user and password on the
            // server connection itself.
            if (pc.IxbetroSupport)
            {
                ClientProxy.AllowAutoRedirect = true;
                ClientProxy.Credentials = new NetworkCredential(pc.ProxyUser, pc.ProxyPassword);
            }
        }

        /// <summary>
        /// Log4Net logger instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    public class ProxyConfig
    {
        public ProxyConfig()
        {
            ProxyUseProxy = false;
            // Detection is the default, but it only matters once ProxyUseProxy is set to true.
            ProxyDetectProxy = true;
            ProxyUser = string.Empty;
            ProxyPassword = string.Empty;
            ProxyAddress = string.Empty;
            ProxyPort = string.Empty;
            IxbetroSupport = false;
        }

        public bool ProxyUseProxy { get; set; }
        public bool ProxyDetectProxy { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyAddress { get; set; }
        public string ProxyPort { get; set; }
        public bool IxbetroSupport { get; set; }
        
    }

    public class ConnectionConfig
    {
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string BillingCode { get; set; }
        public string ApplicationName { get; set; }
        public int ClientVersion { get; set; }
    }
}
