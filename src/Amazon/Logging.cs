using System;

namespace Amazon
{
    /// <summary>
    /// Flags enum to be used for setting the logging options to enable
    /// logging into specific loggers.
    /// </summary>
    [Flags]
    public enum LoggingOptions
    {
        /// <summary>
        /// No logging.
        /// </summary>
        None = 0,

        /// <summary>
        /// Log4Net logging.
        /// </summary>
        Log4Net = 1,

        /// <summary>
        /// .NET System Diagonstics logging.
        /// </summary>
        SystemDiagnostics = 1 << 1,

        /// <summary>
        /// Use the default logger of the platform where code is running.
        /// For example, Unity Engine.
        /// </summary>
        UnityLogger = 3
    }

    /// <summary>
    /// Enum to be used while logging AWS service responses.
    /// </summary>
    public enum ResponseLoggingOption
    {
        /// <summary>
        /// Denotes no response logging.
        /// </summary>
        Never,

        /// <summary>
        /// Denotes logging only when an error occurs.
        /// </summary>
        OnError,

        /// <summary>
        /// Denotes logging for all responses.
        /// </summary>
        Always
    }
}
