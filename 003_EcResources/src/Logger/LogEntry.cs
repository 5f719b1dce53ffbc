/*
 * Holds one log record. ToString fills Constants.LoggerTemplate with the level name, the time in
 * Constants.DateTimeFormat and the message. Protocol and Slave are stored but not used by
 * ToString.
 */
using System;

namespace EcResources.Logger
{
  public class LogEntry
  {
    private LogLevel _logLevel;
    private DateTime _time;
    private string _msg;
    private string _protocol;
    private string _slave;

    public LogLevel LogLevel
    {
        get { return _logLevel; }
        set { _logLevel = value; }
    }

    /// <summary>
    /// Computed on every read from LogLevel, so it follows later changes to the level.
    /// </summary>
    public string LogLevelName
    {
      get { return LogLevelHelper.GetName(LogLevel); }
    }

    public DateTime Time
    {
        get { return _time; }
        set { _time = value; }
    }

    public string Msg
    {
        get { return _msg; }
        set { _msg = value; }
    }

    public string Protocol
    {
        get { return _protocol; }
        set { _protocol = value; }
    }

    public string Slave
    {
        get { return _slave; }
        set { _slave = value; }
    }

    public override string ToString()
    {
      return string.Format(Constants.LoggerTemplate, 
        LogLevelName, 
        Time.ToString(Constants.DateTimeFormat), 
        Msg
        );
    }
  }
}
