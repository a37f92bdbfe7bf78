// Stand-in for Microsoft.Web.Services2.Attachments (WSE 2.0), which no registry serves: only what the client calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.Web.Services2.Attachments
{
    /// <summary>
    /// One attachment: a content type and its bytes.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// An attachment of the given type over the given stream.
        /// </summary>
        public Attachment(string contentType, Stream stream)
        {
            ContentType = contentType;
            Stream = stream;
        }

        /// <summary>
        /// The content type.
        /// </summary>
        public string ContentType { get; private set; }

        /// <summary>
        /// The content.
        /// </summary>
        public Stream Stream { get; private set; }
    }

    /// <summary>
    /// The attachments of a request or response, in order.
    /// </summary>
    public class AttachmentCollection : Collection<Attachment>
    {
    }

    /// <summary>
    /// The body of a request or response: records of a content type (a length-prefixed
    /// string), then an Int32 length and that many bytes; the SOAP envelope first, then each attachment.
    /// </summary>
    public static class AttachmentRecords
    {
        /// <summary>
        /// Writes the rest of the attachment's stream as one record.
        /// </summary>
        public static void Write(Stream body, Attachment attachment)
        {
            MemoryStream content = new MemoryStream();
            attachment.Stream.CopyTo(content);
            BinaryWriter writer = new BinaryWriter(body);
            writer.Write(attachment.ContentType);
            writer.Write((int)content.Length);
            writer.Write(content.GetBuffer(), 0, (int)content.Length);
            writer.Flush();
        }

        /// <summary>
        /// Reads every record to the end of the body; each stream is a publicly visible
        /// MemoryStream over exactly its bytes.
        /// </summary>
        public static List<Attachment> Read(Stream body)
        {
            MemoryStream all = new MemoryStream();
            body.CopyTo(all);
            all.Position = 0;
            BinaryReader reader = new BinaryReader(all);
            List<Attachment> records = new List<Attachment>();
            while (all.Position < all.Length)
            {
                string contentType = reader.ReadString();
                byte[] bytes = reader.ReadBytes(reader.ReadInt32());
                records.Add(new Attachment(contentType, new MemoryStream(bytes, 0, bytes.Length, false, true)));
            }
            return records;
        }
    }
}
