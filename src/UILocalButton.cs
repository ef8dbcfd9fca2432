/*
 * Forwards hover, press, click, drag and scroll events from this button to rootButton via
 * SendMessage, after running the base handling. ignoreCallback turns off all forwarding, and
 * eventMask selects which kinds are passed on.
 */
using UnityEngine;

public class UILocalButton : UICommonButton
{
    public EventMask eventMask = EventMask.All;

    /// <summary>
    /// When true, only this button's own base handlers run and nothing reaches rootButton.
    /// </summary>
    public bool ignoreCallback = false;
    public UIButtonBase rootButton;

    protected override void OnHover(bool hovered)
    {
        base.OnHover(hovered);
        if (this.ignoreCallback)
            return;

        // DontRequireReceiver lets the message go unhandled without an error.
        if ((eventMask & EventMask.Hover) == EventMask.Hover)
            this.rootButton.SendMessage("OnHover", hovered, SendMessageOptions.DontRequireReceiver);
    }

    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);
        if (this.ignoreCallback)
            return;

        if ((eventMask & EventMask.Press) == EventMask.Press)
            this.rootButton.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (this.ignoreCallback)
            return;

        // Click forwarding is gated by the Press bit, so masking out Press also stops clicks from
        // being forwarded.
        if ((eventMask & EventMask.Press) == EventMask.Press)
            this.rootButton.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    protected override void OnDrag(Vector2 dragMount)
    {
        base.OnDrag(dragMount);
        if (this.ignoreCallback)
            return;

        if ((eventMask & EventMask.Drag) == EventMask.Drag)
            this.rootButton.SendMessage("OnDrag", dragMount, SendMessageOptions.DontRequireReceiver);
    }

    protected override void OnScroll(float mount)
    {
        base.OnScroll(mount);
        if (this.ignoreCallback)
            return;

        if ((eventMask & EventMask.Scroll) == EventMask.Scroll)
            this.rootButton.SendMessage("OnScroll", mount, SendMessageOptions.DontRequireReceiver);
    }

}
