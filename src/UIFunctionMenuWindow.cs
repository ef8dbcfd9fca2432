/*
 * Context menu for select-all, cut, copy and paste on the focused items control. Each edit button
 * closes the menu, then runs its GUIMainBase handler, and Open enables each button from the
 * control focused at that moment. The open button's state follows focus changes through a static
 * event and is applied in Update.
 */
using UnityEngine;

public class UIFunctionMenuWindow : Window
{
    public UICommonButton openButton;
    public UICommonButton pickAllButton;
    public UICommonButton cutButton;
    public UICommonButton copyButton;
    public UICommonButton pasteButton;

    private bool _openButtonState;

    protected override void Awake()
    {
        base.Awake();

        if(openButton != null)
        {
            openButton.onClick = this.Open;
        }

        if(pickAllButton != null)
        {
            // Close is assigned first so it runs before the handler added with +=, and the same
            // holds for the other edit buttons.
            pickAllButton.onClick = Close;
            pickAllButton.onClick += GUIMainBase.ProcessPickAll;
        }

        if(cutButton != null)
        {
            cutButton.onClick = Close;
            cutButton.onClick += GUIMainBase.ProcessCut;
        }

        if(copyButton != null)
        {
            copyButton.onClick = Close;
            copyButton.onClick += GUIMainBase.ProcessCopy;
        }

        if(pasteButton != null)
        {
            pasteButton.onClick = Close;
            pasteButton.onClick += GUIMainBase.ProcessPaste;
        }

        UIItemsRootBase.onChangeKeyFocus += () => {
            UIItemsRootControl activeControl = UIItemsRootBase.GetActiveFocused() as UIItemsRootControl;

            // Only a focused UIItemsRootControl with useCopyPaste enables the open button.
            _openButtonState = activeControl != null && activeControl.useCopyPaste;
        };
    }

    protected override void Update()
    {
        base.Update();

        // IsEnabled is written only when it differs from the state stored by the focus event.
        if(Application.isPlaying && openButton.IsEnabled != _openButtonState)
          openButton.IsEnabled = _openButtonState;
    }

    public override void Open()
    {
        base.Open();

        UIItemsRootBase activeList = UIItemsRootBase.GetActiveFocused();
        UIItemsRootControl activeControl = UIItemsRootBase.GetActiveFocused() as UIItemsRootControl;
        pickAllButton.IsEnabled = GUIMainBase.IsMultiPickable(activeList);
        cutButton.IsEnabled = GUIMainBase.IsCutable(activeControl);
        copyButton.IsEnabled = GUIMainBase.IsCopyable(activeControl);
        pasteButton.IsEnabled = GUIMainBase.IsPastable(activeControl);
        Debug.Log("FunctionMenu : " + activeList);
    }
}
