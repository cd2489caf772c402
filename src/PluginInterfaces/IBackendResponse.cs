using System.Collections.Generic;

namespace SegmentedContextBuffer.PluginInterfaces
{
    /// <summary>
    /// Defines the contract for a response from a backend AI engine.
    /// </summary>
    public interface IBackendResponse
    {
        /// <summary>
        /// The raw text output from the model.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// The model name/version that generated the response.
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Number of input tokens used, if provided by the backend.
        /// </summary>
        int? PromptTokens { get; }
        
        /// <summary>
        /// Number of output tokens generated, if provided by the backend.
        /// </summary>
        int? CompletionTokens { get; }
        
        /// <summary>
        /// Total tokens used (if available).
        /// </summary>
        int? TotalTokens { get; }
        
        /// <summary>
        /// Finish reason (e.g. "stop", "length", etc.) if provided.
        /// </summary>
        string FinishReason { get; }
        
        /// <summary>
        /// Any additional response metadata.
        /// </summary>
        IDictionary<string, object> Metadata { get; }
    }
}
