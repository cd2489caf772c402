namespace SegmentedContextBuffer.PluginInterfaces
{
    /// <summary>
    /// Defines the contract for a plugin that can be initialized with configuration.
    /// </summary>
    public interface IConfigurablePlugin
    {
        /// <summary>
        /// Gets the configuration definition for this plugin.
        /// </summary>
        PluginConfigBase ConfigDefinition { get; }
        
        /// <summary>
        /// Initializes the plugin with the provided configuration.
        /// </summary>
        /// <param name="config">The configuration to use.</param>
        void Initialize(object config);
    }
} 
