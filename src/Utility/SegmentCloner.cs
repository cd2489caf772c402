/*
 * Builds an independent copy of a segment by creating a new segment of the same kind and limit,
 * copying its metadata and re-appending clones of each message.
 */
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.Segments;

namespace SegmentedContextBuffer.Utility
{
    public static class SegmentCloner
    {
        /// <summary>
        /// Returns a deep clone of the given segment, copying all messages.
        /// </summary>
        public static SegmentBase DeepClone(this SegmentBase original)
        {
            SegmentBase clone = original.Type.Name switch
            {
                "Fixed" => new FixedSegment(original.Name, original.MaxChars),
                "Rolling" => new RollingSegment(original.Name, original.MaxChars),
                "Limited" => new LimitedSegment(original.Name, original.MaxChars),
                _ => throw new InvalidOperationException($"Unsupported segment type: {original.Type}")
            };

            // Copy metadata
            clone.Priority = original.Priority;
            clone.Required = original.Required;

            // Clone messages
            foreach (var msg in original.GetMessages())
            {
                // Messages pass through Append, so the new segment's size rules apply again, and
                // this happens while the clone still has its constructor's default access. A
                // cloned BinaryMessage shares the original's Data array, because that constructor
                // stores the reference, and it does not keep SourceFileName.
                clone.Append(CloneMessage(msg));
            }

            // Access is copied last because a Locked or append-less access would have made the
            // Append calls above throw.
            clone.Access = original.Access;

            return clone;
        }

        /// <summary>
        /// Returns a deep clone of the specified message.
        /// </summary>
        private static MessageBase CloneMessage(MessageBase original) => original switch
        {
            ChatMessage cm => new ChatMessage(cm.Role, cm.Text),
            ImageMessage im => new ImageMessage(im.Role, im.Data, im.MimeType, im.AltText),
            BinaryMessage bm => new BinaryMessage(bm.Role, bm.Data, bm.MimeType),
            _ => throw new InvalidOperationException($"Unknown message type: {original.GetType().Name}")
        };
    }

}
