using System;
namespace SegmentedContextBuffer.Enums
{
    /// <summary>
    /// Defines the access "rights" a plugin has to a SegmentBase instance.
    /// </summary>
    [Flags]
    public enum SegmentAccessTypes
    {
        /// <summary>
        /// No user-level control over segment, used by the core context tools.
        /// </summary>
        None = 0,

        /// <summary>
        /// Segment can be read by plugins.
        /// </summary>
        Read = 1 << 0, // 1

        /// <summary>
        /// Segment can be written by plugins.
        /// </summary>
        Write = 1 << 1, // 2

        /// <summary>
        /// Append operations are allowed.
        /// </summary>
        Append = 1 << 2,

        /// <summary>
        /// Segment is locked and object cannot be edited
        /// </summary>
        Locked = 1 << 3  // 8
    }
}
