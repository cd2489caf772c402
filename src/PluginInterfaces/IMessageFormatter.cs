using System.Collections.Generic;
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Messages;
using SegmentedContextBuffer.Segments;

namespace SegmentedContextBuffer.PluginInterfaces
{
    /// <summary>
    /// Defines the contract for formatting messages and segments into text or structured payloads for a backend engine.
    /// </summary>
    /// <remarks>
    /// Message roles help backend engines understand what kind of content a message carries,
    /// which can influence how that content is interpreted or processed.
    /// 
    /// For example:
    /// - "system" messages define persistent behavior, rules, or traits.
    /// - "user" messages typically represent human input or commands.
    /// - "assistant" messages are AI-generated responses.
    /// - "developer" messages may be used internally to instruct the AI behind the scenes.
    /// </remarks>
    public interface IMessageFormatter
    {
        /// <summary>
        /// Determines whether the model supports a given message role.
        /// </summary>
        bool IsSupportedMessageRole(MessageRoles role);


        /// <summary>
        /// Converts a MessageBase into plain text, suitable for plain message feeds.
        /// </summary>
		string FormatText(MessageBase message);


        /// <summary>
        /// Converts a MessageBase into a structured payload (e.g. for OpenAI-style chat APIs).
        /// This can be an object (or array of objects) depending on the backend.
        /// </summary>
		object FormatPayload(MessageBase message);


        /// <summary>
        /// Serializes a full segment into zero or more structured payload message blocks.
        /// </summary>
        IEnumerable<object> FormatSegmentPayload(SegmentBase segment);
    }
}
