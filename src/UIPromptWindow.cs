/*
 * Window exposing a text editor and a text viewer, without behavior of its own.
 */
using UnityEngine;

public class UIPromptWindow : Window
{
    public UITextEditor textEditor;
    public UITextViewer textViewer;
}
