namespace SegmentedContextBuffer.PluginInterfaces
{
    /// <summary>
    /// Base class for exposing plugin configuration definitions.
    /// Plugins should inherit from this and return defaults + type for config handling.
    /// </summary>
    public abstract class PluginConfigBase
    {
        /// <summary>
        /// Return the default configuration object to be serialized on first run.
        /// </summary>
        public abstract object GetDefaultConfig();

        /// <summary>
        /// Return the .NET type of the plugin's config object.
        /// Used for deserialization.
        /// </summary>
        public abstract Type GetConfigType();


        /// <summary>
        /// Called on the deserialized config object, so the config type itself must derive from
        /// this class.
        /// </summary>
        public abstract void ValidateConfig();
    }

    /// <summary>
    /// Carries only a message for plugin config failures.
    /// </summary>
    public class PluginConfigurationException : Exception
    {
        public PluginConfigurationException(string Message) : base(Message)
        {

        }
    }
}
