/*
 * In a Windows player build, strips the foreground window's frame down to a plain border at
 * startup and moves it to screenPosition, and also draws the mouse position on screen.
 */
using UnityEngine;
using System.Runtime.InteropServices;


public class WindowMode : MonoBehaviour
{
    const uint SWP_NOMOVE = 0x0002;
    const uint SWP_NOSIZE = 0x0001;
    const uint SWP_NOZORDER = 0x0004;

    const uint SWP_HIDEWINDOW = 0x0080;
    const uint SWP_SHOWWINDOW = 0x0040;

    const int GWL_STYLE = -16;
    //windowed
    const int WS_TILED = 0x00000000;
    const int WS_MAXIMIZEBOX = 0x00010000;
    const int WS_MINIMIZEBOX = 0x00020000;
    const int WS_SIZEBOX = 0x00040000;
    const int WS_SYSMENU = 0x00080000;
    const int WS_VSCROLL = 0x00200000;
    const int WS_DLGFRAME = 0x00400000;
    const int WS_BORDER = 0x00800000;
    const int WS_CAPTION = 0x00C00000;

    [DllImport("user32.dll")]
    static extern System.IntPtr SetWindowLong(System.IntPtr hwnd, int _nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    static extern bool SetWindowPos(System.IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    static extern System.IntPtr GetForegroundWindow();

    public Rect screenPosition;

    void Awake()
    {
        // Skipped in the editor so the editor's own window is left alone; the code relies on the
        // game window being in the foreground during Awake.
        if (this.enabled && !Application.isEditor)
        {
            // Replaces the whole style with WS_BORDER alone, so the caption, system menu and
            // resize box are dropped.
            SetWindowLong(GetForegroundWindow(), GWL_STYLE, WS_BORDER);
            SetWindowPos(GetForegroundWindow(), 0, (int)screenPosition.x, (int)screenPosition.y, (int)screenPosition.width, (int)screenPosition.height, SWP_SHOWWINDOW);
        }
    }

    void OnGUI()
    {
        // Shows the pointer position in screen pixels, measured from the bottom-left corner.
        GUI.Label(new Rect(0, 50, 200, 30), Input.mousePosition.ToString());
    }
}
