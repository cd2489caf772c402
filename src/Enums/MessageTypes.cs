namespace SegmentedContextBuffer.Enums
{
    /// <summary>
    /// Defines the different types of messages that can be stored in a ContextSegment.
    /// </summary>
    public enum MessageTypes : byte
    {
        /// <summary>
        /// Chat message with plain text content only
        /// </summary>
        Chat = 0x01,

        /// <summary>
        /// Binary data message (images, files, etc.)
        /// </summary>
        Binary = 0x02,

        /// <summary>
        /// Image message with optional text content (caption, alt text)
        /// </summary>
        Image = 0x03
    }
}
