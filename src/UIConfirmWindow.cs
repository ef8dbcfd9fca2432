/*
 * Reopens the confirm window, closing it first when already open.
 */
using UnityEngine;

public class UIConfirmWindow : Window
{
    public UITextViewer textViewer;
    public override void Open()
    {
        if(IsOpened)
            Close();

        base.Open();
    }
}
