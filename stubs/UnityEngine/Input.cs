// Stand-in for the Unity engine's Input, KeyCode, Touch and TouchScreenKeyboard (UnityEngine): the
// input state, set by the host or a test through the stand-in API below (there is no device).
// GetKeyDown/GetKeyUp and GetMouseButtonDown/Up are true only in the frame the state changed;
// the frame loop (EngineHost) calls EndFrame at the end of each frame to clear them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Input
    {
        static readonly HashSet<KeyCode> _keysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();
        static readonly HashSet<int> _buttonsHeld = new HashSet<int>();
        static readonly HashSet<int> _buttonsDown = new HashSet<int>();
        static readonly HashSet<int> _buttonsUp = new HashSet<int>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static Touch[] _touches = new Touch[0];

        // Stand-in API: press (down = true) or release a key.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (_keysHeld.Add(key))
                    _keysDown.Add(key);
            }
            else if (_keysHeld.Remove(key))
                _keysUp.Add(key);
        }

        // Stand-in API: press (down = true) or release a mouse button (0 left, 1 right, 2 middle).
        public static void SetMouseButton(int button, bool down)
        {
            if (down)
            {
                if (_buttonsHeld.Add(button))
                    _buttonsDown.Add(button);
            }
            else if (_buttonsHeld.Remove(button))
                _buttonsUp.Add(button);
        }

        // Stand-in API: set an axis. The mouse axes ("Mouse X", "Mouse Y", "Mouse ScrollWheel") are
        // movements of one frame and go back to 0 at EndFrame; other axes keep their value.
        public static void SetAxis(string axisName, float value)
        {
            _axes[axisName] = value;
        }

        // Stand-in API (contract with EngineHost): the key events of this frame, as OnGUI gets them.
        internal static List<Event> KeyEvents()
        {
            List<Event> events = new List<Event>();
            bool shift = GetKey(KeyCode.LeftShift) || GetKey(KeyCode.RightShift);
            foreach (KeyCode key in _keysDown)
                events.Add(new Event { type = EventType.KeyDown, keyCode = key, shift = shift });
            foreach (KeyCode key in _keysUp)
                events.Add(new Event { type = EventType.KeyUp, keyCode = key, shift = shift });
            return events;
        }

        // Stand-in API (contract with EngineHost): the frame is over.
        public static void EndFrame()
        {
            _keysDown.Clear();
            _keysUp.Clear();
            _buttonsDown.Clear();
            _buttonsUp.Clear();
            List<string> mouseAxes = new List<string>();
            foreach (string name in _axes.Keys)
                if (name.StartsWith("Mouse "))
                    mouseAxes.Add(name);
            foreach (string name in mouseAxes)
                _axes[name] = 0f;
        }

        // Settable (stand-in API): the mouse position in pixels, origin at the bottom left.
        public static Vector3 mousePosition { get; set; }

        public static int touchCount { get { return _touches.Length; } }

        public static Touch GetTouch(int index)
        {
            return _touches[index];
        }

        public static bool GetKey(KeyCode key) { return _keysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _keysUp.Contains(key); }

        public static bool GetMouseButton(int button) { return _buttonsHeld.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return _buttonsDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return _buttonsUp.Contains(button); }

        // Keys and mouse buttons.
        public static bool anyKey { get { return _keysHeld.Count > 0 || _buttonsHeld.Count > 0; } }
        public static bool anyKeyDown { get { return _keysDown.Count > 0 || _buttonsDown.Count > 0; } }

        // 0 for an axis never set.
        public static float GetAxis(string axisName)
        {
            float value;
            return _axes.TryGetValue(axisName, out value) ? value : 0f;
        }
    }

    public struct Touch
    {
        // Where the finger is, in pixels.
        public Vector2 position { get; }
    }

    // On a phone Open shows the system keyboard. Here nothing is shown, and typing is never done.
    public class TouchScreenKeyboard
    {
        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; }

        public static TouchScreenKeyboard Open(string text)
        {
            TouchScreenKeyboard keyboard = new TouchScreenKeyboard();
            keyboard.text = text ?? "";
            keyboard.active = true;
            return keyboard;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Quote = 39,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Semicolon = 59,
        Equals = 61,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
