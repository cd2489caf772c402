using Ardalis.SmartEnum;

namespace SegmentedContextBuffer.Enums
{
    /// <summary>
    /// Defines the different log levels available for logging throughout the application.
    /// </summary>
    public sealed class LogLevels : SmartEnum<LogLevels>
    {
        /// <summary>
        /// Verbose logging that includes all details and internal state information.
        /// </summary>
        public static readonly LogLevels VERBOSE = new LogLevels("VERBOSE", 1);

        /// <summary>
        /// Detailed information of operations' progress, used during development.
        /// </summary>
        public static readonly LogLevels DEBUG = new LogLevels("DEBUG", 2);

        /// <summary>
        /// General information about operations and state changes.
        /// </summary>
        public static readonly LogLevels INFO = new LogLevels("INFO", 3);

        /// <summary>
        /// Indicators of potential issues that don't prevent operation.
        /// </summary>
        public static readonly LogLevels WARN = new LogLevels("WARN", 4);

        /// <summary>
        /// Errors that prevent proper operation but don't crash the application.
        /// </summary>
        public static readonly LogLevels ERROR = new LogLevels("ERROR", 5);

        /// <summary>
        /// Levels have ascending int values, 1 = VERBOSE up to 5 = ERROR, so higher means more
        /// severe.
        /// </summary>
        private LogLevels(string name, int value) : base(name, value) { }
    }
}
