/*
 * Defines a configurable persona, its config class and a connector inside the test assembly. That
 * assembly is then copied into a temp folder so PluginLoaders can discover them. Also checks
 * PluginConfigManager's create-then-load cycle for a "<dll name>.config.json" file, along with
 * config validation.
 */
using SegmentedContextBuffer.Context;
using SegmentedContextBuffer.PluginHostUtilities;
using SegmentedContextBuffer.PluginInterfaces;
using Xunit;

namespace SegmentedContextBuffer.Tests
{
    public class GreeterConfig : PluginConfigBase
    {
        public string Greeting { get; set; } = "hello";

        public override object GetDefaultConfig() => new GreeterConfig();

        public override Type GetConfigType() => typeof(GreeterConfig);

        /// <summary>
        /// An empty Greeting is the one case rejected, which the config test relies on when loading
        /// an edited file.
        /// </summary>
        public override void ValidateConfig()
        {
            if (string.IsNullOrEmpty(this.Greeting))
                throw new PluginConfigurationException("Greeting is required.");
        }
    }

    /// <summary>
    /// A persona plugin; its name comes from the config the loader hands it.
    /// </summary>
    public class GreeterPersona : IAiPersona, IConfigurablePlugin
    {
        private GreeterConfig _config;

        public Guid PersonaId { get; } = Guid.NewGuid();
        /// <summary>
        /// Null until Initialize supplies a config.
        /// </summary>
        public string Name => this._config?.Greeting;
        public string Backend => "echo";
        public PluginConfigBase ConfigDefinition => new GreeterConfig();
        /// <summary>
        /// The cast fails for any object that is not a GreeterConfig.
        /// </summary>
        public void Initialize(object config) => this._config = (GreeterConfig)config;
        public Dictionary<string, object> ToParameterMap() => new();
        public void InitializeContext(ContextBuffer buffer) { }
        public void AddSegmentsToBuffer(ContextBuffer buffer) { }
    }

    public class EchoConnector : IBackendConnector
    {
        public string Name => "echo";
        public Task<IBackendResponse> GetCompletionAsync(ContextBuffer context, IDictionary<string, object> parameters) =>
            Task.FromResult<IBackendResponse>(null);
    }

    public class PluginTests
    {
        /// <summary>
        /// A fresh temp folder per test instance, so plugin files and configs from one test never
        /// reach another.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void LoadsPersonasAndConnectorsWithDefaultConfigAndSkipsNonDlls()
        {
            string dll = Path.Combine(this._dir, "Greeter.dll");
            // Copying the test assembly itself gives the loader a real plugin holding
            // GreeterPersona and EchoConnector; "Broken.dll" has the .dll extension but is not an
            // assembly and must be passed over without failing the load.
            File.Copy(typeof(GreeterPersona).Assembly.Location, dll);
            File.WriteAllText(Path.Combine(this._dir, "Broken.dll"), "not an assembly");

            IAiPersona persona = Assert.Single(PluginLoaders.LoadPersonas(this._dir));
            // "hello" shows the loader created a default config, wrote it beside the DLL and
            // passed it to Initialize.
            Assert.Equal("hello", persona.Name);
            Assert.True(File.Exists(Path.Combine(this._dir, "Greeter.config.json")));
            Assert.Equal("echo", Assert.Single(PluginLoaders.LoadConnectors(this._dir)).Name);
        }

        [Fact]
        public void MissingPluginFolderGivesEmptyList()
        {
            Assert.Empty(PluginLoaders.LoadPersonas(Path.Combine(this._dir, "missing")));
        }

        [Fact]
        public void ConfigIsWrittenThenLoadedAndValidated()
        {
            string dll = Path.Combine(this._dir, "Plugin.dll");
            string configPath = Path.Combine(this._dir, "Plugin.config.json");

            // The config file is named after the DLL, which need not exist; the first call writes
            // the defaults as indented JSON.
            GreeterConfig first = (GreeterConfig)PluginConfigManager.LoadOrCreateConfig(new GreeterConfig(), dll);
            Assert.Equal("hello", first.Greeting);
            Assert.Contains("\"Greeting\": \"hello\"", File.ReadAllText(configPath));

            File.WriteAllText(configPath, "{ \"Greeting\": \"hi\" }");
            // An existing file is read instead of the defaults.
            Assert.Equal("hi", ((GreeterConfig)PluginConfigManager.LoadOrCreateConfig(new GreeterConfig(), dll)).Greeting);

            File.WriteAllText(configPath, "{ \"Greeting\": \"\" }");
            // An empty Greeting fails ValidateConfig, and the exception reaches the caller.
            Assert.Throws<PluginConfigurationException>(() => PluginConfigManager.LoadOrCreateConfig(new GreeterConfig(), dll));
        }
    }
}
