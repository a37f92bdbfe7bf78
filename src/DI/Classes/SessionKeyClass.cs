using System;

namespace DI.Classes
{
    /// <summary>
    /// The TripleDES key and IV of a session, made by the client and sent with Login2.
    /// </summary>
    [Serializable]
    public class SessionKeyClass
    {
        /// <summary>
        /// Holds the given key and IV.
        /// </summary>
        public SessionKeyClass(byte[] key, byte[] iv)
        {
            Key = key;
            IV = iv;
        }

        /// <summary>
        /// The TripleDES key.
        /// </summary>
        public byte[] Key { get; private set; }

        /// <summary>
        /// The TripleDES initialization vector.
        /// </summary>
        public byte[] IV { get; private set; }
    }
}
