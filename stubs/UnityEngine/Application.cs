// Stand-in for UnityEngine.Application: the data folders (settable by the host), isPlaying, and the log
// event that tests can listen to.
using System;
using System.IO;

namespace UnityEngine
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        private static string s_dataPath;
        private static string s_persistentDataPath;

        // The Assets folder; the host sets it. Default: Assets under the working directory.
        public static string dataPath
        {
            get { return s_dataPath ?? Path.Combine(Environment.CurrentDirectory, "Assets"); }
            set { s_dataPath = value; }
        }

        // The save folder; the host or a test may set it. Default: a folder under the system temp folder.
        // It is created when asked for, as Unity's is always there.
        public static string persistentDataPath
        {
            get
            {
                string path = s_persistentDataPath ?? Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
            set { s_persistentDataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static event LogCallback logMessageReceived;

        // Nothing to stop: the host's frame loop has already returned once the main menu is reached.
        public static void Quit()
        {
        }

        internal static void Report(LogType type, string condition, string stackTrace)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }
}
