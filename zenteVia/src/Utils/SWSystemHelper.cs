/*
 * Resolves the per-user swcachedir folder under local application data, and builds file paths and
 * file times from it.
 */
using System.IO;

namespace zenteVia.Utils
{
    class SWSystemHelper
    {
        private static bool inited = false;
        public static string GetEnv(string iEnv)
        {
            return System.Environment.GetEnvironmentVariable(iEnv);
        }

        public static string GetTempFolder()
        {
            string localFolder = GetEnv("LOCALAPPDATA");
            // When LOCALAPPDATA is unset or empty, the path is rebuilt as
            // USERPROFILE\AppData\Local.
            if ((localFolder == null) || (localFolder.Length == 0))
            {
                localFolder = GetEnv("USERPROFILE");
                localFolder += "\\AppData";
                // The static inited flag limits directory creation to the first call in the
                // process. Later calls return the path without touching the disk.
                if (!inited)
                   Directory.CreateDirectory(localFolder);

                localFolder += "\\Local";
                if (!inited)
                   Directory.CreateDirectory(localFolder);
            }

            // The trailing backslash lets callers append a bare file name, as
            // GetLauncherParamsFile does.
            localFolder += "\\swcachedir\\";
            if (!inited)
            {
                Directory.CreateDirectory(localFolder);
                inited = true;
            }

            return localFolder;
        }

        public static string GetLauncherParamsFile()
        {
            return GetTempFolder() + "SWXAppLauncherParams.xml";
        }

        public static long GetFileTimeStamp(string nFile)
        {
            // Converts the local last-write time into a Windows file time, which counts
            // 100-nanosecond ticks in UTC.
            return System.IO.File.GetLastWriteTime(nFile).ToFileTime();
        }
    }
}
