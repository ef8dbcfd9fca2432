// Stand-in for the Unity engine's small enums (UnityEngine): HideFlags, SendMessageOptions, Space,
// TextureFormat, TextClipping and EventType.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSave = 4,
        NotEditable = 8,
        HideAndDontSave = HideInHierarchy | DontSave | NotEditable
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        /// <summary>
        /// This stub leaves out Unity's DragUpdated (9) and DragPerform (10).
        /// </summary>
        Used = 12,
        Ignore = 11,

        // The lower-case names are older aliases.
        mouseDown = MouseDown,
        mouseUp = MouseUp,
        keyDown = KeyDown,
        keyUp = KeyUp
    }
}
