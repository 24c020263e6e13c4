/*
 * Central file and folder paths: logs and data live under a GalsaRio folder in the user's local
 * application data, while language files and the WebView2 installer sit beside the executable. The
 * computed paths are evaluated on each access, not cached.
 */
using System;
using System.IO;

namespace SequoiaClientHost
{
    internal static class PathConstants
    {
        public const string LogFile = "GalsaRio.log";
        public const string LogDebugFile = "GalsaRio.debug.log";
        public const string LocalCoverDomain = "cover.galsario.local";

        public static string LogDir => Path.Combine(AppDataDir, "Logs");
        public static string DataDir => Path.Combine(AppDataDir, "Data");
        public static string LanguagesDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
        public static string WebView2InstallerPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MicrosoftEdgeWebview2Setup.exe");

        private static string AppDataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalsaRio");
    }
}
