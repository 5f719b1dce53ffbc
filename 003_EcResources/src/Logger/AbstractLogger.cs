namespace EcResources.Logger
{
  /// <summary>
  /// Base implementation for a logger.
  /// </summary>
  public abstract class AbstractLogger : ILogger
  {
    /// <summary>
    /// Current limit for logging. Only messages with a log level greater than or equal
    /// to this limit are processed.
    /// </summary>
    private LogLevel _logLevel = LogLevel.EInfo;


    /// <summary>
    /// Writes the log message.
    /// </summary>
    /// <param name="logEntry">
    /// The message to write. Must not be <strong>null</strong>.
    /// </param>
    public abstract void LogMsg(LogEntry logEntry);


    /// <summary>
    /// Sets the limit of logging.
    /// </summary>
    /// <param name="logLevel">Log level to limit the logging.</param>
    public void SetLogLevel(LogLevel logLevel)
    {
      // Messages below this level are dropped by ProcessMessage; the default is EInfo.
      _logLevel = logLevel;
    }

    #region Utility
    //** Utility ************************************************************
    /// <summary>
    /// Helper function that indicates whether the logger should process the message based on the current set log level.
    /// </summary>
    /// <param name="logLevel">Log level to check</param>
    /// <returns>True, if the log level is within the allowed level (the logger should process the message).</returns>
    public bool ProcessMessage(LogLevel logLevel)
    {
      // Relies on the LogLevel values being ordered from least to most severe.
      return (logLevel >= _logLevel);
    }
    #endregion
  }
}
