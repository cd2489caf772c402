using System;

namespace SegmentedContextBuffer.Exceptions
{
    /// <summary>
    /// Exception thrown when an operation is attempted on a segment without proper access rights.
    /// </summary>
    public class SegmentAccessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SegmentAccessException"/> class.
        /// </summary>
        /// <param name="segmentId">The ID of the segment where access was denied.</param>
        /// <param name="reason">The reason why access was denied.</param>
        public SegmentAccessException(string segmentId, string reason)
            : base($"Access violation in segment '{segmentId}': {reason}")
        {
        }
    }
}
