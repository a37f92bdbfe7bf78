using System;

namespace DI.Classes
{
    /// <summary>
    /// What the server answers in place of a result when a call fails.
    /// </summary>
    [Serializable]
    public class ExceptionInfo
    {
        /// <summary>
        /// The message of the failure.
        /// </summary>
        public string Message { get; set; }
    }
}
