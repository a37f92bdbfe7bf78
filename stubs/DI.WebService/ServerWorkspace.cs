// Stand-in for the DI.WebService server's workspace, which is not to be had.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using DI.Classes;
using LANBEFEN.Application;

namespace DI.WebService
{
    /// <summary>
    /// The server's side of <see cref="WorkspaceInterface"/>, made for each call with the call's session.
    /// </summary>
    public class ServerWorkspace : WorkspaceInterface
    {
        private readonly RSACryptoServiceProvider _keyPair;
        private readonly IDictionary<string, string> _users;

        /// <summary>
        /// A workspace for one call of <paramref name="session"/>, or of no session.
        /// </summary>
        public ServerWorkspace(RSACryptoServiceProvider keyPair, IDictionary<string, string> users, Session session)
        {
            _keyPair = keyPair;
            _users = users;
            Session = session;
        }

        /// <summary>
        /// The session after the call: a new one after Login2, none after Logout.
        /// </summary>
        public Session Session { get; private set; }

        /// <summary>
        /// The public half of the server's key pair.
        /// </summary>
        public override RSAParameters GetPublicKey()
        {
            return _keyPair.ExportParameters(false);
        }

        /// <summary>
        /// Starts a session for a known user with the right password.
        /// </summary>
        public override User Login2(LoginParameters lp)
        {
            string password;
            if (lp.username == null || !_users.TryGetValue(lp.username, out password) || password != lp.password)
                throw new ApplicationException("Invalid user name or password.");
            Session = new Session(lp);
            return new User { username = lp.username };
        }

        /// <summary>
        /// Nothing more: every call of a live session keeps it alive.
        /// </summary>
        public override void KeepAlive()
        {
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        public override void Logout()
        {
            Session = null;
        }
    }

    /// <summary>
    /// A logged-in session: its key, whether it asked for trace, and when it last called.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// A new session for the given login.
        /// </summary>
        public Session(LoginParameters lp)
        {
            Id = Guid.NewGuid().ToString("N");
            Key = lp.sessionKeyForXml;
            Trace = lp.trace;
            LastCall = DateTime.Now;
        }

        /// <summary>
        /// The value of the session's cookie.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The session key.
        /// </summary>
        public SessionKeyClass Key { get; private set; }

        /// <summary>
        /// Whether each answer carries the server's trace.
        /// </summary>
        public bool Trace { get; private set; }

        /// <summary>
        /// When the session last called.
        /// </summary>
        public DateTime LastCall { get; set; }
    }
}
