using Ardalis.SmartEnum;

namespace SegmentedContextBuffer.Enums
{
    /// <summary>
    /// Defines the type of a segment as a function of how old the content gets as new content is added.
    /// </summary>
    public sealed class SegmentTypes : SmartEnum<SegmentTypes>
    {
        /// <summary>
        /// Fixes the age of the segment at time of last write operation.
        /// </summary>
        public static readonly SegmentTypes Fixed = new SegmentTypes("Fixed", 1);


        /// <summary>
        /// Rolls over as new content is added.
        /// </summary>
        public static readonly SegmentTypes Rolling = new SegmentTypes("Rolling", 2);


        /// <summary>
        /// Age of the content caps off at a maximum value.
        /// </summary>
        public static readonly SegmentTypes Limited = new SegmentTypes("Limited", 3);


        /// <summary>
        /// The value is stored as a single byte in saved files; renumbering or renaming a type
        /// breaks loading of existing files.
        /// </summary>
        private SegmentTypes(string name, int value) : base(name, value) { }
    }
}
