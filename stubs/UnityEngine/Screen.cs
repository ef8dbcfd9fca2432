// Stand-in for the Unity engine's Screen, SystemInfo and QualitySettings (UnityEngine): the display
// the player runs on. Stand-in API: width and height are settable (default 1280 x 800, at 96 dpi);
// SetResolution sets them. No window is opened.
namespace UnityEngine
{
    public sealed class Screen
    {
        static int _width = 1280;
        static int _height = 800;
        static float _dpi = 96f;

        // Stand-in API: settable.
        public static int width { get { return _width; } set { _width = value; } }

        // Stand-in API: settable.
        public static int height { get { return _height; } set { _height = value; } }

        public static float dpi { get { return _dpi; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width;
            _height = height;
        }
    }

    public sealed class SystemInfo
    {
        public static int maxTextureSize { get; } = 4096;
    }

    public sealed class QualitySettings
    {
        static int _level;

        public static int GetQualityLevel()
        {
            return _level;
        }

        public static void SetQualityLevel(int index)
        {
            _level = index;
        }
    }
}
