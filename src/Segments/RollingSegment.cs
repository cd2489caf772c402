/*
 * Keeps a sliding window of messages whose size (message lengths plus one separator per gap) is
 * held within MaxChars by evicting the oldest messages rather than rejecting new ones. Append,
 * both Replace overloads and Trim each end in TrimToFit, which restores that bound. The internal
 * replace loads messages without trimming.
 */
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Exceptions;
using SegmentedContextBuffer.Messages;

namespace SegmentedContextBuffer.Segments
{
    public class RollingSegment : SegmentBase
    {
        private List<MessageBase> _messages = [];
        private int _charCount = 0;

        public RollingSegment(string id, int maxChars)
        {
            Name = id;
            Type = SegmentTypes.Rolling;
            MaxChars = maxChars;
            Access = SegmentAccessTypes.Read | SegmentAccessTypes.Append;
        }

        public override int Length => _charCount + Math.Max(0, _messages.Count - 1); // account for separators

        public override List<MessageBase> GetMessages() => new(_messages);

        public override void Append(MessageBase message)
        {
            if (Access.HasFlag(SegmentAccessTypes.Locked))
                throw new SegmentAccessException(Name, "Segment is locked.");

            if (!Access.HasFlag(SegmentAccessTypes.Append))
                throw new SegmentAccessException(Name, "Segment does not allow appending.");

            // The message is added before trimming, so a message longer than MaxChars evicts
            // everything, including itself, and leaves the segment empty.
            _messages.Add(message);
            _charCount += message.Length;
            // With MaxChars 10 and messages of 4 and 4 (Length 9), appending 3 gives 11 + 2 = 13.
            // Removing the first 4 leaves 7 + 1 = 8.
            TrimToFit();
        }

        /// <summary>
        /// Overload resolution picks this method for List arguments. It copies the list, so later
        /// changes to the caller's list do not affect the segment.
        /// </summary>
        public void Replace(List<MessageBase> messages)
        {
            if (Access.HasFlag(SegmentAccessTypes.Locked))
                throw new SegmentAccessException(Name, "Segment is locked.");
            if (!Access.HasFlag(SegmentAccessTypes.Write))
                throw new SegmentAccessException(Name, "Segment is not writeable.");

            _messages = [.. messages];
            _charCount = 0;
            foreach (var m in _messages) _charCount += m.Length;
            TrimToFit();
        }

        // Clear & replace logic helper
        public override void Replace(IEnumerable<MessageBase> messages)
        {
            // Throw if has no write access
            if (Access.HasFlag(SegmentAccessTypes.Locked))
                throw new SegmentAccessException(Name, "Segment is locked.");
            if (!Access.HasFlag(SegmentAccessTypes.Write))
                throw new SegmentAccessException(Name, "Segment is not writeable.");

            _messages.Clear();
            _charCount = 0;

            foreach (var message in messages)
            {
                _messages.Add(message);
                _charCount += message.Length;
            }

            TrimToFit();
        }

        /// <summary>
        /// Replaces messages without enforcing access control. Only for internal/trusted use.
        /// </summary>
        internal override void ReplaceWithoutAccessControl(IEnumerable<MessageBase> messages)
        {
            _messages.Clear();
            _charCount = 0;
            // TrimToFit is not called here, so the content can exceed MaxChars until the next
            // Append or Trim.
            foreach (var message in messages)
            {
                _messages.Add(message);
                _charCount += message.Length;
            }
        }

        public override void Trim(int maxChars)
        {
            // Throw if has no write access
            if (Access.HasFlag(SegmentAccessTypes.Locked))
                throw new SegmentAccessException(Name, "Segment is locked.");
            if (!Access.HasFlag(SegmentAccessTypes.Write))
                throw new SegmentAccessException(Name, "Segment is not writeable.");

            MaxChars = maxChars;
            TrimToFit();
        }

        private void TrimToFit()
        {
            // Removal is from the front, so the newest messages survive, and the count check ends
            // the loop once nothing is left.
            while (_charCount + Math.Max(0, _messages.Count - 1) > MaxChars && _messages.Count > 0)
            {
                _charCount -= _messages[0].Length;
                _messages.RemoveAt(0);
            }
        }
    }

}
