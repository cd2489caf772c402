using System;
using SegmentedContextBuffer.Enums;

namespace SegmentedContextBuffer.Logging
{
    /// <summary>
    /// Contract for log sinks; both methods may receive null source and member, and a null line.
    /// </summary>
    public interface ILogProvider
    {
        /// <summary>
        /// Writes a single structured log entry.
        /// </summary>
        void WriteLog(DateTime timestamp, LogLevels level, string message, string source, string member, int? line);


        /// <summary>
        /// Writes a structured, serialized exception entry.
        /// </summary>
        void WriteException(DateTime timestamp, Exception exception, string source, string member, int? line);
    }


    /// <summary>
    /// Implemented by providers that write to a file, so callers can find the path.
    /// </summary>
    public interface IFileLogProvider
    {
        string LogFilePath { get; }
    }
}
