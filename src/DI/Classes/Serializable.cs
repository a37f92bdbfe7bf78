using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace DI.Classes
{
    /// <summary>
    /// The arguments or result of one call as they travel: a header naming the encryption,
    /// compression and serialization, then <see cref="ac"/> with those steps applied.
    /// </summary>
    public class Serializable
    {
        /// <summary>
        /// What travels: the call's arguments, or its result.
        /// </summary>
        public ArgumentsContainer ac = new ArgumentsContainer();

        /// <summary>
        /// An empty call that will travel in the given ways.
        /// </summary>
        public Serializable(EnumEncryptionType encryptionType, EnumCompressionType compressionType, EnumSerializationType serializationType)
        {
            EncryptionType = encryptionType;
            CompressionType = compressionType;
            SerializationType = serializationType;
        }

        /// <summary>
        /// How <see cref="ac"/> is encrypted.
        /// </summary>
        public EnumEncryptionType EncryptionType { get; private set; }

        /// <summary>
        /// How <see cref="ac"/> is compressed.
        /// </summary>
        public EnumCompressionType CompressionType { get; private set; }

        /// <summary>
        /// How <see cref="ac"/> is serialized.
        /// </summary>
        public EnumSerializationType SerializationType { get; private set; }

        /// <summary>
        /// Writes the header, then <see cref="ac"/> serialized, compressed and encrypted.
        /// </summary>
        /// <param name="provider">Holds the key for ManagedRSA.</param>
        /// <param name="sessionKey">The key for SessionKey.</param>
        /// <param name="trace">Notes each step.</param>
        /// <returns>The stream, at position 0.</returns>
        public Stream ToStream(RSACryptoServiceProvider provider, SessionKeyClass sessionKey, Trace trace)
        {
            MemoryStream serialized = new MemoryStream();
            new BinaryFormatter().Serialize(serialized, ac);
            byte[] bytes = serialized.ToArray();
            trace.Note("Serialized (" + SerializationType + "): " + bytes.Length + " bytes");
            if (CompressionType == EnumCompressionType.GZip)
            {
                MemoryStream compressed = new MemoryStream();
                using (GZipStream zip = new GZipStream(compressed, CompressionMode.Compress))
                    zip.Write(bytes, 0, bytes.Length);
                bytes = compressed.ToArray();
                trace.Note("Compressed (GZip): " + bytes.Length + " bytes");
            }
            bytes = Crypt(bytes, provider, sessionKey, true);
            trace.Note("Encrypted (" + EncryptionType + "): " + bytes.Length + " bytes");

            MemoryStream stream = new MemoryStream();
            stream.WriteByte((byte)EncryptionType);
            stream.WriteByte((byte)CompressionType);
            stream.WriteByte((byte)SerializationType);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Reads a header and undoes each step that it names.
        /// </summary>
        /// <param name="stream">What <see cref="ToStream"/> wrote.</param>
        /// <param name="provider">Holds the private key for ManagedRSA.</param>
        /// <param name="sessionKey">The key for SessionKey.</param>
        /// <param name="trace">Notes each step.</param>
        public static Serializable FromStream(Stream stream, RSACryptoServiceProvider provider, SessionKeyClass sessionKey, Trace trace)
        {
            Serializable serializable = new Serializable((EnumEncryptionType)stream.ReadByte(),
                (EnumCompressionType)stream.ReadByte(), (EnumSerializationType)stream.ReadByte());
            MemoryStream rest = new MemoryStream();
            stream.CopyTo(rest);

            byte[] bytes = serializable.Crypt(rest.ToArray(), provider, sessionKey, false);
            trace.Note("Decrypted (" + serializable.EncryptionType + "): " + bytes.Length + " bytes");
            Stream serialized = new MemoryStream(bytes);
            if (serializable.CompressionType == EnumCompressionType.GZip)
            {
                serialized = new GZipStream(serialized, CompressionMode.Decompress);
                trace.Note("Decompressing (GZip)");
            }
            serializable.ac = (ArgumentsContainer)new BinaryFormatter().Deserialize(serialized);
            trace.Note("Deserialized (" + serializable.SerializationType + ")");
            return serializable;
        }

        private byte[] Crypt(byte[] bytes, RSACryptoServiceProvider provider, SessionKeyClass sessionKey, bool encrypt)
        {
            switch (EncryptionType)
            {
                case EnumEncryptionType.ManagedRSA:
                    // PKCS#1 v1.5 takes at most KeySize/8 - 11 bytes a block and gives KeySize/8.
                    int blockSize = encrypt ? provider.KeySize / 8 - 11 : provider.KeySize / 8;
                    MemoryStream output = new MemoryStream();
                    for (int offset = 0; offset < bytes.Length; offset += blockSize)
                    {
                        byte[] block = new byte[Math.Min(blockSize, bytes.Length - offset)];
                        Array.Copy(bytes, offset, block, 0, block.Length);
                        block = encrypt ? provider.Encrypt(block, false) : provider.Decrypt(block, false);
                        output.Write(block, 0, block.Length);
                    }
                    return output.ToArray();
                case EnumEncryptionType.SessionKey:
                    using (TripleDES des = TripleDES.Create())
                    using (ICryptoTransform transform = encrypt
                        ? des.CreateEncryptor(sessionKey.Key, sessionKey.IV)
                        : des.CreateDecryptor(sessionKey.Key, sessionKey.IV))
                        return transform.TransformFinalBlock(bytes, 0, bytes.Length);
                default:
                    return bytes;
            }
        }
    }

    /// <summary>
    /// The part of a <see cref="Serializable"/> that travels.
    /// </summary>
    [Serializable]
    public class ArgumentsContainer
    {
        /// <summary>
        /// The call's arguments.
        /// </summary>
        public object[] Arguments;

        /// <summary>
        /// The call's result.
        /// </summary>
        public object Result;
    }
}
