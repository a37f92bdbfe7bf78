/*
 * Each test starts a Server on a free loopback port with one user and password and a one-second
 * timeout, then drives WorkspaceClient through ConnectWithProxy as a caller would. Checks look at
 * the returned user, at the static WorkspaceClient.ClientProxy's settings, and at messages caught
 * by an in-memory log4net appender. The constructor resets the service locator and clears the
 * caught messages, so each test sees only its own log. Dispose stops the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using CommonServiceLocator;
using DI.WebService;
using Example;
using GARRALIN.DataInsight.Database.Edx.Configuration;
using LANBEFEN.Application;
using log4net.Appender;
using log4net.Config;
using Magellan.Client;
using Xunit;

namespace Magellan.Client.Tests
{
    /// <summary>
    /// The client as a caller uses it, against the server stand-in on a free loopback port.
    /// </summary>
    public class ConnectionTests : IDisposable
    {
        /// <summary>
        /// One appender shared by every test, attached to log4net once in the static constructor;
        /// tests run one at a time, so clearing it per test keeps their messages apart.
        /// </summary>
        private static readonly MemoryAppender Logged = new MemoryAppender();
        private readonly int _port;
        private readonly Server _server;

        static ConnectionTests()
        {
            BasicConfigurator.Configure(Logged);
        }

        public ConnectionTests()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the Server can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _server = new Server(_port, TimeSpan.FromSeconds(1), new Dictionary<string, string> { { "alice", "secret" } });
            // Gives the shared ServiceLocator a fresh configuration, so a setting another test
            // changed, such as DisableKeepAlive in WireTests, does not carry over.
            ServiceLocator.SetLocatorProvider(() => new ConfigLocator(new ConfigProvider()));
            Logged.Clear();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void ConnectLogsInAndCallsGoThrough()
        {
            User user;
            WorkspaceClient client = WorkspaceClient.ConnectWithProxy(
                new ConnectionConfig { Host = "localhost:" + _port, UserName = "alice", Password = "secret" }, out user, new ProxyConfig());

            Assert.Equal("alice", user.username);
            Assert.Equal("http://localhost:" + _port + "/DI.WebService/Service.asmx", WorkspaceClient.ClientProxy.Url);
            client.KeepAlive();
            client.Logout();
            // The Logout message must end with a non-empty value after "WebServiceQueryId: ", so
            // the query id has to reach the log.
            Assert.Contains(Messages(), message => message.StartsWith("Call to server: Logout") && !message.EndsWith("WebServiceQueryId: "));
        }

        [Fact]
        public void ConnectWithAWrongPasswordThrowsTheServersMessage()
        {
            ApplicationException refused = Assert.Throws<ApplicationException>(() => Connect("wrong", new ProxyConfig()));
            // The server's refusal text must come through unchanged as the exception message.
            Assert.Equal("Invalid user name or password.", refused.Message);
        }

        [Fact]
        public void ACallAfterTheSessionExpiredLogsBackIn()
        {
            WorkspaceClient client = Connect("secret", new ProxyConfig());
            // Sleeping 1.5 s outlasts the 1 s timeout given to the Server, so the next call meets
            // an expired session.
            Thread.Sleep(1500);

            client.KeepAlive();

            Assert.Contains("Session expired - automatic relogin succeeded.", Messages());
        }

        [Fact]
        public void KeepAliveReturnsAtOnceWhileAnotherCallHoldsTheProxy()
        {
            WorkspaceClient client = Connect("secret", new ProxyConfig());
            RealProxy proxy = RemotingServices.GetRealProxy(client);
            // Cleared after connecting so the final check sees only what KeepAlive logs.
            Logged.Clear();

            // Holding the lock on the client's RealProxy plays another call in progress; KeepAlive
            // must still return within 5 s and log nothing.
            lock (proxy)
            {
                Thread keepAlive = new Thread(() => client.KeepAlive());
                keepAlive.Start();
                Assert.True(keepAlive.Join(5000));
            }
            Assert.Empty(Messages());
        }

        [Fact]
        public void ConnectsThroughAnExplicitProxy()
        {
            // The proxy points at the test server's own port, so the connection still succeeds
            // while the settings are applied.
            ProxyConfig proxy = new ProxyConfig
            {
                ProxyUseProxy = true,
                ProxyDetectProxy = false,
                ProxyAddress = "localhost",
                ProxyPort = _port.ToString(),
                ProxyUser = "bob",
                ProxyPassword = "pass",
                IxbetroSupport = true
            };

            Connect("secret", proxy);

            Assert.Equal(new Uri("http://localhost:" + _port + "/"), ((WebProxy)WorkspaceClient.ClientProxy.Proxy).Address);
            Assert.True(WorkspaceClient.ClientProxy.AllowAutoRedirect);
            Assert.Equal("bob", ((NetworkCredential)WorkspaceClient.ClientProxy.Credentials).UserName);
        }

        [Fact]
        public void SelfTestAnswersAndSelfTestAsyncRaisesCompleted()
        {
            Connect("secret", new ProxyConfig());
            string answer = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            WorkspaceClient.ClientProxy.SelfTestCompleted += (sender, e) =>
            {
                answer = e.Error == null ? e.Result : e.Error.Message;
                completed.Set();
            };

            // Exactly one live session, since this test's login is the only one on a fresh server.
            Assert.StartsWith("OK: 1 live session(s)", WorkspaceClient.ClientProxy.SelfTest());
            WorkspaceClient.ClientProxy.SelfTestAsync();
            Assert.True(completed.WaitOne(10000));
            Assert.StartsWith("OK: 1 live session(s)", answer);
        }

        /// <summary>
        /// Always logs in as the same user; only the password and proxy settings vary.
        /// </summary>
        private WorkspaceClient Connect(string password, ProxyConfig proxy)
        {
            User user;
            return WorkspaceClient.ConnectWithProxy(
                new ConnectionConfig { Host = "localhost:" + _port, UserName = "alice", Password = password }, out user, proxy);
        }

        private static string[] Messages()
        {
            return Logged.GetEvents().Select(logged => logged.RenderedMessage).ToArray();
        }
    }
}
