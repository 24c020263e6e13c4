/*
 * Implements the logger by appending one line per message to a log file and, in debug mode, the
 * same line to a second file. Each line holds local time to milliseconds, the level in brackets,
 * the message and any exception text. A lock keeps concurrent writes through this instance from
 * interleaving.
 */
using IxtelinSequoia.ILogger;
using System;
using System.IO;

namespace IxtelinSequoia.Logger
{
    public class CortexLogger : ISequoiaLogger
    {
        private readonly object _writeLock = new object();
        private readonly string _logFile;
        private readonly string _logDebugFile;
        private readonly bool _debugMode;

        public CortexLogger(string logFile, string logDebugFile, bool debugMode)
        {
            _logFile = logFile;
            _logDebugFile = logDebugFile;
            _debugMode = debugMode;
        }

        public void Info(string message) => Write("INFO", message, null);

        public void Warn(Exception ex, string message) => Write("WARN", message, ex);

        public void Error(string message) => Write("ERROR", message, null);

        public void Error(Exception ex, string message) => Write("ERROR", message, ex);

        private void Write(string level, string message, Exception? ex)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{(ex == null ? string.Empty : " " + ex)}{Environment.NewLine}";
            lock (_writeLock)
            {
                // Write failures propagate to the caller; nothing here catches them.
                File.AppendAllText(_logFile, line);
                if (_debugMode)
                {
                    File.AppendAllText(_logDebugFile, line);
                }
            }
        }
    }
}
