/*
 * Appends timestamped lines to the file at LogFilePath through one lazily created shared handler,
 * with static flags that switch logging on and choose exception detail.
 */
using System;
using System.IO;

namespace CyreZo
{
    class BugsHandler
    {
        public static bool DebugTrace;
        public static bool EncryptLogs;
        public static bool LogEnabled;
        public static string LogFilePath;

        private static BugsHandler handler;

        public static BugsHandler getHandler()
        {
            if (handler == null)
                handler = new BugsHandler();
            return handler;
        }

        public void Log(string message)
        {
            // With LogEnabled false nothing is written; otherwise LogFilePath must be set.
            if (LogEnabled)
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }

        public void Log(Exception e, bool flag)
        {
            // DebugTrace logs the full exception with stack trace, else only its message.
            Log(DebugTrace ? e.ToString() : e.Message);
        }
    }
}
