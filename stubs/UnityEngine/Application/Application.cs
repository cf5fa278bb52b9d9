// Stand-in for the Unity engine: Application, Screen, SystemInfo, Cursor and Debug.
// Paths and flags come from UnityStandIn.Engine, which the player sets; Debug.Log writes to
// standard output and raises Application.logMessageReceivedThreaded.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityStandIn;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        public static string dataPath => Settings.EnsureFolder(Settings.DataPath);
        public static string persistentDataPath => Settings.EnsureFolder(Settings.PersistentDataPath);
        public static string absoluteURL => Settings.AbsoluteUrl;
        public static string version => Settings.Version;
        public static string unityVersion => "6000.0 (stand-in)";
        public static bool isEditor => Settings.IsEditor;
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Fixed at true here, whereas Unity reports whether the player window currently has focus.
        /// </summary>
        public static bool isFocused => true;
        public static bool isMobilePlatform => Settings.IsMobilePlatform;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => Settings.Platform;

        public static SystemLanguage systemLanguage
        {
            // Only these eleven language codes are mapped and every other culture gives English,
            // whereas Unity reports the system's own language, for example Japanese on a Japanese
            // system.
            get
            {
                string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                switch (code)
                {
                    case "ca": return SystemLanguage.Catalan;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "id": return SystemLanguage.Indonesian;
                    case "it": return SystemLanguage.Italian;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "tr": return SystemLanguage.Turkish;
                    case "vi": return SystemLanguage.Vietnamese;
                    case "es": return SystemLanguage.Spanish;
                    case "nl": return SystemLanguage.Dutch;
                    default: return SystemLanguage.English;
                }
            }
        }

        /// <summary>Asks the player to stop after this frame.</summary>
        public static void Quit() => Engine.QuitRequested = true;

        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceivedThreaded;
            if (handlers == null) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
            }
        }
    }

    public static class Screen
    {
        public static int width => Settings.ScreenWidth;
        public static int height => Settings.ScreenHeight;
        /// <summary>
        /// Setting this only stores the value in this stub; in Unity it switches the window's
        /// full-screen mode.
        /// </summary>
        public static bool fullScreen { get; set; }
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Stand-in (no graphics device)";
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType => UnityEngine.Rendering.GraphicsDeviceType.Null;
        public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
        /// <summary>
        /// Derived from the garbage collector's available-memory figure in megabytes, not from the
        /// machine's physical memory that Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    /// <summary>
    /// Both properties only store their values in this stub, while Unity actually locks or hides
    /// the system cursor.
    /// </summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        public static bool isDebugBuild => Settings.IsDebugBuild;

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        /// <summary>
        /// The context object is passed on, but Write ignores it, while Unity uses it to select
        /// that object in the editor.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);

        internal static void LogException(Exception exception, Object context = null)
        {
            if (exception is System.Reflection.TargetInvocationException t && t.InnerException != null) exception = t.InnerException;
            string text = exception.GetType().Name + ": " + exception.Message;
            lock (s_Lock) Console.Out.WriteLine(text + Environment.NewLine + exception.StackTrace);
            Application.RaiseLog(text, exception.StackTrace ?? "", LogType.Exception);
        }

        static void Write(LogType type, object message, Object context)
        {
            string text = message is string s ? s : message?.ToString() ?? "Null";
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : "";
            string stack = type == LogType.Log ? "" : Environment.StackTrace;
            lock (s_Lock) Console.Out.WriteLine(prefix + text);
            Application.RaiseLog(text, stack, type);
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }
}

namespace UnityStandIn
{
    /// <summary>What the player sets before the first frame: paths, screen size and platform flags.</summary>
    public static class Settings
    {
        /// <summary>Application.persistentDataPath: saves, photos, the feedback outbox, PlayerPrefs.</summary>
        public static string PersistentDataPath = Path.GetFullPath("PlayerData");

        /// <summary>Application.dataPath: the game's own data folder (logs are written beside it).</summary>
        public static string DataPath = Path.GetFullPath(Path.Combine("PlayerData", "Game_Data"));

        /// <summary>The folder Resources.Load reads from; found by looking upward for DralaRia.Game/Resources.</summary>
        public static string ResourcesRoot = FindResources();

        public static string AbsoluteUrl = "";
        public static string Version = "1.0";
        public static bool IsMobilePlatform;
        /// <summary>Debug.isDebugBuild: a development build, as the player's --development sets it.</summary>
        public static bool IsDebugBuild;
        /// <summary>Application.isEditor: the game run in the editor's play mode (a test may ask for it).</summary>
        public static bool IsEditor;
        public static int ScreenWidth = 1280;
        public static int ScreenHeight = 720;

        public static RuntimePlatform Platform =
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        static string FindResources()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "DralaRia.Game", "Resources");
                    if (Directory.Exists(candidate)) return candidate;
                }
            return Path.GetFullPath(Path.Combine("DralaRia.Game", "Resources"));
        }

        internal static string EnsureFolder(string path)
        {
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }
    }
}
