// Stand-in for Unity's Application (engine replaced by a plain .NET stand-in).
using System;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public static class Application
    {
        private static readonly object _lock = new object();
        private static string _dataRoot;

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform
        {
            // A fixed value in this stub; Unity reports the platform the player really runs on.
            get { return RuntimePlatform.Android; }
        }

        public static string version
        {
            // Fixed in this stub, where Unity returns the version set in the build's player
            // settings.
            get { return "1.0.0"; }
        }

        /// <summary>The Android package name the game reports for itself (TrackingManager.getPackageName).</summary>
        public static string identifier
        {
            get { return "com.renviza.farmday.android"; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability
        {
            get
            {
                // Any available network counts as a local-area network here, so this stub never
                // reports a carrier data network as Unity can.
                return NetworkInterface.GetIsNetworkAvailable()
                    ? NetworkReachability.ReachableViaLocalAreaNetwork
                    : NetworkReachability.NotReachable;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get { return LanguageOf(CultureInfo.CurrentUICulture); }
        }

        public static string persistentDataPath
        {
            get { return Folder("persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("cache"); }
        }

        public static string dataPath
        {
            get { return Folder("data"); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        /// <summary>Stand-in only: the last URL given to OpenURL, or null.</summary>
        public static string LastOpenedUrl { get; private set; }

        public static void OpenURL(string url)
        {
            // Only records and prints the URL; Unity hands it to the system to open.
            LastOpenedUrl = url;
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            Player.Quit();
        }

        /// <summary>
        /// Stand-in only: points every application folder at a new root (null goes back to GAME_DATA_DIR or the
        /// temp folder).
        /// </summary>
        public static void SetDataRoot(string root)
        {
            lock (_lock)
            {
                _dataRoot = root;
            }
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }

        private static string Folder(string name)
        {
            string root;
            lock (_lock)
            {
                root = _dataRoot;
            }
            if (string.IsNullOrEmpty(root))
            {
                root = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            }
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "game-data");
            }
            // Unlike Unity's per-platform paths, each folder sits under a settable root and is
            // created on every read.
            string path = Path.Combine(Path.GetFullPath(root), name);
            Directory.CreateDirectory(path);
            return path;
        }

        private static SystemLanguage LanguageOf(CultureInfo culture)
        {
            if (culture == null || culture.Equals(CultureInfo.InvariantCulture))
            {
                return SystemLanguage.English;
            }
            if (culture.TwoLetterISOLanguageName == "zh")
            {
                string name = culture.Name;
                if (name.Contains("Hant") || name.EndsWith("TW") || name.EndsWith("HK") || name.EndsWith("MO"))
                {
                    return SystemLanguage.ChineseTraditional;
                }
                return SystemLanguage.ChineseSimplified;
            }
            CultureInfo neutral = culture;
            while (!neutral.IsNeutralCulture && !neutral.Parent.Equals(CultureInfo.InvariantCulture))
            {
                neutral = neutral.Parent;
            }
            SystemLanguage language;
            string englishName = neutral.EnglishName.Split(' ')[0];
            if (Enum.TryParse(englishName, out language))
            {
                return language;
            }
            return SystemLanguage.Unknown;
        }
    }
}
