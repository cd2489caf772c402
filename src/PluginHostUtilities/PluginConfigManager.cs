/*
 * Finds a plugin's JSON config file beside its DLL. On first run it writes the plugin's defaults
 * there; on later runs it deserializes and validates the stored file. The config definition
 * supplies both the defaults and the type to deserialize into, and the returned object is then
 * passed to the plugin's Initialize by the loader.
 */
using SegmentedContextBuffer.Logging;
using SegmentedContextBuffer.PluginInterfaces;
using System.Text.Json;

namespace SegmentedContextBuffer.PluginHostUtilities
{
    public static class PluginConfigManager
    {
        private static readonly JsonSerializerOptions jsonSerDesOptPrettyPrint =
            new() { WriteIndented = true };

        public static object LoadOrCreateConfig(PluginConfigBase configDefinition, string pluginDllPath)
        {
            string? dir = Path.GetDirectoryName(pluginDllPath) ?? throw new DirectoryNotFoundException("Could not resolve plugin DLL directory.");
            string pluginName = Path.GetFileNameWithoutExtension(pluginDllPath);
            // For plugins/Foo.dll this yields plugins/Foo.config.json.
            string configPath = Path.Combine(dir, pluginName + ".config.json");

            var configType = configDefinition.GetConfigType();

            if (!File.Exists(configPath))
            {
                // Defaults are written and returned without running ValidateConfig.
                var defaultConfig = configDefinition.GetDefaultConfig();
                string serialized = JsonSerializer.Serialize(defaultConfig, jsonSerDesOptPrettyPrint);
                File.WriteAllText(configPath, serialized);
                Log.Info($"Generated default config for '{pluginName}' at {configPath}");
                return defaultConfig;
            }

            try
            {
                string json = File.ReadAllText(configPath);
                var loaded = JsonSerializer.Deserialize(json, configType) ??
                    throw new InvalidDataException($"Deserialization returned null for '{pluginName}'");

                // The loaded object must derive from PluginConfigBase for this cast, otherwise the
                // cast throws and the outer handler logs and rethrows. A validation error is
                // logged here and again by the outer handler before it reaches the caller.
                try
                {
                    ((PluginConfigBase)loaded).ValidateConfig();

                }
                catch (Exception ex)
                {
                    Log.Error($"Validation failed for config '{configPath}': {ex.Message}");
                    throw;
                }
                Log.Info($"Loaded config for '{pluginName}' from {configPath}");
                return loaded;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to load config for '{pluginName}': {ex.Message}");
                throw;
            }

        }
    }
}
