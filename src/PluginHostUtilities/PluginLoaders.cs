/*
 * Discovers plugin implementations of one interface by loading every DLL in a directory and
 * instantiating each concrete matching type. For configurable plugins it also loads and applies
 * their config before returning them. Failures are caught and logged per DLL, so one bad file does
 * not stop the scan of the others.
 */
using SegmentedContextBuffer.Logging;
using SegmentedContextBuffer.PluginInterfaces;
using System.Reflection;

namespace SegmentedContextBuffer.PluginHostUtilities
{
    public static class PluginLoaders
    {
        public static List<IAiPersona> LoadPersonas(string directory) =>
            LoadPlugins<IAiPersona>(directory);

        public static List<IBackendConnector> LoadConnectors(string directory) =>
            LoadPlugins<IBackendConnector>(directory);

        private static List<T> LoadPlugins<T>(string directory)
        {
            var results = new List<T>();

            if (!Directory.Exists(directory))
            {
                Log.Warn($"Plugin directory not found: {directory}");
                return results;
            }

            // Only the top level of the directory is searched; subfolders are not scanned.
            foreach (var file in Directory.GetFiles(directory, "*.dll"))
            {
                try
                {
                    var asm = Assembly.LoadFrom(file);
                    Log.Info($"Scanning plugin: {Path.GetFileName(file)}");

                    foreach (var type in asm.GetTypes())
                    {
                        if (typeof(T).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract)
                        {
                            // Requires a public parameterless constructor. If this or any later
                            // step throws, the rest of this DLL's types are skipped, but plugins
                            // already added from it stay in the results.
                            var instance = Activator.CreateInstance(type);

                            if (instance is T loaded)
                            {
                                Log.Info($"Checking if {type.FullName} is IConfigurablePlugin...");

                                if (instance is IConfigurablePlugin configurable && configurable.ConfigDefinition is not null)
                                {
                                    // The config is looked up beside this DLL, and Initialize runs
                                    // before the plugin is added, so a config failure leaves the
                                    // plugin out.
                                    var config = PluginConfigManager.LoadOrCreateConfig(configurable.ConfigDefinition, file);
                                    configurable.Initialize(config);
                                    Log.Info($"Initialized configurable plugin: {type.FullName}");
                                }
                                else
                                {
                                    Log.Info($"Loaded plugin (no config): {type.FullName}");
                                }

                                results.Add(loaded);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error loading plugin '{file}': {ex.Message}");
                }
            }

            return results;
        }
    }
}
