using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.PluginInterfaces;
using SegmentedContextBuffer.Segments;

namespace SegmentedContextBuffer.Tests
{
    /// <summary>
    /// The caller's formatter: a chat message as its text, any other message by its MIME type.
    /// </summary>
    public class TestFormatter : IMessageFormatter
    {
        public bool IsSupportedMessageRole(MessageRoles role) => true;

        public string FormatText(MessageBase message) =>
            message is ChatMessage chat ? chat.Text : ((BinaryMessage)message).MimeType;

        public object FormatPayload(MessageBase message) => FormatText(message);

        // A segment named "empty" gives null, which the payload must skip.
        public IEnumerable<object> FormatSegmentPayload(SegmentBase segment) =>
            segment.Name == "empty" ? null : segment.GetMessages().Select(FormatPayload);

        public static ChatMessage Chat(string text) => new ChatMessage(MessageRoles.User, text);
    }
}
