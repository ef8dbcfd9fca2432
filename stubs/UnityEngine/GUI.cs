// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine): GUI, GUILayout,
// GUILayoutOption, GUIStyle, GUIStyleState, GUIContent, GUISkin, GUISettings, GUIUtility, Event and
// TextEditor. Nothing is drawn: a Button is never clicked (returns false), a TextArea hands back
// the text it was given, a scroll view keeps its position. Focus and the per-control state objects
// are kept. Event.current is the event being handled: the frame loop sets it for each key event it
// sends to OnGUI (a test may set it too, stand-in API), and it is null otherwise.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        static GUISkin _skin;

        public static Color color { set { } }

        public static GUISkin skin
        {
            get
            {
                if (_skin == null)
                    _skin = new GUISkin();
                return _skin;
            }
        }

        // Controls are not laid out, so the name only matters to FocusControl.
        public static void SetNextControlName(string name)
        {
        }

        // Gives keyboard focus to the control of that name (0, no control, for an empty name).
        public static void FocusControl(string name)
        {
            GUIUtility.keyboardControl = string.IsNullOrEmpty(name) ? 0 : GUIUtility.ControlIdOf(name);
        }

        public static void Label(Rect position, string text)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static string TextArea(Rect position, string text)
        {
            return text;
        }
    }

    public class GUILayout
    {
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return false;
        }

        public static string TextArea(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
        {
            return text;
        }

        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
    }

    public sealed class GUILayoutOption
    {
        public readonly string option;
        public readonly object value;

        internal GUILayoutOption(string option, object value)
        {
            this.option = option;
            this.value = value;
        }
    }

    public class GUIContent
    {
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }

        public GUIContent()
        {
            text = "";
            tooltip = "";
        }

        public GUIContent(string text)
        {
            this.text = text;
            tooltip = "";
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
            padding = new RectOffset();
        }

        public GUIStyleState normal { get; set; }
        public RectOffset padding { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }

        // No glyph metrics are at hand: each character is taken as half the font size wide and each
        // line as the font size high (13 pixels when fontSize is 0, the default size), plus padding.
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13f;
            string text = content != null && content.text != null ? content.text : "";
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            return new Vector2(longest * size * 0.5f + padding.left + padding.right, lines.Length * size + padding.top + padding.bottom);
        }
    }

    public sealed class GUISettings
    {
        public Color cursorColor { get; set; }
    }

    public sealed class GUISkin : Object
    {
        readonly GUISettings _settings = new GUISettings();

        public GUISettings settings { get { return _settings; } }
    }

    public class GUIUtility
    {
        static readonly Dictionary<string, int> _controlIds = new Dictionary<string, int>();
        static readonly Dictionary<KeyValuePair<Type, int>, object> _stateObjects = new Dictionary<KeyValuePair<Type, int>, object>();
        static string _copyBuffer = "";

        public static int keyboardControl { get; set; }

        // The engine keeps this one internal; callers reach it through reflection. It is the clipboard
        // of this process.
        internal static string systemCopyBuffer
        {
            get { return _copyBuffer; }
            set { _copyBuffer = value ?? ""; }
        }

        internal static int ControlIdOf(string name)
        {
            int id;
            if (!_controlIds.TryGetValue(name, out id))
            {
                id = _controlIds.Count + 1;
                _controlIds[name] = id;
            }
            return id;
        }

        // One object of type t per control id, made on first request.
        public static object GetStateObject(Type t, int controlID)
        {
            KeyValuePair<Type, int> key = new KeyValuePair<Type, int>(t, controlID);
            object state;
            if (!_stateObjects.TryGetValue(key, out state))
            {
                state = Activator.CreateInstance(t);
                _stateObjects[key] = state;
            }
            return state;
        }
    }

    public class TextEditor
    {
        public GUIContent content = new GUIContent();
        public int pos;
        public int selectPos;

        public void SelectAll()
        {
            selectPos = 0;
            pos = content != null && content.text != null ? content.text.Length : 0;
        }
    }

    public sealed class Event
    {
        // Stand-in API: settable; the event OnGUI is handling.
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public bool shift { get; set; }

        public bool isKey
        {
            get { return type == EventType.KeyDown || type == EventType.KeyUp; }
        }
    }
}
