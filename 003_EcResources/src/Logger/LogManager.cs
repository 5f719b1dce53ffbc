/*
 * Fans log entries out to a list of ILogger observers. Because it is an ILogger itself, a manager
 * can also be an observer of another manager. GlobalLogger is a lazily created shared instance.
 * Registering a logger on any other manager also registers that manager with the global one, and
 * unregistering asks the global one to drop managers that are left empty. The convenience methods
 * build a LogEntry stamped with DateTime.Now. The message-id overloads map id ranges to levels and
 * take their text from EcLanguageManager.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcResources.Language;
using Strings;

namespace EcResources.Logger
{
    /// <summary>
    /// LogManager
    /// </summary>
    public class LogManager:ILogger
    {
        private static LogManager _globalLogger;

        /// <summary>
        /// GlobalLogger
        /// </summary>
        public static LogManager GlobalLogger
        {
            // Replacing the global instance does not move managers that are already registered
            // with the previous one.
            get { return _globalLogger ?? (_globalLogger = new LogManager()); }
            set { _globalLogger = value; }
        }

        private readonly List<ILogger> _observer = new List<ILogger>();

        /// <summary>
        /// LogManager
        /// </summary>
        public LogManager()
        {
        }

        /// <summary>
        /// LogMsg
        /// </summary>
        /// <param name="logEntry"></param>
        public void LogMsg(LogEntry logEntry)
        {
            // Outside PexMode, a null entry is passed to every observer unchanged.
            if (InternalError.PexMode && logEntry == null)
            {
                return;
            }

            foreach (var o in _observer)
            {
                o.LogMsg(logEntry);
            }
        }


        /// <summary>
        /// 设置日志等级
        /// </summary>
        /// <param name="logLevel">日志等级</param>
        public void SetLogLevel(LogLevel logLevel)
        {
            foreach (var o in _observer)
            {
                o.SetLogLevel(logLevel);
            }
        }

        /// <summary>
        /// ProcessMessage
        /// </summary>
        /// <param name="logLevel"></param>
        /// <returns></returns>
        public bool ProcessMessage(LogLevel logLevel)
        {
            // Returns false when there are no observers, since Any over an empty list is false.
            return _observer.Any(o => o.ProcessMessage(logLevel));
        }

        /// <summary>
        /// 注册Logger
        /// </summary>
        /// <param name="observer">Logger</param>
        public void RegisterLogger(ILogger observer)
        {
            // Contains detects duplicates, so each observer is stored at most once and receives
            // each entry once.
            if (_observer.Contains(observer))
            {
                return;
            }

            _observer.Add(observer);
            // Registering on a child hooks that child into the global manager. The global
            // manager's Contains check makes repeated hooks a no-op, and its own GlobalLogger ==
            // this test stops the recursion.
            if (GlobalLogger != this)
            {
                GlobalLogger.RegisterLogger(this);                
            }
        }

        /// <summary>
        /// 解除注册Logger
        /// </summary>
        /// <param name="observer"></param>
        public void UnregisterLogger(ILogger observer)
        {
            if (!_observer.Contains(observer))
            {
                return;
            }

            _observer.Remove(observer);
            // Cleanup removes from the global manager every LogManager that has no observers left.
            // Plain loggers registered directly on the global manager are kept.
            if (GlobalLogger != this)
            {
                GlobalLogger.Cleanup();
            }
        }

        /// <summary>
        /// LogMsg
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="msg"></param>
        public void LogMsg(LogLevel logLevel, String msg)
        {
            LogEntry logEntry = new LogEntry {LogLevel = logLevel, Msg = msg, Time = DateTime.Now};
            LogMsg(logEntry);
        }

        /// <summary>
        /// LogMsg
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="msg"></param>
        /// <param name="slave"></param>
        /// <param name="protocol"></param>
        public void LogMailboxMsg(LogLevel logLevel, String msg, string slave, String protocol)
        {
            LogEntry logEntry = new LogEntry { LogLevel = logLevel, Msg = msg, Time = DateTime.Now, Slave = slave, Protocol = protocol};
            LogMsg(logEntry);
        }

        /// <summary>
        /// LogMsg
        /// </summary>
        /// <param name="msgId"></param>
        /// <param name="args"></param>
        public void LogMsg(LogMsg msgId, params object[] args)
        {
            LogLevel logLevel = LogLevel.EDebug;       

            // Ids from 4200 up are errors, 4100 to 4199 are warnings, 4000 to 4099 are info, and
            // lower ids are debug. For example, 4150 fails the first test and passes the second,
            // giving EWarn.
            if ((int) msgId >= 4200)
                logLevel = LogLevel.EError;
            else if ((int) msgId >= 4100)
                logLevel = LogLevel.EWarn;
            else if ((int) msgId >= 4000)
                logLevel = LogLevel.EInfo;                             

            // A call with no extra arguments passes an empty array rather than null, so the text
            // still goes through string.Format; only an explicit null skips formatting. An unknown
            // id gets the language manager's default text.
            string msg = args != null ? string.Format(EcLanguageManager.Instance[(int) msgId].Text, args) : EcLanguageManager.Instance[(int) msgId].Text;
            LogMsg(logLevel, msg);
        }

        /// <summary>
        /// LogMsg
        /// </summary>
        /// <param name="msgId"></param>
        /// <param name="slave"></param>
        /// <param name="protocol"></param>
        /// <param name="args"></param>
        public void LogMailboxMsgWithSlave(LogMsg msgId, string slave, string protocol, params object[] args)
        {
            LogLevel logLevel = LogLevel.EDebug;

            if ((int) msgId >= 4200)
                logLevel = LogLevel.EError;
            else if ((int) msgId >= 4100)
                logLevel = LogLevel.EWarn;
            else if ((int) msgId >= 4000)
                logLevel = LogLevel.EInfo;

            // With null args, the slave and protocol are dropped and a plain entry is logged
            // instead.
            if (args != null)
            {
                LogMailboxMsg(logLevel, string.Format(EcLanguageManager.Instance[(int) msgId].Text, args), slave, protocol);
                return;
            }

            LogMsg(logLevel, EcLanguageManager.Instance[(int) msgId].Text);
        }

        /// <summary>
        /// LogInternal
        /// </summary>
        /// <param name="msg"></param>
        public void LogInternal(String msg)
        {
            // Languages is null until EcLanguageManager.Init has run, so this method needs Init to
            // run first.
            if (EcLanguageManager.Instance.Languages.Count > 0)
            {
                // The message is passed as the format argument of the EErrInternal text.
                LogMsg(Logger.LogMsg.EErrInternal, msg);
            }
            else
            {                
                LogMsg(LogLevel.EError, StringTable.GetStringEntry66() + msg);
            }

            // A debug copy of the raw message is logged in both cases.
            LogMsg(LogLevel.EDebug, msg);
        }

        /// <summary>
        /// LogDebug
        /// </summary>
        /// <param name="msg"></param>
        public void LogDebug(String msg)
        {
            LogMsg(LogLevel.EDebug, msg);
        }

        /// <summary>
        /// LogWarn
        /// </summary>
        /// <param name="msg"></param>
        public void LogWarn(String msg)
        {
            LogMsg(LogLevel.EWarn, msg);
        }

        /// <summary>
        /// LogError
        /// </summary>
        /// <param name="msg"></param>
        public void LogError(String msg)
        {
            LogMsg(LogLevel.EError, msg);
        }

        /// <summary>
        /// LogInfo
        /// </summary>
        /// <param name="msg"></param>
        public void LogInfo(String msg)
        {
            LogMsg(LogLevel.EInfo, msg);
        }

        /// <summary>
        /// LogException
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="e"></param>
        public void LogException(string msg, Exception e)
        {
            InternalError.ExceptionCount++;
            LogError(msg);
            // Environment.StackTrace is the stack of this logging call, and it is appended after
            // the exception's own text.
            LogMsg(LogLevel.ELogFile, string.Format(StringTable.GetStringEntry67(), msg) + e + StringTable.GetStringEntry68() + System.Environment.StackTrace);
        }

        /// <summary>
        /// LogException
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="e"></param>
        public void LogExceptionInDebug(string msg, Exception e)
        {
            InternalError.ExceptionCount++;
            LogDebug(msg);
            LogMsg(LogLevel.ELogFile, string.Format(StringTable.GetStringEntry67(), msg) + e + StringTable.GetStringEntry68() + System.Environment.StackTrace);
        }

        /// <summary>
        /// Removes from this manager's observers every LogManager that has no observers of its own.
        /// </summary>
        private void Cleanup()
        {            
            bool hasChanged;

            do
            {
                hasChanged = false;
                foreach (ILogger o in _observer)
                {
                    LogManager manager = o as LogManager;

                    if (manager != null && manager._observer.Count == 0)
                    {
                        _observer.Remove(o);
                        hasChanged = true;
                        // The loop leaves the foreach after each removal, because changing a List
                        // during enumeration throws. The do loop then starts a new pass and stops
                        // when a pass removes nothing.
                        break;
                    }
                }

            } while (hasChanged);
        }       
    }
}
