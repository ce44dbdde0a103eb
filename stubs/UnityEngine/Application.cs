// Stand-in for Unity's Application, Debug, SystemInfo and Screen. The data folder is the one the
// host or a test gives Engine.Init; the device is an Android phone. Debug output goes to stderr
// (stdout is the host's screen) and raises Application.logMessageReceived.
using System;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        public static string version { get; set; } = "1.0.0";
        /// <summary>
        /// Always Android in this stub, while Unity reports the platform the player actually runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always false here, while Unity gives true when the game runs inside the Unity Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = 30;

        private static string Folder(string name)
        {
            string path = Path.Combine(Engine.dataPath ?? Path.GetTempPath(), name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Only sets the engine's flag here, while Unity's call shuts the player down.
        /// </summary>
        public static void Quit() { Engine.quitRequested = true; }

        // The device's advertising id: one per data folder, with tracking allowed.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            // The callback runs before this method returns, while Unity calls it later.
            callback(SystemInfo.IdInDataFolder("advertising-id"), true, "");
            return true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        private static readonly object consoleLock = new object();

        public static void Log(object message) { Write(LogType.Log, message, ""); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception, exception?.StackTrace ?? ""); }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : "" + message;
            lock (consoleLock)
            {
                Console.Error.WriteLine("[" + type + "] " + (message is Exception ? message.ToString() : text));
            }
            if (Thread.CurrentThread.ManagedThreadId == Engine.mainThreadId) Application.RaiseLog(text, stackTrace, type);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return IdInDataFolder("device-id"); } }

        // An id kept in a file of the data folder, so that each data folder is one device.
        internal static string IdInDataFolder(string file)
        {
            string path = Path.Combine(Engine.dataPath ?? Path.GetTempPath(), file);
            if (!File.Exists(path)) File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            return File.ReadAllText(path).Trim();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes in this stub, while Unity reports the device's own screen.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 420f; } }
    }
}
