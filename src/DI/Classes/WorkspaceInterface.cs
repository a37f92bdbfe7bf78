using System;
using System.Security.Cryptography;
using LANBEFEN.Application;

namespace DI.Classes
{
    /// <summary>
    /// The calls that the workspace web service answers. The client stands a transparent
    /// proxy in for it; the attributes on each call say how its arguments travel.
    /// </summary>
    public abstract class WorkspaceInterface : MarshalByRefObject
    {
        /// <summary>
        /// The public half of the server's key pair; sent in clear, as no key exists yet.
        /// </summary>
        [Encryption(EnumEncryptionType.None)]
        public abstract RSAParameters GetPublicKey();

        /// <summary>
        /// Starts a session; the parameters carry the session key, so they travel under the server's public key.
        /// </summary>
        [Encryption(EnumEncryptionType.ManagedRSA)]
        public abstract User Login2(LoginParameters lp);

        /// <summary>
        /// Keeps the session alive.
        /// </summary>
        public abstract void KeepAlive();

        /// <summary>
        /// Ends the session.
        /// </summary>
        public abstract void Logout();
    }
}
