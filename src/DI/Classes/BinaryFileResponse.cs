using System;

namespace DI.Classes
{
    /// <summary>
    /// A result that is a file; its bytes travel in the attachment after the result.
    /// </summary>
    [Serializable]
    public class BinaryFileResponse
    {
        /// <summary>
        /// The file's bytes.
        /// </summary>
        public byte[] BinaryContent { get; set; }
    }
}
