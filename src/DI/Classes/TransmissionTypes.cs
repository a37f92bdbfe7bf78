using System;

namespace DI.Classes
{
    /// <summary>
    /// How a call's arguments and result are encrypted on the wire.
    /// </summary>
    public enum EnumEncryptionType
    {
        None,
        ManagedRSA,
        SessionKey
    }

    /// <summary>
    /// How a call's arguments and result are compressed on the wire.
    /// </summary>
    public enum EnumCompressionType
    {
        None,
        GZip
    }

    /// <summary>
    /// How a call's arguments and result are serialized on the wire.
    /// </summary>
    public enum EnumSerializationType
    {
        Binary
    }

    /// <summary>
    /// Names the encryption of a call; without it a call travels under the session key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EncryptionAttribute : Attribute
    {
        /// <summary>
        /// The default: the session key.
        /// </summary>
        public EncryptionAttribute() : this(EnumEncryptionType.SessionKey) { }

        /// <summary>
        /// The given encryption.
        /// </summary>
        public EncryptionAttribute(EnumEncryptionType encryptionType)
        {
            EncryptionType = encryptionType;
        }

        /// <summary>
        /// The encryption of the call.
        /// </summary>
        public EnumEncryptionType EncryptionType { get; private set; }
    }

    /// <summary>
    /// Names the compression of a call; without it a call is gzipped.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CompressionAttribute : Attribute
    {
        /// <summary>
        /// The default: GZip.
        /// </summary>
        public CompressionAttribute() : this(EnumCompressionType.GZip) { }

        /// <summary>
        /// The given compression.
        /// </summary>
        public CompressionAttribute(EnumCompressionType compressionType)
        {
            CompressionType = compressionType;
        }

        /// <summary>
        /// The compression of the call.
        /// </summary>
        public EnumCompressionType CompressionType { get; private set; }
    }

    /// <summary>
    /// Names the serialization of a call; without it a call is serialized as binary.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SerializationAttribute : Attribute
    {
        /// <summary>
        /// The default: binary.
        /// </summary>
        public SerializationAttribute() : this(EnumSerializationType.Binary) { }

        /// <summary>
        /// The given serialization.
        /// </summary>
        public SerializationAttribute(EnumSerializationType serializationType)
        {
            SerializationType = serializationType;
        }

        /// <summary>
        /// The serialization of the call.
        /// </summary>
        public EnumSerializationType SerializationType { get; private set; }
    }
}
