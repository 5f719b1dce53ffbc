/*
 * Converts LogLevel values to and from their upper-case names.
 */
namespace EcResources.Logger
{
  public static class LogLevelHelper
  {
    /// <summary>
    /// Every level other than debug, info and warn is named "ERROR", including ELogFile.
    /// </summary>
    public static string GetName(this LogLevel input)
    {
      switch (input)
      {
        case LogLevel.EDebug:
          return "DEBUG";
        case LogLevel.EInfo:
          return "INFO";
        case LogLevel.EWarn:
          return "WARN";
        default:
          return "ERROR";
      }
    }


    /// <summary>
    /// The input value is ignored; only the string decides. Matching is case-sensitive, and any
    /// other string, including "ERROR", "info" or null, gives EError. ELogFile is named "ERROR" and
    /// therefore parses back as EError.
    /// </summary>
    public static LogLevel Parse(this LogLevel input, string value)
    {
      LogLevel output = LogLevel.EError;
      switch (value)
      {
        case "DEBUG":
          output = LogLevel.EDebug;
          break;
        case "INFO":
          output = LogLevel.EInfo;
          break;
        case "WARN":
          output = LogLevel.EWarn;
          break;
      }
      return output;
    }
  }
}
