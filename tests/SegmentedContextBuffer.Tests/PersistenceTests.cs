/*
 * Round-trips a sample ContextBuffer through SaveToFile and ContextBufferPersistence.LoadFromFile.
 * It checks segment order, kind, MaxChars, access, priority, required flag and every message
 * type's fields. It corrupts single bytes of the saved file to check that loading rejects them. It
 * also checks that DeepClone copies a segment's settings and messages.
 */
using SegmentedContextBuffer.Context;
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Extensions;
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.Segments;
using SegmentedContextBuffer.Utility;
using Xunit;

namespace SegmentedContextBuffer.Tests
{
    public class PersistenceTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test writes its own file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ctxbuf");

        private static ContextBuffer Sample()
        {
            ContextBuffer buffer = new ContextBuffer();
            FixedSegment profile = new FixedSegment("profile", 50) { Priority = 2, Required = true };
            profile.Append(new ChatMessage(MessageRoles.System, "Be brief."));
            profile.Append(new ChatMessage(MessageRoles.User, "Hi é"));
            // Access is set after the appends because a Locked segment refuses Append.
            profile.Access = SegmentAccessTypes.Read | SegmentAccessTypes.Locked;
            LimitedSegment media = new LimitedSegment("media", 100) { Priority = 7 };
            media.Append(new ImageMessage(MessageRoles.Assistant, [1, 2, 3, 4], "image/gif", "a dot"));
            media.Append(new BinaryMessage(MessageRoles.Developer, [9, 8], "application/pdf"));
            buffer.AddSegment(profile);
            buffer.AddSegment(media);
            // The chat segment keeps its default settings, which the load test expects as priority
            // 5 and not required.
            buffer.AddSegment(new RollingSegment("chat", 30));
            return buffer;
        }

        [Fact]
        public void SaveAndLoadKeepSegmentsMetadataAndEveryMessageType()
        {
            Sample().SaveToFile(this._path);
            ContextBuffer loaded = ContextBufferPersistence.LoadFromFile(this._path);

            List<SegmentBase> segments = loaded.AllSegments.ToList();
            Assert.Equal(["profile", "media", "chat"], segments.Select(s => s.Name));
            Assert.Equal([SegmentTypes.Fixed, SegmentTypes.Limited, SegmentTypes.Rolling], segments.Select(s => s.Type));
            Assert.Equal([50, 100, 30], segments.Select(s => s.MaxChars));
            Assert.Equal([2, 7, 5], segments.Select(s => s.Priority));
            Assert.Equal([true, false, false], segments.Select(s => s.Required));
            Assert.Equal(SegmentAccessTypes.Read | SegmentAccessTypes.Locked, segments[0].Access);
            // The media segment's access was never set, so Read | Append is its default, kept
            // through the round trip.
            Assert.Equal(SegmentAccessTypes.Read | SegmentAccessTypes.Append, segments[1].Access);

            List<MessageBase> chat = segments[0].GetMessages();
            Assert.Equal(MessageRoles.User, chat[1].Role);
            // "Hi é" checks that non-ASCII text survives the string encoding.
            Assert.Equal(["Be brief.", "Hi é"], chat.Cast<ChatMessage>().Select(m => m.Text));

            List<MessageBase> media = segments[1].GetMessages();
            ImageMessage image = Assert.IsType<ImageMessage>(media[0]);
            Assert.Equal((MessageRoles.Assistant, "image/gif", "a dot"), (image.Role, image.MimeType, image.AltText));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, image.Data);
            BinaryMessage binary = Assert.IsType<BinaryMessage>(media[1]);
            Assert.Equal((MessageRoles.Developer, "application/pdf"), (binary.Role, binary.MimeType));
            Assert.Equal(new byte[] { 9, 8 }, binary.Data);

            // An empty segment loads as an empty message list.
            Assert.Empty(segments[2].GetMessages());
        }

        [Theory]
        [InlineData(0, (byte)'X')]
        [InlineData(6, (byte)2)]
        [InlineData(28, (byte)9)]
        public void LoadRefusesWrongMagicVersionAndMessageType(int offset, byte value)
        {
            // Offset 28 is the first message's type id: 7 header bytes, 2 for the segment count,
            // 2 + 7 for the name "profile", 1 type, 4 MaxChars, 1 access, 1 priority, 1 required, 2 count.
            Sample().SaveToFile(this._path);
            byte[] bytes = File.ReadAllBytes(this._path);
            // Confirms the layout the offsets assume before corrupting; if the format shifts, this
            // assertion fails first instead of a corrupted byte landing somewhere harmless.
            Assert.Equal((byte)MessageTypes.Chat, bytes[28]);
            // Offset 0 lies at the start of the header and 6 is its last byte; at 28 the test
            // expects type id 9 to be rejected as no known message type.
            bytes[offset] = value;
            File.WriteAllBytes(this._path, bytes);

            Assert.Throws<InvalidDataException>(() => ContextBufferPersistence.LoadFromFile(this._path));
        }

        [Fact]
        public void DeepCloneKeepsMetadataAndCopiesMessages()
        {
            SegmentBase original = Sample().GetSegment("profile");

            SegmentBase clone = original.DeepClone();

            Assert.Equal((original.Name, original.Type, original.MaxChars, original.Access, original.Priority, original.Required),
                (clone.Name, clone.Type, clone.MaxChars, clone.Access, clone.Priority, clone.Required));
            ChatMessage copied = (ChatMessage)clone.GetMessages()[0];
            ChatMessage source = (ChatMessage)original.GetMessages()[0];
            Assert.NotSame(source, copied);
            Assert.Equal((source.Role, source.Text), (copied.Role, copied.Text));
            // Changing the copy leaves the source text intact, so messages are copied, not shared.
            copied.Text = "changed";
            Assert.Equal("Be brief.", source.Text);

            // The cloned image keeps its ImageMessage type and AltText, not just the BinaryMessage
            // fields.
            BinaryMessage image = (BinaryMessage)Sample().GetSegment("media").DeepClone().GetMessages()[0];
            Assert.Equal(("image/gif", "a dot"), (image.MimeType, ((ImageMessage)image).AltText));
        }
    }
}
