/*
 * Keeps an ordered list of messages under a character budget, counted as the sum of message
 * lengths plus one separator per gap between messages. The running total _charCount caches those
 * lengths and is updated on every add and removal, so a message must not change length while it is
 * held. Append and Replace reject content that would overflow, the internal replace keeps only the
 * prefix that fits, and Trim lowers the budget and drops the oldest messages.
 */
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Exceptions;
using SegmentedContextBuffer.Messages;

namespace SegmentedContextBuffer.Segments
{
    /// <summary>
    /// A fixed segment that allows read and write access; appending requires write or append access.
    /// Useful for memory or static profile content.
    /// </summary>
    public class FixedSegment : SegmentBase
    {
        private readonly List<MessageBase> _messages = [];
        private int _charCount = 0;

        public FixedSegment(string id, int maxChars)
        {
            Name = id;
            Type = SegmentTypes.Fixed;
            MaxChars = maxChars;
            Access = SegmentAccessTypes.Read | SegmentAccessTypes.Write;
        }

        /// <summary>
        /// Two messages of 5 and 7 characters give 12 + 1 separator = 13.
        /// </summary>
        public override int Length => _charCount + Math.Max(0, _messages.Count - 1);

        public override List<MessageBase> GetMessages() => new(_messages);

        public override void Append(MessageBase message)
        {
            if (Access.HasFlag(SegmentAccessTypes.Locked))
                throw new SegmentAccessException(Name, "Segment is locked.");

            // Either flag permits appending, while a Locked flag overrides both.
            if (!Access.HasFlag(SegmentAccessTypes.Append) &&
                !Access.HasFlag(SegmentAccessTypes.Write))
                throw new SegmentAccessException(Name, "Segment does not allow appending.");

            int newMessageLength = message.Length;
            int separatorLength = _messages.Count > 0 ? 1 : 0;

            // With MaxChars 20 and Length 13, a 6-character message fits exactly (13 + 1 + 6 =
            // 20), but a 7-character one throws.
            if (Length + separatorLength + newMessageLength > MaxChars)
                throw new SegmentAccessException(Name, "Appending would exceed MaxChars limit.");

            _messages.Add(message);
            _charCount += newMessageLength;
        }

        // Clear & replace logic helper
        public override void Replace(IEnumerable<MessageBase> messages)
        {
            // Throw if has no write access
            if (Access.HasFlag(SegmentAccessTypes.Locked))
                throw new SegmentAccessException(Name, "Segment is locked.");
            if (!Access.HasFlag(SegmentAccessTypes.Write))
                throw new SegmentAccessException(Name, "Segment is not writeable.");

            // The old content is cleared before any check, so a throw midway leaves only the
            // messages accepted so far.
            _messages.Clear();
            _charCount = 0;

            foreach (var message in messages)
            {
                int messageLength = message.Length;
                int separatorLength = _messages.Count > 0 ? 1 : 0;

                if (Length + separatorLength + messageLength > MaxChars)
                    throw new SegmentAccessException(Name, "Replace content exceeds MaxChars.");

                _messages.Add(message);
                _charCount += messageLength;
            }
        }

        /// <summary>
        /// Replaces messages without enforcing access control. Only for internal/trusted use.
        /// </summary>
        internal override void ReplaceWithoutAccessControl(IEnumerable<MessageBase> messages)
        {
            _messages.Clear();
            _charCount = 0;

            foreach (var message in messages)
            {
                int messageLength = message.Length;
                int separatorLength = _messages.Count > 0 ? 1 : 0;

                // Stops at the first message that would overflow, silently dropping it and every
                // message after it.
                if (Length + separatorLength + messageLength > MaxChars)
                    break;

                _messages.Add(message);
                _charCount += messageLength;
            }
        }
        public override void Trim(int maxChars)
        {
            // Throw if has no write access
            if (Access.HasFlag(SegmentAccessTypes.Locked))
                throw new SegmentAccessException(Name, "Segment is locked.");
            if (!Access.HasFlag(SegmentAccessTypes.Write))
                throw new SegmentAccessException(Name, "Segment is not writeable.");

            // The new limit is kept even if it is below the current content. The loop below, whose
            // condition equals Length, then drops the oldest messages first until the rest fit or
            // the list is empty.
            MaxChars = maxChars;

            // Remove from the front until we're within bounds
            while (_charCount + Math.Max(0, _messages.Count - 1) > MaxChars && _messages.Count > 0)
            {
                _charCount -= _messages[0].Length;
                _messages.RemoveAt(0);
            }
        }
    }

}
