/*
 * Maps hover and press events to EventState, and each change redraws the button through the base
 * class. Releasing always returns to Idle, not to the hovered state.
 */
using UnityEngine;

/// <summary>
/// Common기능을 가진 Button
/// </summary>
[ExecuteInEditMode]
public class UICommonButton : UIStateButton
{
    protected override void OnUpdate()
    {
        base.OnUpdate();
    }

    #region UI Event
    protected override void OnClick()
    {
        base.OnClick();
    }

    protected override void OnHover(bool hovered)
    {
        base.OnHover(hovered);
        // 적용
        if (hovered)
        {
            EventState = ButtonState.MouseOvered;
        }
        else
        {
            EventState = ButtonState.Idle;
        }
    }

    /// <summary>
    /// base.OnPress runs first, so the press callbacks fire before the shape changes.
    /// </summary>
    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);
        // 적용
        if (pressed)
        {
            EventState = ButtonState.Pressed;
        }
        else
        {
            EventState = ButtonState.Idle;
        }
    }
    #endregion
}
