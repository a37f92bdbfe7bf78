using System;

namespace LANBEFEN.Application
{
    /// <summary>
    /// The user that Login2 logged in.
    /// </summary>
    [Serializable]
    public class User
    {
        /// <summary>
        /// The user's name.
        /// </summary>
        public string username;
    }
}
