namespace Amazon
{
    /// <summary>
    /// Enum to be used for logging client metric options
    /// </summary>
    public enum LogMetricsFormatOption
    {
        /// <summary>
        /// Show client metric Logs in standard format.
        /// </summary>
        Standard,

        /// <summary>
        /// Show client metric Logs in JSON format.
        /// </summary>
        JSON
    };
}
