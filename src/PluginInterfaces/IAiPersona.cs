using System;
using System.Collections.Generic;
using SegmentedContextBuffer.Context;

namespace SegmentedContextBuffer.PluginInterfaces
{
    /// <summary>
    /// Defines the contract for an AI persona that manages context and interactions with a backend AI service.
    /// </summary>
    public interface IAiPersona
    {
        /// <summary>
        /// The unique identifier for this persona instance.
        /// </summary>
        Guid PersonaId { get; }

        /// <summary>
        /// The friendly display name for this persona.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The backend AI service to which this persona connects (e.g., "ollama").
        /// </summary>
        string Backend { get; }

        /// <summary>
        /// Converts the persona's parameters to a dictionary format.
        /// </summary>
        /// <returns>A dictionary containing the persona's parameters.</returns>
        Dictionary<string, object> ToParameterMap();

        /// <summary>
        /// Initializes a context for a chat with this persona.
        /// </summary>
        /// <param name="buffer">The context buffer to initialize.</param>
        void InitializeContext(ContextBuffer buffer);

        /// <summary>
        /// Adds all required segments to the provided context buffer.
        /// </summary>
        /// <param name="buffer">The context buffer to which segments should be added.</param>
        void AddSegmentsToBuffer(ContextBuffer buffer);
    }
} 
