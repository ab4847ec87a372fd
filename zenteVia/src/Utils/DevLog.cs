using System;
using System.IO;
using System.Threading;

namespace zenteVia
{
    /// <summary>
    /// The developer log: every line is appended to zenteVia.log in the LoginManagerLogs folder
    /// under the temp path. withDetails adds the thread id and, when given, the caller's line and
    /// function. Logging never throws to the caller.
    /// </summary>
    static class DevLog
    {
        private static readonly object fileLock = new object();

        public static string LogFilePath
        {
            get { return Path.Combine(Path.GetTempPath(), "LoginManagerLogs", "zenteVia.log"); }
        }

        public static void WriteLine(string msg, bool withDetails = false, int line = 0, string function = "")
        {
            string prefix = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " ";
            if (withDetails)
            {
                prefix += "[" + Thread.CurrentThread.ManagedThreadId + "] ";
                if (!string.IsNullOrEmpty(function))
                    prefix += function + ":" + line + " ";
            }
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, prefix + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void WriteExceptionInfo(Exception ex)
        {
            WriteLine("Exception: " + ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace, true);
        }
    }

    /// <summary>
    /// Logs how long the block it is created for took, when it is disposed.
    /// </summary>
    sealed class FuncElapsedTimeTracker : IDisposable
    {
        private readonly string name;
        private readonly System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

        public FuncElapsedTimeTracker(string blockName)
        {
            name = blockName;
        }

        public void Dispose()
        {
            watch.Stop();
            DevLog.WriteLine(name + " took " + watch.ElapsedMilliseconds + " ms");
        }
    }
}
