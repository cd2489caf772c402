using System;
using System.IO;
using System.Text.Json;
using SegmentedContextBuffer.Enums;

/// <summary>
/// Logging system for Aurora, the C# AI Orchestrator.
/// Supports multiple log levels, structured formatting, and optional output to text file.
/// </summary>
namespace SegmentedContextBuffer.Logging
{
    /// <summary>
    /// Default log provider implementation. Writes log messages to a text file, and structured error reports to JSON files.
    /// </summary>
    public class FileLogProvider : ILogProvider, IFileLogProvider
    {
        /// <summary>
        /// Static, so every instance in the process shares one lock, including instances that write
        /// to different files.
        /// </summary>
        private static readonly object _lock = new();

        private readonly string _logFile;


        /// <summary>
        /// Initializes a new instance of the <see cref="FileLogProvider"/> class.
        /// </summary>
        /// <param name="filePath">Optional file path for the log file.</param>
        public FileLogProvider(string filePath = null)
        {
            // The default path sits under the application base directory, in a "logs" subfolder.
            this._logFile = filePath ?? System.IO.Path.Combine(AppContext.BaseDirectory, "logs", "aurora.log");

            // Creates the folder up front so AppendAllText does not fail on a missing directory.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this._logFile));
        }


        /// <inheritdoc/>
        public string LogFilePath => this._logFile;


        /// <inheritdoc/>
        public void WriteLog(DateTime timestamp, LogLevels level, string message, string source, string member, int? line)
        {
            source = source ?? "unknown";
            member = member ?? "unknown";
            line = line ?? 0;

            // The format does not convert the time; the trailing Z is only correct if the caller
            // passes UTC, as Log does.
            string logEntry = $"[{timestamp:yyyy-MM-dd HH:mm:ss.fffZ}] [{level}] [{source}::{member} @L{line}] {message}";

            lock (_lock)
            {
                // The lock serializes appends from threads within this process only.
                File.AppendAllText(this._logFile, logEntry + Environment.NewLine);
            }
        }


        /// <inheritdoc/>
        public void WriteException(DateTime timestamp, Exception exception, string source, string member, int? line)
        {
            source = source ?? "unknown";
            member = member ?? "unknown";
            line = line ?? 0;
            // Millisecond timestamp plus the type name, so two reports of the same type in the
            // same millisecond overwrite each other.
            string idSafe = $"{timestamp:yyyy-MM-ddTHHmmssfffZ}-{exception.GetType().Name}";
            // Reports go in an "exceptions" folder next to the log file.
            string outputDir = System.IO.Path.Combine(Path.GetDirectoryName(this._logFile), "exceptions");
            Directory.CreateDirectory(outputDir);

            string jsonPath = System.IO.Path.Combine(outputDir, (idSafe + ".json"));
            string jsonContent = JsonSerializer.Serialize(new
            {
                type = exception.GetType().FullName,
                message = exception.Message,
                stackTrace = exception.StackTrace,
                source = exception.Source,
                targetSite = exception.TargetSite?.ToString(),
                hResult = exception.HResult,
                innerException = exception.InnerException?.Message
            }, new JsonSerializerOptions { WriteIndented = true });

            lock (_lock)
            {
                // The report is written before the log line, so the link in the log always points
                // to a file that exists.
                File.WriteAllText(jsonPath, jsonContent);
            }

            // The link holds only the file name; it resolves relative to the "exceptions" folder.
            string jsonLink = "#exc/" + System.IO.Path.GetFileName(jsonPath);
            string logEntry = $"[{timestamp:yyyy-MM-dd HH:mm:ss.fffZ}] [EXCEPTION] [{source}::{member} @L{line}] {exception.GetType().Name}: {exception.Message} [{jsonLink}]";

            lock (_lock)
            {
                File.AppendAllText(this._logFile, logEntry + Environment.NewLine);
            }
        }
    }
}
