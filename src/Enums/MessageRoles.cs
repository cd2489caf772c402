using Ardalis.SmartEnum;

namespace SegmentedContextBuffer.Enums
{
    /// <summary>
    /// Defines the role of a message in the conversation.
    /// </summary>
    public sealed class MessageRoles : SmartEnum<MessageRoles>
    {
        /// <summary>
        /// No specified message role.
        /// </summary>
        public static readonly MessageRoles None = new MessageRoles("None", 0);


        /// <summary>
        /// A message used to set the tone, instructions or behaviors of the model.
        /// </summary>
        public static readonly MessageRoles System = new MessageRoles("System", 1);


        /// <summary>
        /// A message from the developer, tailored to a specific instruction/workflow.
        /// </summary>
        public static readonly MessageRoles Developer = new MessageRoles("Developer", 2);


        /// <summary>
        /// A message from the user, typically input.
        /// </summary>
        public static readonly MessageRoles User = new MessageRoles("User", 3);


        /// <summary>
        /// A message from the assistant, typically output.
        /// </summary>
        public static readonly MessageRoles Assistant = new MessageRoles("Assistant", 4);


        /// <summary>
        /// The int value is what MessageBase stores in the binary format, so existing values must
        /// not be renumbered.
        /// </summary>
        private MessageRoles(string name, int value) : base(name, value) { }
    }
}
