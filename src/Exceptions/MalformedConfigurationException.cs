using System;

namespace SegmentedContextBuffer.Exceptions
{
    /// <summary>
    /// Exception thrown when a configuration file is malformed or a setting is missing.
    /// </summary>
    public class MalformedConfigurationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MalformedConfigurationException"/> class.
        /// </summary>
        /// <param name="file">The configuration file that caused the exception.</param>
        /// <param name="setting">The setting that was missing or malformed.</param>
        public MalformedConfigurationException(string file, string setting)
            : base($"Configuration setting '{setting}' in file '{file}' is missing or malformed.")
        {
        }
    }
} 
