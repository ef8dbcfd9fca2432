/*
 * Exposes five toggle buttons of the settings window to other code.
 */
using UnityEngine;

public class UISettingsWindow : MotionWindowBase
{
    public UIToggleButton synchronizingStartPose, emulation, lowVertexMode, lowEndMode, hotkeys;
}
