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
        private static SegmentBase Create(string type, string name = "s", int maxChars = 100) => type switch
        {
            "Fixed" => new FixedSegment(name, maxChars),
            "Rolling" => new RollingSegment(name, maxChars),
            _ => new LimitedSegment(name, maxChars)
        };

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
            Assert.Equal(5, buffer.TotalLength);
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

            Assert.Throws<SegmentAccessException>(() => segment.Append(Chat("wxyz")));
            Assert.Equal(16, segment.Length);
            Assert.Equal("0123456789,abcde", Texts(segment));

            segment.Append(Chat("xyz"));
            Assert.Equal(20, segment.Length);

            segment.Trim(20);
            Assert.Equal(3, segment.GetMessages().Count);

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
            segment.Append(Chat("vwxyz"));

            Assert.Equal("abcde,vwxyz", Texts(segment));
            Assert.Equal(11, segment.Length);
        }

        [Fact]
        public void PlainTextPutsRequiredFirstThenPriorityAndPads()
        {
            ContextBuffer buffer = new ContextBuffer { CharsPerToken = 4, TokenCacheBlockSize = 8 };
            FixedSegment low = new FixedSegment("low", 100) { Priority = 1 };
            low.Append(Chat("first"));
            low.Append(Chat("second"));
            FixedSegment high = new FixedSegment("high", 100) { Priority = 9, Required = true };
            high.Append(Chat("req"));
            FixedSegment mid = new FixedSegment("mid", 100) { Priority = 3 };
            mid.Append(Chat("mid"));
            buffer.AddSegment(mid);
            buffer.AddSegment(low);
            buffer.AddSegment(high);

            string expected = "#high\nreq\n#low\nfirst\nsecond\n#mid\nmid\n".Replace("\n", Environment.NewLine);
            Assert.Equal(expected, buffer.GenerateContextPlainText(new TestFormatter(), applyTokenPadding: false));

            string padded = buffer.GenerateContextPlainText(new TestFormatter());
            Assert.StartsWith(expected, padded);
            // Floor(length / 4) tokens are padded up to the next multiple of 8 tokens, 4 chars each.
            int tokens = expected.Length / 4;
            Assert.Equal(expected.Length + (8 - tokens % 8) % 8 * 4, padded.Length);
        }

        [Theory]
        [InlineData(0, 4)]
        [InlineData(128, 0)]
        public void PaddingIsOffWhenASettingIsZero(int blockSize, int charsPerToken)
        {
            ContextBuffer buffer = new ContextBuffer { TokenCacheBlockSize = blockSize, CharsPerToken = charsPerToken };
            FixedSegment segment = new FixedSegment("s", 100);
            segment.Append(Chat("text"));
            buffer.AddSegment(segment);

            Assert.Equal(buffer.GenerateContextPlainText(new TestFormatter(), false), buffer.GenerateContextPlainText(new TestFormatter(), true));
        }

        [Fact]
        public void PlainTextSkipsOptionalTrimsRequiredAndDropsRequiredThatCannotTrim()
        {
            ContextBuffer buffer = new ContextBuffer { MaxChars = 12 };
            FixedSegment trimmed = new FixedSegment("trimmed", 100) { Required = true, Priority = 1 };
            trimmed.Append(Chat("old-old"));
            trimmed.Append(Chat("newer"));
            LimitedSegment untrimmable = new LimitedSegment("untrimmable", 100) { Required = true, Priority = 2 };
            untrimmable.Append(Chat("more than fits"));
            FixedSegment optional = new FixedSegment("optional", 100) { Priority = 3 };
            optional.Append(Chat("too long to fit"));
            FixedSegment small = new FixedSegment("small", 100) { Priority = 4 };
            small.Append(Chat("fits"));
            buffer.AddSegment(optional);
            buffer.AddSegment(small);
            buffer.AddSegment(untrimmable);
            buffer.AddSegment(trimmed);

            string text = buffer.GenerateContextPlainText(new TestFormatter(), false);

            Assert.Equal("#trimmed\nnewer\n#small\nfits\n".Replace("\n", Environment.NewLine), text);
            Assert.Equal("newer", Texts(trimmed));
            Assert.Equal("more than fits", Texts(untrimmable));
        }

        [Fact]
        public void PayloadFollowsRenderOrderAndSkipsNullBlocks()
        {
            ContextBuffer buffer = new ContextBuffer();
            FixedSegment optional = new FixedSegment("optional", 100) { Priority = 1 };
            optional.Append(Chat("b"));
            FixedSegment required = new FixedSegment("required", 100) { Priority = 5, Required = true };
            required.Append(Chat("a"));
            FixedSegment empty = new FixedSegment("empty", 100) { Priority = 0 };
            empty.Append(Chat("never"));
            buffer.AddSegment(optional);
            buffer.AddSegment(empty);
            buffer.AddSegment(required);

            Assert.Equal(new object[] { "a", "b" }, buffer.GenerateContextPayload(new TestFormatter()));
        }
    }
}
