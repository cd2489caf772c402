using System.IO;
using SegmentedContextBuffer.Enums;

namespace SegmentedContextBuffer.Messages
{
    /// <summary>
    /// Represents a plain-text chat message.
    /// </summary>
    public class ChatMessage : MessageBase
    {
        /// <inheritdoc />
        public override MessageTypes TypeId => MessageTypes.Chat;


        /// <summary>
        /// Gets the text length in chars, the unit the segments count against MaxChars.
        /// </summary>
        public override int Length => this.Text?.Length ?? 0;


        /// <summary>
        /// Gets or sets the text of the message.
        /// </summary>
        public string Text { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="ChatMessage"/> class.
        /// </summary>
        /// <param name="role">The role of the message.</param>
        /// <param name="text">The text of the message.</param>
        public ChatMessage(MessageRoles role, string text) : base(role)
        {
            this.Text = text;
        }


        /// <inheritdoc />
        public override void Serialize(BinaryWriter writer)
        {
            // Order must match Deserialize: base fields first, then the text.
            base.Serialize(writer);

            WriteString(writer, this.Text ?? string.Empty);
        }


        /// <inheritdoc />
        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            this.Text = ReadString(reader);
        }
    }
}
