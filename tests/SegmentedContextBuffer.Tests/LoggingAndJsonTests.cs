/*
 * Checks that Log, once pointed at a FileLogProvider, writes level-tagged lines naming the calling
 * class and method. It also checks that an exception produces a JSON report in an "exceptions"
 * folder beside the log, referenced from the log line. Finally, the JSON helpers must return null
 * for missing or wrongly typed properties.
 */
using System.Text.Json;
using SegmentedContextBuffer.Enums;
using SegmentedContextBuffer.Logging;
using SegmentedContextBuffer.Utility;
using Xunit;

namespace SegmentedContextBuffer.Tests
{
    public class LoggingAndJsonTests
    {
        [Fact]
        public void LogWritesLevelsAndExceptionReportsThroughFileProvider()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            FileLogProvider provider = new FileLogProvider(Path.Combine(dir, "test.log"));
            // Log.Use sets the provider behind the static Log class, so every later Log call in
            // this test goes to this file.
            Log.Use(provider);

            Log.Warn("disk low");
            Log.AtLevel(LogLevels.DEBUG, "detail");
            Log.Exception(new InvalidOperationException("boom"));

            string log = File.ReadAllText(provider.LogFilePath);
            Assert.Contains("[WARN] [LoggingAndJsonTests::LogWritesLevelsAndExceptionReportsThroughFileProvider", log);
            Assert.Contains("[DEBUG]", log);
            Assert.Contains("[EXCEPTION]", log);
            string report = Assert.Single(Directory.GetFiles(Path.Combine(dir, "exceptions")));
            Assert.Contains("\"message\": \"boom\"", File.ReadAllText(report));
            Assert.Contains("#exc/" + Path.GetFileName(report), log);
        }

        [Theory]
        [InlineData("{\"n\": 7, \"s\": \"x\"}", 7, "x")]
        [InlineData("{}", null, null)]
        [InlineData("{\"n\": \"7\", \"s\": 1}", null, null)]
        public void ReadsOptionalJsonProperties(string json, int? number, string? text)
        {
            JsonElement element = JsonDocument.Parse(json).RootElement;

            Assert.Equal(number, element.GetIntOrNull("n"));
            Assert.Equal(text, element.GetStringOrNull("s"));
        }
    }
}
