using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SegmentedContextBuffer.PluginInterfaces;
using SegmentedContextBuffer.Segments;

namespace SegmentedContextBuffer.Context
{
    /// <summary>
    /// Holds a named collection of segments and renders them into a context for a backend engine.
    /// </summary>
    public class ContextBuffer
    {
        /// <summary>
        /// Keyed by segment name; the comparer is ordinal and case-sensitive.
        /// </summary>
        private readonly Dictionary<string, SegmentBase> _segments = new Dictionary<string, SegmentBase>();


        /// <summary>
        /// Gets or sets the maximum number of characters in the generated plain text context.
        /// </summary>
        public int MaxChars { get; set; } = 16384;


        /// <summary>
        /// Gets or sets the policy applied when the context overflows.
        /// </summary>
        public string OverflowPolicy { get; set; } = "truncate_rolling";


        /// <summary>
        /// Gets or sets the estimated number of characters per token.
        /// </summary>
        public int CharsPerToken { get; set; } = 4;


        /// <summary>
        /// Gets or sets the token block size the plain text context is padded to.
        /// </summary>
        public int TokenCacheBlockSize { get; set; } = 128;


        /// <summary>
        /// Gets all segments in the buffer.
        /// </summary>
        public IReadOnlyCollection<SegmentBase> AllSegments => this._segments.Values;


        /// <summary>
        /// Gets the combined length of all segments.
        /// </summary>
        public int TotalLength => this._segments.Values.Sum(s => s.Length);


        /// <summary>
        /// Initializes a new instance of the <see cref="ContextBuffer"/> class.
        /// </summary>
        public ContextBuffer()
        {
        }


        /// <summary>
        /// Adds a segment to the buffer.
        /// </summary>
        /// <param name="segment">The segment to add.</param>
        /// <exception cref="InvalidOperationException">Thrown if a segment with the same name already exists.</exception>
        public void AddSegment(SegmentBase segment)
        {
            // Checked first because the indexer on the next line would quietly replace a segment
            // with the same name.
            if (this._segments.ContainsKey(segment.Name))
            {
                throw new InvalidOperationException($"Segment with ID '{segment.Name}' already exists.");
            }

            // The name is read once when the segment is added; renaming a segment later leaves it
            // under its old key.
            this._segments[segment.Name] = segment;
        }


        /// <summary>
        /// Gets a segment by name.
        /// </summary>
        /// <param name="name">The name of the segment.</param>
        /// <returns>The segment.</returns>
        /// <exception cref="KeyNotFoundException">Thrown if no segment has the given name.</exception>
        public SegmentBase GetSegment(string name)
        {
            if (!this._segments.TryGetValue(name, out SegmentBase segment))
            {
                throw new KeyNotFoundException($"Segment '{name}' not found.");
            }

            return segment;
        }


        /// <summary>
        /// Removes a segment by name.
        /// </summary>
        /// <param name="name">The name of the segment.</param>
        public void RemoveSegment(string name)
        {
            // Does nothing if no segment has that name.
            this._segments.Remove(name);
        }


        /// <summary>
        /// Removes all segments from the buffer.
        /// </summary>
        public void RemoveAllSegments()
        {
            this._segments.Clear();
        }


        /// <summary>
        /// Generates the plain text context, with required segments first and then by priority.
        /// Optional segments that do not fit are skipped; required ones are trimmed to fit.
        /// </summary>
        /// <param name="formatter">The formatter used to render the messages.</param>
        /// <param name="applyTokenPadding">Whether to pad the text to the token cache block size.</param>
        /// <returns>The generated context text.</returns>
        public string GenerateContextPlainText(IMessageFormatter formatter, bool applyTokenPadding = true)
        {
            // Required segments come before all others, then the lowest priority value first.
            // OrderBy is stable, so ties keep the dictionary's enumeration order.
            List<SegmentBase> ordered = this._segments.Values
                .OrderByDescending(s => s.Required)
                .ThenBy(s => s.Priority)
                .ToList();

            StringBuilder builder = new StringBuilder();
            int usedChars = 0;

            foreach (SegmentBase segment in ordered)
            {
                // Rendered before the size check so the real length can be compared against what
                // is left.
                string text = segment.ToRawText(formatter);
                int length = text.Length;

                // The budget counts segment text only; the "#name" headers and line breaks are not
                // counted, so the output can exceed MaxChars.
                if (usedChars + length > this.MaxChars)
                {
                    if (!segment.Required)
                    {
                        // Optional segments that do not fit are skipped whole, not trimmed.
                        continue;
                    }

                    try
                    {
                        // Trim changes the segment itself, so content removed here is lost for
                        // later calls too.
                        segment.Trim(this.MaxChars - usedChars);
                        text = segment.ToRawText(formatter);
                        length = text.Length;
                    }
                    catch
                    {
                        // A required segment whose trim throws is left out instead of failing the
                        // whole render.
                        continue;
                    }
                }

                // Each segment is written as a "#name" header line followed by its text.
                builder.AppendLine($"#{segment.Name}");
                builder.AppendLine(text);
                usedChars += length;
            }

            string context = builder.ToString();

            return applyTokenPadding ? this.ApplyTokenCachePadding(context) : context;
        }


        /// <summary>
        /// Generates the structured payload for all segments, with required segments first and then by priority.
        /// </summary>
        /// <param name="formatter">The formatter used to build the payload blocks.</param>
        /// <returns>The payload blocks.</returns>
        public IEnumerable<object> GenerateContextPayload(IMessageFormatter formatter)
        {
            var ordered = this._segments.Values
                .OrderByDescending(s => s.Required)
                .ThenBy(s => s.Priority);

            List<object> payload = new List<object>();

            foreach (SegmentBase segment in ordered)
            {
                // Unlike plain text, the payload has no size limit or trimming.
                IEnumerable<object> blocks = formatter.FormatSegmentPayload(segment);

                // A null result from the formatter means the segment adds no blocks.
                if (blocks != null)
                {
                    payload.AddRange(blocks);
                }
            }

            return payload;
        }


        /// <summary>
        /// Pads the context with spaces up to the next token cache block boundary.
        /// </summary>
        /// <param name="context">The context text.</param>
        /// <returns>The padded context text.</returns>
        private string ApplyTokenCachePadding(string context)
        {
            // A zero or negative setting turns padding off, which also avoids dividing by zero.
            if (this.TokenCacheBlockSize <= 0 || this.CharsPerToken <= 0)
            {
                return context;
            }

            // Integer division rounds the token count down. Example: 1030 chars / 4 = 257 tokens,
            // and 257 % 128 = 1.
            int remainder = (context.Length / this.CharsPerToken) % this.TokenCacheBlockSize;

            if (remainder == 0)
            {
                return context;
            }

            // For the example above, (128 - 1) * 4 = 508 spaces, giving 1538 chars. A leftover of
            // 1 to 3 chars past a token boundary is not counted.
            int padding = (this.TokenCacheBlockSize - remainder) * this.CharsPerToken;

            StringBuilder builder = new StringBuilder(context, context.Length + padding);
            builder.Append(' ', padding);

            return builder.ToString();
        }
    }
}
