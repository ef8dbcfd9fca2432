/*
 * Reads and writes clipboard text through static members. On mobile the text lives in a static
 * field inside the process. Elsewhere it goes through GUIUtility.systemCopyBuffer, reached by
 * reflection and cached after the first lookup. GetFormat and GetContent split the stored text at
 * its first newline into a header and a body.
 */
using System.Reflection;
using UnityEngine;

public class ClipboardHelper
{
    static PropertyInfo _systemCopyBuffer = null;
    protected static string _clipboard = string.Empty;

    static PropertyInfo _SystemCopyBuffer
    {
        get
        {
            if (_systemCopyBuffer == null)
            {
                var t = typeof(GUIUtility);
                // Throws if the property cannot be found with these binding flags, so every
                // non-mobile clipboard call fails the same way.
                _systemCopyBuffer = t.GetProperty("systemCopyBuffer", BindingFlags.NonPublic | BindingFlags.Static);
                if (_systemCopyBuffer == null)
                    throw new System.Exception("Can't access internal member 'GUIUtility.systemCopyBuffer' it may have been removed / renamed");
            }

            return _systemCopyBuffer;
        }
    }

    protected static string _Clipboard
    {
        get
        {
            if (PlatformPluginsManager.IsMobile)
            {
                return _clipboard;
            }
            var pi = _SystemCopyBuffer;
            return (string)pi.GetValue(null, null);
        }
        set
        {
            if (PlatformPluginsManager.IsMobile)
            {
                _clipboard = value;
            }
            else
            {
                var pi = _SystemCopyBuffer;
                pi.SetValue(null, value, null);
            }
        }
    }

    public static bool IsCopied
    {
        get { return !string.IsNullOrEmpty(_Clipboard); }
    }

    /// <summary>
    /// Example: "fmt\nbody" gives "fmt". Text without a newline gives an empty string.
    /// </summary>
    public static string GetFormat()
    {
        string key = _Clipboard;
        int idx = key.IndexOf('\n');
        if (idx > -1)
        {
            return key.Remove(idx, key.Length - idx);
        }

        return string.Empty;
    }

    /// <summary>
    /// Example: "fmt\nline1\nline2" gives "line1\nline2". Without a newline the result is empty,
    /// not the whole text.
    /// </summary>
    public static string GetContent()
    {
        string key = _Clipboard;
        int idx = key.IndexOf('\n');
        if (idx > -1)
        {
            return key.Remove(0, (idx + 1));
        }

        return string.Empty;
    }

    public static string GetText()
    {
        return _Clipboard;
    }

    public static void SetText(string text)
    {
        _Clipboard = text;
    }
}
