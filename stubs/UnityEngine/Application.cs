// Stand-in for the Unity engine's Application, RuntimePlatform and SystemLanguage (UnityEngine):
// the running player. Stand-in API: platform is settable (default OSXPlayer); systemLanguage is
// English; dataPath and persistentDataPath are settable and default to the folders "Data" and
// "PersistentData" under the current directory (the environment variables UNITY_DATA_PATH and
// UNITY_PERSISTENT_DATA_PATH override the defaults); the folder is created when the path is read.
// OpenURL prints the URL and keeps it in lastOpenedURL; Quit sets quitRequested, which the frame
// loop (EngineHost) acts on; LoadLevel goes to EngineHost.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer
    }

    public enum SystemLanguage
    {
        Afrikaans,
        Arabic,
        Basque,
        Belarusian,
        Bulgarian,
        Catalan,
        Chinese,
        Czech,
        Danish,
        Dutch,
        English,
        Estonian,
        Faroese,
        Finnish,
        French,
        German,
        Greek,
        Hebrew,
        Hungarian,
        Icelandic,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Latvian,
        Lithuanian,
        Norwegian,
        Polish,
        Portuguese,
        Romanian,
        Russian,
        SerboCroatian,
        Slovak,
        Slovenian,
        Spanish,
        Swedish,
        Thai,
        Turkish,
        Ukrainian,
        Vietnamese,
        ChineseSimplified,
        ChineseTraditional,
        Unknown
    }

    public sealed class Application
    {
        static string _dataPath;
        static string _persistentDataPath;
        static int _targetFrameRate = 60;

        // Stand-in API: settable.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.OSXPlayer;

        public static SystemLanguage systemLanguage { get; } = SystemLanguage.English;

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }

        public static int targetFrameRate
        {
            get { return _targetFrameRate; }
            set { _targetFrameRate = value; }
        }

        // Stand-in API: settable.
        public static string dataPath
        {
            get { return Folder(_dataPath, "UNITY_DATA_PATH", "Data"); }
            set { _dataPath = value; }
        }

        // Stand-in API: settable.
        public static string persistentDataPath
        {
            get { return Folder(_persistentDataPath, "UNITY_PERSISTENT_DATA_PATH", "PersistentData"); }
            set { _persistentDataPath = value; }
        }

        static string Folder(string setting, string variable, string defaultName)
        {
            string path = setting;
            if (string.IsNullOrEmpty(path))
                path = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Directory.GetCurrentDirectory(), defaultName);
            path = Path.GetFullPath(path).Replace('\\', '/');
            Directory.CreateDirectory(path);
            return path;
        }

        // Stand-in API: the last URL given to OpenURL.
        public static string lastOpenedURL;

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            lastOpenedURL = url;
        }

        // Stand-in API: set by Quit, cleared by CancelQuit; the frame loop ends when it stays set.
        public static bool quitRequested;

        public static void Quit()
        {
            quitRequested = true;
        }

        public static void CancelQuit()
        {
            quitRequested = false;
        }

        public static void LoadLevel(int index)
        {
            EngineHost.LoadLevel(index);
        }
    }
}
