/*
 * Holds a binary payload with a MIME type and an optional source file name as a message, and
 * converts it to and from a binary stream. Serialize and Deserialize write and read the same
 * fields in the same order after the base fields, so the two must change together. The Load
 * methods replace the payload in place and work out a MIME type by sniffing the bytes when none is
 * given. The constructor instead falls back to a generic type.
 */
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Utility;
using System.IO;
using System;

namespace SegmentedContextBuffer.Messages
{
    public class BinaryMessage : MessageBase
    {
        private const string DEFAULT_MIMETYPE = "application/octet-stream";

        public string SourceFileName { get; protected set; }    // Name of file, if loaded from disk
        public string MimeType { get; set; }    // Standard MIME type (e.g., application/pdf, audio/mp3)        
        public byte[] Data { get; set; }   // Raw binary content

        /// <summary>
        /// Reports the base64-encoded size rather than the byte count, because segments budget in
        /// characters. For 10 bytes, (10 + 2) / 3 = 4 groups, and 4 times 4 gives 16.
        /// </summary>
        public override int Length
        {
            get
            {
                if (Data == null || Data.Length == 0) return 0;
                // Approximate size in chars for base64 encoding
                return ((Data.Length + 2) / 3) * 4;
            }
        }
        public BinaryMessage(MessageRoles role, byte[] data, string? mimeType = null) : base(role)
        {
            Data = data;
            MimeType = string.IsNullOrWhiteSpace(mimeType) ? DEFAULT_MIMETYPE : mimeType;
        }

        public override MessageTypes TypeId => MessageTypes.Binary;

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            WriteString(writer, SourceFileName ?? string.Empty);
            WriteString(writer, MimeType);
            // The length prefix lets Deserialize read back exactly the payload bytes; a null
            // payload is written as an empty one.
            writer.Write(Data?.Length ?? 0);
            writer.Write(Data ?? []);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            // Reads follow the exact field order that Serialize writes, so any mismatch would
            // misalign every later field.
            SourceFileName = ReadString(reader, MESSAGE_MAXLEN);
            MimeType = ReadString(reader, MESSAGE_MAXLEN);
            int length = reader.ReadInt32();
            Data = reader.ReadBytes(length);
        }

        public virtual void LoadFromBytes(MessageRoles role, byte[] data, string? mimeType = null)
        {
            Role = role;
            Data = data;
            SourceFileName = null;
            MimeType = string.IsNullOrWhiteSpace(mimeType) ? MimeTypeUtils.GuessMimeTypeFromBytes(Data) : mimeType;
        }

        public virtual void LoadFromStream(MessageRoles role, Stream input, string? mimeType = null)
        {
            Role = role;
            // Copies from the stream's current position to its end. The input stream is neither
            // rewound nor disposed here; only the temporary memory stream is.
            using var ms = new MemoryStream();
            input.CopyTo(ms);
            Data = ms.ToArray();
            SourceFileName = null;
            MimeType = string.IsNullOrWhiteSpace(mimeType) ? MimeTypeUtils.GuessMimeTypeFromBytes(Data) : mimeType;
        }

        public virtual void LoadFromFile(MessageRoles role, string filePath, string? mimeType = null)
        {
            Data = File.ReadAllBytes(filePath);
            SourceFileName = Path.GetFileName(filePath);
            MimeType = string.IsNullOrWhiteSpace(mimeType) ? MimeTypeUtils.GuessMimeTypeFromBytes(Data) : mimeType;
            Role = role;
        }
    }
}
