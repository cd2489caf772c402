/*
 * Exercises ContextBuffer and the three segment kinds through the public API. It covers adding and
 * looking up segments by name, access-flag checks on Append, Replace and Trim, and the MaxChars
 * limit with one separator char counted between messages. It also covers rolling eviction,
 * plain-text ordering and token padding, fitting segments into the buffer's MaxChars, and payload
 * generation. Create and Add build segments, and Texts joins a segment's chat texts with commas
 * for compact assertions.
 */
using SegmentedContextBuffer.Context;
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Exceptions;
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.Segments;
using Xunit;
using static SegmentedContextBuffer.Tests.TestFormatter;

namespace SegmentedContextBuffer.Tests
{
    public class ContextTests
    {
        /// <summary>
        /// Any type string other than "Fixed" or "Rolling" yields a LimitedSegment.
        /// </summary>
        private static SegmentBase Create(string type, string name = "s", int maxChars = 100) => type switch
        {
            "Fixed" => new FixedSegment(name, maxChars),
            "Rolling" => new RollingSegment(name, maxChars),
            _ => new LimitedSegment(name, maxChars)
        };

        /// <summary>
        /// Priority, Required and the messages are set before the segment goes into the buffer;
        /// appending relies on the segment's default access allowing it.
        /// </summary>
        private static T Add<T>(ContextBuffer buffer, T segment, int priority, bool required, params string[] texts)
            where T : SegmentBase
        {
            segment.Priority = priority;
            segment.Required = required;
            foreach (string text in texts) segment.Append(Chat(text));
            buffer.AddSegment(segment);
            return segment;
        }

        private static string Texts(SegmentBase segment) =>
            string.Join(",", segment.GetMessages().Select(m => ((ChatMessage)m).Text));

        [Fact]
        public void BufferAddsGetsAndRemovesSegments()
        {
            ContextBuffer buffer = new ContextBuffer();
            FixedSegment profile = new FixedSegment("profile", 100);
            profile.Append(Chat("hello"));
            buffer.AddSegment(profile);
            buffer.AddSegment(new RollingSegment("chat", 100));
            buffer.AddSegment(new LimitedSegment("notes", 100));

            Assert.Same(profile, buffer.GetSegment("profile"));
            // Only "hello" counts toward TotalLength; the two empty segments add nothing, giving
            // 5.
            Assert.Equal(5, buffer.TotalLength);
            // A second segment with an existing name is rejected, whatever its kind.
            Assert.Throws<InvalidOperationException>(() => buffer.AddSegment(new FixedSegment("chat", 10)));

            buffer.RemoveSegment("chat");
            Assert.Throws<KeyNotFoundException>(() => buffer.GetSegment("chat"));
            Assert.Equal(2, buffer.AllSegments.Count);

            buffer.RemoveAllSegments();
            Assert.Empty(buffer.AllSegments);
        }

        [Theory]
        [InlineData("Fixed", SegmentAccessTypes.Read, false, false, false)]
        [InlineData("Fixed", SegmentAccessTypes.Write, true, true, true)]
        [InlineData("Fixed", SegmentAccessTypes.Append, true, false, false)]
        [InlineData("Limited", SegmentAccessTypes.Write, false, true, true)]
        [InlineData("Limited", SegmentAccessTypes.Append, true, false, false)]
        [InlineData("Rolling", SegmentAccessTypes.Write, false, true, true)]
        [InlineData("Rolling", SegmentAccessTypes.Append, true, false, false)]
        [InlineData("Fixed", SegmentAccessTypes.Write | SegmentAccessTypes.Append | SegmentAccessTypes.Locked, false, false, false)]
        [InlineData("Limited", SegmentAccessTypes.Write | SegmentAccessTypes.Append | SegmentAccessTypes.Locked, false, false, false)]
        [InlineData("Rolling", SegmentAccessTypes.Write | SegmentAccessTypes.Append | SegmentAccessTypes.Locked, false, false, false)]
        public void AccessFlagsGateAppendReplaceAndTrim(string type, SegmentAccessTypes access, bool append, bool replace, bool trim)
        {
            // Locked in any combination refuses all three operations; Write alone lets a
            // FixedSegment also append, while Limited and Rolling need the Append flag for that.
            SegmentBase segment = Create(type);
            segment.Access = access;

            void Check(bool allowed, Action action)
            {
                if (allowed) action();
                else Assert.Throws<SegmentAccessException>(action);
            }

            Check(append, () => segment.Append(Chat("a")));
            Check(replace, () => segment.Replace(new List<MessageBase> { Chat("b") }));
            Check(trim, () => segment.Trim(100));
        }

