using System;
using System.IO;

namespace SoldeLix
{
    /// <summary>
    /// Appends messages to SoldeLix.log in the LoginManagerLogs folder under the temp path. The
    /// level is written in front of each line; logging never throws to the caller.
    /// </summary>
    public static class Logger
    {
        private static readonly object fileLock = new object();

        public static string LogFilePath
        {
            get { return Path.Combine(Path.GetTempPath(), "LoginManagerLogs", "SoldeLix.log"); }
        }

        public static void Log(string message, uint level)
        {
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
