using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using SegmentedContextBuffer.Enums;

/// <summary>
/// Logging system for Aurora, the C# AI Orchestrator.
/// Supports multiple log levels, structured formatting, and optional output to text file.
/// </summary>
namespace SegmentedContextBuffer.Logging
{
    /// <summary>
    /// Logging utility class for Aurora AIO, providing structured logging functionality
    /// with support for multiple log levels and file output.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Created when the class is first used, so the default log folder is created even if Use
        /// later swaps in another provider.
        /// </summary>
        private static ILogProvider _provider = new FileLogProvider();


        /// <summary>
        /// Provides access to the currently active log provider.
        /// </summary>
        public static ILogProvider Provider => _provider;


        /// <summary>
        /// Sets the log provider used by the logging system.
        /// </summary>
        /// <param name="provider">The log provider to use.</param>
        public static void Use(ILogProvider provider)
        {
            // Swapping the provider is not locked; calls already running keep the provider they
            // read.
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }


        /// <summary>
        /// Writes a message to the log at the specified level.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="caller">The name of the member calling the log method.</param>
        /// <param name="file">The name of the file the log method is called from.</param>
        /// <param name="line">The line number the log method is called at.</param>
        public static void AtLevel(LogLevels level, string message,
                [CallerMemberName] string caller = null,
                [CallerFilePath] string file = null,
                [CallerLineNumber] int line = 0)
        {
            // CallerFilePath is the full path at compile time; only the file name without its
            // extension is logged.
            string source = System.IO.Path.GetFileNameWithoutExtension(file);

            // The timestamp is taken in UTC here because the provider's format appends Z.
            _provider.WriteLog(DateTime.UtcNow, level, message, source, caller, line);
        }


        /// <summary>
        /// Logs a message at the VERBOSE level.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="caller">The name of the member calling the log method.</param>
        /// <param name="file">The name of the file the log method is called from.</param>
        /// <param name="line">The line number the log method is called at.</param>
        public static void Verbose(string message,
                [CallerMemberName] string caller = null,
                [CallerFilePath] string file = null,
                [CallerLineNumber] int line = 0)
        {
            string source = System.IO.Path.GetFileNameWithoutExtension(file);

            // The caller attributes must not be passed explicitly, or the logged source and line
            // will be wrong.
            _provider.WriteLog(DateTime.UtcNow, LogLevels.VERBOSE, message, source, caller, line);
        }


        /// <summary>
        /// Logs a message at the DEBUG level.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="caller">The name of the member calling the log method.</param>
        /// <param name="file">The name of the file the log method is called from.</param>
        /// <param name="line">The line number the log method is called at.</param>
        public static void Debug(string message,
                [CallerMemberName] string caller = null,
                [CallerFilePath] string file = null,
                [CallerLineNumber] int line = 0)
        {
            string source = System.IO.Path.GetFileNameWithoutExtension(file);

            _provider.WriteLog(DateTime.UtcNow, LogLevels.DEBUG, message, source, caller, line);
        }


        /// <summary>
        /// Logs a message at the INFO level.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="caller">The name of the member calling the log method.</param>
        /// <param name="file">The name of the file the log method is called from.</param>
        /// <param name="line">The line number the log method is called at.</param>
        public static void Info(string message,
                [CallerMemberName] string caller = null,
                [CallerFilePath] string file = null,
                [CallerLineNumber] int line = 0)
        {
            string source = System.IO.Path.GetFileNameWithoutExtension(file);

            _provider.WriteLog(DateTime.UtcNow, LogLevels.INFO, message, source, caller, line);
        }


        /// <summary>
        /// Logs a message at the WARN level.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="caller">The name of the member calling the log method.</param>
        /// <param name="file">The name of the file the log method is called from.</param>
        /// <param name="line">The line number the log method is called at.</param>
        public static void Warn(string message,
                [CallerMemberName] string caller = null,
                [CallerFilePath] string file = null,
                [CallerLineNumber] int line = 0)
        {
            string source = System.IO.Path.GetFileNameWithoutExtension(file);

            _provider.WriteLog(DateTime.UtcNow, LogLevels.WARN, message, source, caller, line);
        }


        /// <summary>
        /// Logs a message at the ERROR level.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="caller">The name of the member calling the log method.</param>
        /// <param name="file">The name of the file the log method is called from.</param>
        /// <param name="line">The line number the log method is called at.</param>
        public static void Error(string message,
                [CallerMemberName] string caller = null,
                [CallerFilePath] string file = null,
                [CallerLineNumber] int line = 0)
        {
            string source = System.IO.Path.GetFileNameWithoutExtension(file);

            _provider.WriteLog(DateTime.UtcNow, LogLevels.ERROR, message, source, caller, line);
        }


        /// <summary>
        /// Logs an exception at the ERROR level.
        /// </summary>
        /// <param name="ex">The exception to log.</param>
        /// <param name="caller">The name of the member calling the log method.</param>
        /// <param name="file">The name of the file the log method is called from.</param>
        /// <param name="line">The line number the log method is called at.</param>
        public static void Exception(Exception ex,
                [CallerMemberName] string caller = null,
                [CallerFilePath] string file = null,
                [CallerLineNumber] int line = 0)
        {
            string source = System.IO.Path.GetFileNameWithoutExtension(file);
            // Goes through WriteException, which writes a JSON report as well as a log line; the
            // level is not passed.
            _provider.WriteException(DateTime.UtcNow, ex, source, caller, line);
        }
    }
}
