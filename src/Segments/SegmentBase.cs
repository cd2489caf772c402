using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.PluginInterfaces;

namespace SegmentedContextBuffer.Segments
{
    // fromat full of segment ready for AI backend to consume
    public abstract class SegmentBase
    {
        /// <summary>
        /// Read-only human-legible name in materials, json, logs, etc.
        /// <code>ID</code> is the formal, unique identifying name used in Buffer operations.
        /// </summary>
        public string Name { get; init; }

        /// <summary>
        /// Total number of characters contained within the segment.
        /// </summary>
        public abstract int Length { get; }

        /// <summary>
        /// Subclasses check sizes against this limit; it changes only through Trim.
        /// </summary>
        public int MaxChars { get; protected set; }

        public SegmentTypes Type { get; protected set; } = SegmentTypes.Fixed;

        /// <summary>
        /// A flags value; a set Locked flag overrides all others, because every mutator checks it
        /// first.
        /// </summary>
        public SegmentAccessTypes Access { get; set; }

        /// <summary>
        /// Determines memory allocation order. Priority 1 is most important. 
        /// <para> Should range from 1-10, with 1 being most important and be allowed to expand to fit, where 10 is less important and gets squeezed out first.</para>
        /// <para>If lower priority than 'required' segments, may shrink or be omitted entirely.</para>
        /// </summary>
        public int Priority { get; set; } = 5;

        /// <summary>
        /// If true, this segment must be included in full, even if it requires expanding beyond its MaxChars.
        /// <para>If false, segment may be partially cut or omitted to meet total char limit.</para>
        /// <para>segments with <code>Required = true</code> are not trimmmed by <code>CharLimiter</code>.</para>
        /// </summary>
        public bool Required { get; set; } = false;

        /// <summary>
        /// Returns the current messages contained within this segment.
        /// <para>GetMessages().Count() = total number of individual messages. Result is readonly clone.</para>
        /// </summary>
        public abstract List<MessageBase> GetMessages();

        /// <summary>
        /// Appends new messages to the end of the segment.
        /// <para>Adding a message can cause memory purges by Rolling segments.</para>
        /// <para>Segments with <code>SegmentAccessTypes.Locked</code> or <code>SegmentAccessTypes.Replace</code> will throw on append.</para>
        /// </summary>
        public abstract void Append(MessageBase message);

        /// <summary>
        /// Returns the segment's messages formatted as text, one message per line.
        /// </summary>
        public virtual string ToRawText(IMessageFormatter formatter)
        {
            // The newline joining messages is the one separator character counted in each
            // segment's Length.
            return string.Join("\n", GetMessages().Select(m => formatter.FormatText(m)));
        }

        /// <summary>
        /// Safely removes existing segment content and replaces with new content. Unlike Append method, will throw on insufficient space. 
        /// <para>Replacement of content must not throw an exception or exceed <code>MaxChars</code>.</para>
        /// </summary>
        /// <param name="messages"></param>
        public abstract void Replace(IEnumerable<MessageBase> messages);

        /// <summary>
        /// Lets internal code refill a segment whatever its Access flags; how overflow is handled
        /// depends on the segment type.
        /// </summary>
        internal abstract void ReplaceWithoutAccessControl(IEnumerable<MessageBase> messages);

        // Cull the messages that exceed MaxChars.
        // CharLimiter prevents trimming segments that have Required = true.
        public abstract void Trim(int maxChars);
    }

}
