using System;

namespace EcResources.Logger
{
  public class ConsoleLogger : AbstractLogger
  {
    /// <summary>
    /// Writes a given logentry to the console.
    /// </summary>
    /// <param name="logEntry">The given logentry.</param>
    public override void LogMsg(LogEntry logEntry)
    {
      if (logEntry == null)
      {
        return;
      }

      if (!ProcessMessage(logEntry.LogLevel))
      {
        return;
      }

      // Written to standard error, not standard output.
      Console.Error.WriteLine(logEntry.ToString());
    }
  }
}
