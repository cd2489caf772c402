using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using SegmentedContextBuffer.Context;
using SegmentedContextBuffer.Segments;
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Messages;

namespace SegmentedContextBuffer.Extensions
{
    /// <summary>
    /// Provides persistence capabilities for ContextBuffer, allowing saving and loading
    /// context buffers in a custom binary format.
    /// </summary>
    public static class ContextBufferPersistence
    {
        // TAGGED MESSAGE FORMAT
        // Sections: Magic header, version byte, segment count (ushort), then per segment:
        // - Segment: Name (string), Type (byte), MaxLength (uint), Access (byte), 
        //   Priority (byte), IsRequired (bool), Message Count (ushort)
        // Each message: Type id (byte), followed by the message's own serialized data


        private const string MAGIC = "CTXBUF";       // Magic header for file format identification
        /// <summary>
        /// LoadFromFile rejects any other version byte, so any change to the layout must bump this.
        /// </summary>
        private const byte VERSION = 1;              // Current file format version


        /// <summary>
        /// Saves the context buffer to a file in a custom binary format using explicit Write() calls.
        /// </summary>
        /// <param name="buffer">The ContextBuffer to save.</param>
        /// <param name="path">The file path to save to.</param>
        /// <exception cref="ArgumentNullException">Thrown if path is null.</exception>
        /// <exception cref="ArgumentException">Thrown if path is empty.</exception>
        /// <exception cref="IOException">Thrown if file operations fail.</exception>
        public static void SaveToFile(this ContextBuffer buffer, string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: false))
            {
                // Write magic header
                writer.Write(Encoding.ASCII.GetBytes(MAGIC));  // 6 bytes
                // The header is 7 bytes: 6 ASCII magic bytes and 1 version byte.
                writer.Write(VERSION);                          // 1 byte

                // Write segment count
                writer.Write((ushort)buffer.AllSegments.Count);

                // Write each segment
                foreach (var segment in buffer.AllSegments)
                {
                    // Segment metadata
                    WriteString(writer, segment.Name);
                    // The byte cast keeps only values up to 255; the defined types are 1 to 3.
                    writer.Write((byte)segment.Type.Value);           // SmartEnum<int> → write .Value
                    // A negative MaxChars would be stored as a large uint; the reader casts it
                    // back to int.
                    writer.Write((uint)segment.MaxChars);
                    // Access flags fit in one byte; defined bits go up to 8.
                    writer.Write((byte)segment.Access);          // Flags → write as byte
                    // Only 0 to 255 survive the cast; higher or negative priorities are stored
                    // modulo 256.
                    writer.Write((byte)segment.Priority);
                    // Written as a 1-byte bool.
                    writer.Write(segment.Required);

                    // Message count and messages
                    var messages = segment.GetMessages();
                    // Counts above 65535 wrap in the cast and will not match the number of
                    // messages written.
                    writer.Write((ushort)messages.Count);

                    foreach (var msg in messages)
                    {
                        // The enum type id goes before each message body, so a reader can tell
                        // which message class to build.
                        writer.Write((byte)msg.TypeId);
                        // The message body carries its own layout and has no length prefix, so a
                        // reader must decode it fully to find the next message.
                        msg.Serialize(writer);
                    }
                }
            }
        }


        /// <summary>
        /// Loads a context buffer from a file in a custom binary format using explicit Read() calls.
        /// </summary>
        /// <param name="path">The file path to load from.</param>
        /// <returns>The loaded ContextBuffer.</returns>
        /// <exception cref="ArgumentNullException">Thrown if path is null.</exception>
        /// <exception cref="ArgumentException">Thrown if path is empty.</exception>
        /// <exception cref="FileNotFoundException">Thrown if the file doesn't exist.</exception>
        /// <exception cref="InvalidDataException">Thrown if the file format is invalid or unsupported.</exception>
        /// <exception cref="IOException">Thrown if file operations fail.</exception>
        public static ContextBuffer LoadFromFile(string path)
        {
            // FileMode.Open throws FileNotFoundException if the file does not exist.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: false))
            {
                // Verify magic header
                string magic = Encoding.ASCII.GetString(reader.ReadBytes(MAGIC.Length));

                // A short file gives fewer than 6 bytes here, so it fails this check rather than
                // throwing end of stream.
                if (magic != MAGIC)
                {
                    throw new InvalidDataException("Invalid CTXBUF file (magic mismatch)");
                }

                // Check version
                byte version = reader.ReadByte();

                // Only an exact version match is accepted; there is no upgrade path.
                if (version != VERSION)
                {
                    throw new InvalidDataException($"Unsupported CTXBUF file version: {version}");
                }

                // Create new buffer
                ContextBuffer buffer = new ContextBuffer();

                // Read segment count
                ushort segmentCount = reader.ReadUInt16();

                // Read each segment
                for (int i = 0; i < segmentCount; i++)
                {
                    // Fields are read in the same order SaveToFile writes them, and any change to
                    // either side must be made to both.
                    string name = ReadString(reader);
                    // FromValue throws for a byte that matches no defined segment type.
                    SegmentTypes type = SegmentTypes.FromValue(reader.ReadByte());
                    // Reverses the uint write; values above int.MaxValue come back negative.
                    int maxChars = (int)reader.ReadUInt32();
                    // The cast does not check that the byte holds defined flags.
                    SegmentAccessTypes access = (SegmentAccessTypes)reader.ReadByte();
                    int priority = reader.ReadByte();
                    bool required = reader.ReadBoolean();
                    ushort messageCount = reader.ReadUInt16();

                    // Create list of messages
                    List<MessageBase> messages = new List<MessageBase>();

                    // Read messages
                    for (int m = 0; m < messageCount; m++)
                    {
                        // The type id names the message class, whose Deserialize reads its body.
                        MessageBase message = (MessageTypes)reader.ReadByte() switch
                        {
                            MessageTypes.Chat => new ChatMessage(MessageRoles.None, string.Empty),
                            MessageTypes.Binary => new BinaryMessage(MessageRoles.None, []),
                            MessageTypes.Image => new ImageMessage(MessageRoles.None, [], null),
                            var typeId => throw new InvalidDataException($"Unknown message type: {typeId}")
                        };
                        message.Deserialize(reader);
                        messages.Add(message);
                    }

                    // Create segment of appropriate type
                    SegmentBase segment;

                    // The match is on the SmartEnum name, so renaming a type's name breaks
                    // loading.
                    switch (type.Name)
                    {
                        case nameof(SegmentTypes.Fixed):
                            segment = new FixedSegment(name, maxChars);
                            break;
                        case nameof(SegmentTypes.Rolling):
                            segment = new RollingSegment(name, maxChars);
                            break;
                        case nameof(SegmentTypes.Limited):
                            segment = new LimitedSegment(name, maxChars);
                            break;
                        default:
                            throw new InvalidDataException($"Unknown segment type: {type.Name}");
                    }

                    // Restore metadata
                    segment.Access = access;
                    // Priority and the other metadata are set after construction, so constructor
                    // defaults are overwritten.
                    segment.Priority = priority;
                    // Required affects ordering and trimming in GenerateContextPlainText.
                    segment.Required = required;

                    // Replace default message with serialized messages
                    segment.ReplaceWithoutAccessControl(messages);

                    // Add to buffer
                    buffer.AddSegment(segment);
                }

                // MaxChars, OverflowPolicy and the token settings are not stored in the file; the
                // loaded buffer has the defaults.
                return buffer;
            }
        }


        /// <summary>
        /// Writes a string with length prefix.
        /// </summary>
        private static void WriteString(BinaryWriter writer, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);

            // Names longer than 65535 UTF-8 bytes wrap in the ushort cast and corrupt the file.
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }


        /// <summary>
        /// Reads a string with length prefix.
        /// </summary>
        private static string ReadString(BinaryReader reader)
        {
            // A 2-byte prefix, so the largest name is 65535 bytes.
            int length = reader.ReadUInt16();

            byte[] bytes = reader.ReadBytes(length);

            return Encoding.UTF8.GetString(bytes);
        }
    }
}