        [Theory]
        [InlineData("Fixed")]
        [InlineData("Limited")]
        public void FixedAndLimitedRefuseGrowingPastMaxCharsCountingSeparators(string type)
        {
            SegmentBase segment = Create(type, maxChars: 20);
            segment.Access |= SegmentAccessTypes.Write | SegmentAccessTypes.Append;
            segment.Append(Chat("0123456789"));
            segment.Append(Chat("abcde"));

            // 10 + 1 separator + 5 = 16 chars; adding "wxyz" would make 16 + 1 + 4 = 21, over 20,
            // so it is refused and the segment is left unchanged.
            Assert.Throws<SegmentAccessException>(() => segment.Append(Chat("wxyz")));
            Assert.Equal(16, segment.Length);
            Assert.Equal("0123456789,abcde", Texts(segment));

            // "xyz" gives 16 + 1 + 3 = 20, exactly MaxChars, which is allowed.
            segment.Append(Chat("xyz"));
            Assert.Equal(20, segment.Length);

            // Trimming to the current length removes nothing.
            segment.Trim(20);
            Assert.Equal(3, segment.GetMessages().Count);

            // Replace applies the same limit to the whole new list: 21 chars fails, 20 passes.
            Assert.Throws<SegmentAccessException>(() => segment.Replace(new List<MessageBase> { Chat("0123456789"), Chat("abcde"), Chat("wxyz") }));
            segment.Replace(new List<MessageBase> { Chat("0123456789"), Chat("abcde"), Chat("xyz") });
            Assert.Equal(20, segment.Length);
        }

        [Fact]
        public void RollingSegmentEvictsOldestInsteadOfRefusing()
        {
            RollingSegment segment = new RollingSegment("chat", 20);
            segment.Append(Chat("0123456789"));
            segment.Append(Chat("abcde"));
            // 16 + 1 + 5 = 22 exceeds 20, so the oldest message is dropped, leaving 5 + 1 + 5 =
            // 11.
            segment.Append(Chat("vwxyz"));

            Assert.Equal("abcde,vwxyz", Texts(segment));
            Assert.Equal(11, segment.Length);
        }

        [Fact]
        public void PlainTextPutsRequiredFirstThenPriorityAndPads()
        {
            ContextBuffer buffer = new ContextBuffer { CharsPerToken = 4, TokenCacheBlockSize = 8 };
            Add(buffer, new FixedSegment("mid", 100), 3, false, "mid");
            Add(buffer, new FixedSegment("low", 100), 1, false, "first", "second");
            // Required "high" renders first despite its priority 9; the optional segments follow
            // in ascending priority, 1 before 3.
            Add(buffer, new FixedSegment("high", 100), 9, true, "req");

            string expected = "#high\nreq\n#low\nfirst\nsecond\n#mid\nmid\n".Replace("\n", Environment.NewLine);
            Assert.Equal(expected, buffer.GenerateContextPlainText(new TestFormatter(), applyTokenPadding: false));

            string padded = buffer.GenerateContextPlainText(new TestFormatter());
            Assert.StartsWith(expected, padded);
            // Floor(length / 4) tokens are padded up to the next multiple of 8 tokens, 4 chars each.
            int tokens = expected.Length / 4;
            // With "\n" line endings expected is 37 chars and 9 tokens, so 7 more tokens (28
            // chars) bring it to 16 tokens and 65 chars; the outer modulo makes an exact multiple
            // add nothing.
            Assert.Equal(expected.Length + (8 - tokens % 8) % 8 * 4, padded.Length);
        }

        [Theory]
        [InlineData(0, 4)]
        [InlineData(128, 0)]
        public void PaddingIsOffWhenASettingIsZero(int blockSize, int charsPerToken)
        {
            ContextBuffer buffer = new ContextBuffer { TokenCacheBlockSize = blockSize, CharsPerToken = charsPerToken };
            Add(buffer, new FixedSegment("s", 100), 5, false, "text");

            // With either setting zero, asking for padding changes nothing.
            Assert.Equal(buffer.GenerateContextPlainText(new TestFormatter(), false), buffer.GenerateContextPlainText(new TestFormatter(), true));
        }

        [Fact]
        public void PlainTextSkipsOptionalTrimsRequiredAndDropsRequiredThatCannotTrim()
        {
            ContextBuffer buffer = new ContextBuffer { MaxChars = 12 };
            Add(buffer, new FixedSegment("optional", 100), 3, false, "too long to fit");
            Add(buffer, new FixedSegment("small", 100), 4, false, "fits");
            LimitedSegment untrimmable = Add(buffer, new LimitedSegment("untrimmable", 100), 2, true, "more than fits");
            FixedSegment trimmed = Add(buffer, new FixedSegment("trimmed", 100), 1, true, "old-old", "newer");

            // Under MaxChars 12 the required segments come first. "trimmed" loses its oldest
            // message to fit. "untrimmable" is a LimitedSegment whose default access refuses Trim,
            // so it is left out and unchanged. "optional" does not fit and is skipped, yet "small"
            // still fits after it.
            string text = buffer.GenerateContextPlainText(new TestFormatter(), false);

            Assert.Equal("#trimmed\nnewer\n#small\nfits\n".Replace("\n", Environment.NewLine), text);
            // Trimming during rendering changes the segment itself, not a copy.
            Assert.Equal("newer", Texts(trimmed));
            Assert.Equal("more than fits", Texts(untrimmable));
        }

        [Fact]
        public void PayloadFollowsRenderOrderAndSkipsNullBlocks()
        {
            ContextBuffer buffer = new ContextBuffer();
            Add(buffer, new FixedSegment("optional", 100), 1, false, "b");
            Add(buffer, new FixedSegment("empty", 100), 0, false, "never");
            Add(buffer, new FixedSegment("required", 100), 5, true, "a");

            // Required "a" comes first; "empty", at priority 0, would come next, but its formatter
            // result is null and is dropped instead of yielding an entry.
            Assert.Equal(new object[] { "a", "b" }, buffer.GenerateContextPayload(new TestFormatter()));
        }
    }
}
