using System.IO;
using System.Text;
using SegmentedContextBuffer.Enums;

namespace SegmentedContextBuffer.Messages
{
    /// <summary>
    /// Base class for all message types in the context buffer.
    /// </summary>
    public abstract class MessageBase
    {
        /// <summary>
        /// Upper bound on a length prefix accepted by ReadString; 256 * 1024 = 262144 bytes.
        /// </summary>
        protected const int MESSAGE_MAXLEN = 256 * 1024;  // 256 KiB UTF-8 text (tool results, bash output, etc)


        /// <summary>
        /// Gets the type identifier for this message.
        /// </summary>
        public abstract MessageTypes TypeId {get; }


        /// <summary>
        /// Gets the length of the message in bytes when serialized.
        /// </summary>
        public abstract int Length {get; }


        /// <summary>
        /// Gets or sets the role of this message (e.g. System, User, Assistant).
        /// </summary>
        public MessageRoles Role { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBase"/> class.
        /// </summary>
        /// <param name="role">The role of this message.</param>
        public MessageBase(MessageRoles role)
        {
            this.Role = role;
        }


        /// <summary>
        /// Serializes this message to the provided BinaryWriter.
        /// </summary>
        /// <param name="writer">The BinaryWriter to write to.</param>
        public virtual void Serialize(BinaryWriter writer)
        {
            // The role is written as its 4-byte int value and must come first, because Deserialize
            // reads it back with ReadInt32.
            writer.Write(this.Role.Value);
        }


        /// <summary>
        /// Deserializes this message from the provided BinaryReader.
        /// </summary>
        /// <param name="reader">The BinaryReader to read from.</param>
        public virtual void Deserialize(BinaryReader reader)
        {
            // FromValue throws if the stored int matches no defined role.
            this.Role = MessageRoles.FromValue(reader.ReadInt32());
        }


        /// <summary>
        /// Writes a string to the provided BinaryWriter with UTF-8 encoding.
        /// </summary>
        /// <param name="writer">The BinaryWriter to write to.</param>
        /// <param name="value">The string value to write.</param>
        protected static void WriteString(BinaryWriter writer, string value)
        {
            // The prefix counts UTF-8 bytes, not chars: "é" is 1 char but 2 bytes.
            byte[] buf = Encoding.UTF8.GetBytes(value);

            // A 4-byte int length prefix, unlike the 2-byte prefix used for segment names in the
            // file format.
            writer.Write(buf.Length);
            writer.Write(buf);
        }


        /// <summary>
        /// Reads a string from the provided BinaryReader with UTF-8 encoding.
        /// </summary>
        /// <param name="reader">The BinaryReader to read from.</param>
        /// <returns>The string read from the BinaryReader.</returns>
        protected static string ReadString(BinaryReader reader, int maxLength = MESSAGE_MAXLEN)
        {
            // Only the upper bound is checked here.
            int len = reader.ReadInt32();

            if (len > maxLength)
            {
                // Thrown before allocating, so a corrupt prefix cannot force a large buffer.
                throw new InvalidDataException($"ReadString() encountered oversized string: {len} bytes");
            }

            // ReadBytes may return fewer bytes at the end of the stream, which gives a shorter
            // string without throwing.
            byte[] buf = reader.ReadBytes(len);

            return Encoding.UTF8.GetString(buf);
        }
    }
}
