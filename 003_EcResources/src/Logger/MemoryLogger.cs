/*
 * Holds the newest 32 log entries that pass ProcessMessage, newest first, in a list guarded by a
 * single lock. A changed flag lets a reader poll WasChanged and fetch a snapshot only after new
 * entries arrive or after a Clear.
 */
using System.Collections.Generic;

namespace EcResources.Logger
{
    /// <summary>
    /// MemoryLogger
    /// </summary>
    public class MemoryLogger : AbstractLogger
    {
        private readonly object _lockObject = new object();
        private const int ELoggerMaxMsg = 32;

        private readonly List<LogEntry> _list;
        private bool _changed;

        /// <summary>
        /// MemoryLogger
        /// </summary>
        public MemoryLogger()
        {
            _list = new List<LogEntry>();
        }

        /// <summary>
        /// LogMsg
        /// </summary>
        /// <param name="logEntry"></param>
        public override void LogMsg(LogEntry logEntry)
        {            
            if (InternalError.PexMode && logEntry == null) 
            {
                return;           
            } 
            
            // logEntry must be non-null here unless PexMode is on, otherwise reading LogLevel
            // throws.
            if (!ProcessMessage(logEntry.LogLevel))
            {
                return;
            }


            lock (_lockObject)
            {
                // Inserting at index 0 keeps the newest entry first. With 32 entries, the insert
                // makes 33, count becomes 1, and the oldest (last) entry is removed.
                _list.Insert(0, logEntry);
                int count = _list.Count - ELoggerMaxMsg;

                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        _list.RemoveAt(_list.Count - 1);
                    }
                }
                _changed = true;
            }
        }

        /// <summary>
        /// WasChanged
        /// </summary>
        /// <returns></returns>
        public bool WasChanged()
        {
            lock (_lockObject)
            {
                return _changed;
            }
        }

        /// <summary>
        /// GetEntries
        /// </summary>
        /// <returns></returns>
        public LogEntry[] GetEntries()
        {
            lock (_lockObject)
            {
                // Reading resets the flag. Clear sets the flag so readers notice the emptied list,
                // while GetEntriesAndClearBuffer resets it because its caller already holds every
                // entry.
                _changed = false;
                return _list.ToArray();
            }
        }

        /// <summary>
        /// GetEntriesAndClearBuffer
        /// </summary>
        /// <returns></returns>
        public LogEntry[] GetEntriesAndClearBuffer()
        {
            lock (_lockObject)
            {
                _changed = false;
                LogEntry[] entries = _list.ToArray();
                _list.Clear();

                return entries;
            }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            lock (_lockObject)
            {
                _list.Clear();
                _changed = true;
            }           
        }
    }
}
