// Plain stand-in for Unity's Application, Screen, Input, Debug and Social (not the real engine):
// the host sets the device values; links, quitting and platform dialogs are only logged.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English,
        Russian,
        Spanish,
        French,
        Turkish,
        Italian,
        Portuguese,
        German
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

    public static class Application
    {
        /// <summary>Host setting (default English).</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>Host setting (default NotReachable).</summary>
        public static NetworkReachability internetReachability { get; set; }

        /// <summary>Host setting: the device's advertising id; null = none.</summary>
        public static string AdvertisingId { get; set; }

        /// <summary>Host setting: false once the user turned ad tracking off (default true).</summary>
        public static bool AdTrackingEnabled { get; set; } = true;

        /// <summary>Every URL passed to OpenURL, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>True once Quit was called.</summary>
        public static bool QuitRequested { get; private set; }

        public static void SetInternetReachability(NetworkReachability value) { internetReachability = value; }

        /// <summary>False when there is no id; else answers at once and returns true.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            if (AdvertisingId == null)
            {
                return false;
            }
            callback(AdvertisingId, AdTrackingEnabled, null);
            return true;
        }

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            QuitRequested = true;
            Console.WriteLine("Application.Quit");
        }

        internal static void Reset()
        {
            systemLanguage = SystemLanguage.English;
            internetReachability = NetworkReachability.NotReachable;
            AdvertisingId = null;
            AdTrackingEnabled = true;
            OpenedUrls.Clear();
            QuitRequested = false;
        }
    }

    /// <summary>Host setting (default 1080 x 1920).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public enum KeyCode
    {
        Escape,
        M
    }

    /// <summary>The host sets the pointer and sensors and presses keys (Engine.Reset clears them).</summary>
    public static class Input
    {
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get; set; }
        public static Vector3 acceleration { get; set; }

        /// <summary>GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) { pressed.Add(key); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        internal static void BeginFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }

        internal static void EndFrame() { down.Clear(); }

        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
            mousePosition = Vector3.zero;
            touchCount = 0;
            acceleration = Vector3.zero;
        }
    }

    /// <summary>Writes to Console.Out.</summary>
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    /// <summary>Platform dialogs are logged only.</summary>
    public static class Social
    {
        public static void ShowLeaderboardUI() { Console.WriteLine("Social.ShowLeaderboardUI"); }
        public static void ShowAchievementsUI() { Console.WriteLine("Social.ShowAchievementsUI"); }
    }
}
