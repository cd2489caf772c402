/*
 * Keeps an ordered list of messages under a character budget, counted as message lengths plus one
 * separator between each pair, and rejects content that does not fit rather than evicting older
 * messages. Its default access allows reading and appending, so Replace and Trim throw unless
 * Write is added to Access. The internal replace skips access checks and keeps only the prefix
 * that fits.
 */
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Exceptions;
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.Utility;


namespace SegmentedContextBuffer.Segments
{
    /// <summary>
    /// A segment that allows reading and appending only. Useful for profile chat buffers or reactive AI responses.
    /// </summary>
    public class LimitedSegment : SegmentBase
    {
        private readonly List<MessageBase> _messages = [];
        private int _charCount = 0;

        public LimitedSegment(string id, int maxChars)
        {
            Name = id;
            Type = SegmentTypes.Limited;
            MaxChars = maxChars;
            Access = SegmentAccessTypes.Read | SegmentAccessTypes.Append;
        }

        public override int Length => _charCount + Math.Max(0, _messages.Count - 1); // Account for separators

        public override List<MessageBase> GetMessages() => new(_messages);

        public override void Append(MessageBase message)
        {
            if (Access.HasFlag(SegmentAccessTypes.Locked))
                throw new SegmentAccessException(Name, "Segment is locked.");

            // Unlike the fixed segment, Write alone does not permit appending here; only the
            // Append flag does.
            if (!Access.HasFlag(SegmentAccessTypes.Append))
                throw new SegmentAccessException(Name, "Segment does not allow appending.");

            int newMessageLength = message.Length;
            int separatorLength = _messages.Count > 0 ? 1 : 0;

            // Three 4-character messages give Length 14. With MaxChars 20, a 5-character message
            // needs 14 + 1 + 5 = 20 and fits, but a 6-character one throws.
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

            // Clearing happens before validation, so an overflow partway through leaves the
            // segment holding only the messages already accepted.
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

                // Breaks at the first message that does not fit, discarding it and every later
                // message even if they are shorter.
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

            // The new limit is kept even if it is below the current content, and the oldest
            // messages are then dropped until the separator-inclusive size fits or nothing is
            // left.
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
