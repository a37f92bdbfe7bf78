using System;
using DI.Classes;

namespace LANBEFEN.Application
{
    /// <summary>
    /// What Login2 takes: the user, the client and the session key.
    /// </summary>
    [Serializable]
    public class LoginParameters
    {
        public string username;
        public string password;
        public string billingCode;
        public string application;
        public int clientVersion;
        /// <summary>
        /// The session's timeout, in seconds.
        /// </summary>
        public int timeout;
        /// <summary>
        /// The key that the server uses for the session's calls.
        /// </summary>
        public SessionKeyClass sessionKeyForXml;
        public bool profile;
        /// <summary>
        /// Whether the server sends its trace with each answer.
        /// </summary>
        public bool trace;
        public bool messaging;
    }
}
