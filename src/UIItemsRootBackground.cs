/*
 * Forwards background input to the linked items root: a press stops its scrolling and gives it key
 * focus, hover gives it hover focus, and the wheel scrolls it unless Ctrl is held.
 */
using UnityEngine;

public class UIItemsRootBackground : UIStateButton
{
    public UIItemsRootBase itemsRootControl;
    
    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);
        
        if (pressed)
        {
            itemsRootControl.StopScrolling();

            UIItemsRootBase.KeyFocus(itemsRootControl);
        }
    }

    protected override void OnHover(bool hovered)
    {
        base.OnHover(hovered);
        if (hovered)
        {
            itemsRootControl.HoverFocus();
        }
    }

    protected override void OnScroll(float delta)
    {
        base.OnScroll(delta);
        if (!GUIMainBase.IsPressCtrl)
        {
            itemsRootControl.Scroll(delta);
        }
    }
}
