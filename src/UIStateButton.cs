/*
 * Base for buttons whose look follows three states: an event state (idle, hovered or pressed), an
 * enabled state and a selected state. Each state setter calls _UpdateShape, which picks colours
 * from the skin table or from fixed label keys and runs the disable animation. Clicks count only
 * when there is no multi-touch, the button is enabled and no long-press tooltip is ending. Each
 * counted click records its touch position, so a following double-click can be checked against the
 * previous click.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 버튼 EventState에 따라 연출이 달라지는 버튼들의 베이스 클래스
/// </summary>
[ExecuteInEditMode]
public abstract class UIStateButton : UIButtonBase
{
    public ColorController colorController;

    /// <summary>
    /// On every shape update it runs toward alpha 0 while disabled and toward 1 while enabled.
    /// </summary>
    public AnimationBase disableAnimation;

    /// <summary>
    /// Each entry gets the label colours; Refresh adds the label's own ColorController if it is
    /// missing.
    /// </summary>
    public List<ColorController> labelColorControllers;

    /// <summary>
    /// skin table에서 Color를 바꾸고 싶은 경우에 이름 지정.
    /// </summary>
    public string skinColor = string.Empty;
    /// <summary>
    /// Skin name for the label controllers. When it is empty, they use labelColorKeyDisable and
    /// labelColorKeyEnable instead.
    /// </summary>
    public string labelSkinColor = string.Empty;
    public string labelColorKeyDisable = "dim01";
    public string labelColorKeyEnable = "white";

    public UILabel label;

    [SerializeField]
    private ButtonState _eventState;

    [SerializeField]
    private EnableState _enableState;

    [SerializeField]
    private SelectedState _focusState;

    /// <summary>
    /// A negative value plays the button's own sound through UIAudioManager; zero or more plays the
    /// sound at that index.
    /// </summary>
    public int audioIndex = -1;

    /// <summary>
    /// Holds the touch positions of at most the last two counted clicks.
    /// </summary>
    private System.Collections.Generic.Queue<Vector2> _clickQueue = new Queue<Vector2>();

    /// <summary>
    /// When true, UIToggleButton skips its onCheck callback on state changes.
    /// </summary>
    public bool IgnoreCallback { get; set; }

    public ButtonState EventState
    {
        get
        {
            return _eventState;
        }
        set
        {
            _eventState = value;
            _UpdateShape();
        }
    }

    protected EnableState EnabledState
    {
        get
        {
            return _enableState;
        }
        set
        {
            _enableState = value;
            _UpdateShape();
        }
    }

    public SelectedState SelectedState
    {
        get
        {
            return _focusState;
        }
        set
        {
            _focusState = value;
            _UpdateShape();
        }
    }

    #region 속성
    /// <summary>
    /// EnabledState를 통해 Button이 동작할 수 있는 상태인지를 판단한다.라벨을 가지고 있는 경우 라벨의 색도 변경한다.
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            return EnabledState == EnableState.Enabled;
        }
        set
        {
            EnabledState = value ? EnableState.Enabled : EnableState.Disabled;
        }
    }
    protected bool _UseSkinColor
    {
        get
        {
            return !string.IsNullOrEmpty(skinColor);
        }
    }
    protected bool _UseLabelSkinColor
    {
        get
        {
            return !string.IsNullOrEmpty(labelSkinColor);
        }
    }
    #endregion

    /// <summary>
    /// Returning to Idle here redraws the button in its idle look, so it does not show a hovered or
    /// pressed look when enabled again.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        if (EventState != ButtonState.Idle)
        {
            this.EventState = ButtonState.Idle;
        }
    }

    #region components.ButtonBase override

    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);

        // 눌림 상태에 대한 델리게이트 제공
        if (pressed)
        {
            if (onPressDown != null) onPressDown();
        }
        else
        {
            if (onPressUp != null) onPressUp();
        }
    }

    protected override void OnClick()
    {
        base.OnClick();

        // The position is enqueued before the callback runs, so a double-click that follows can
        // compare it. A third click pushes out the oldest: clicks at A, B and C leave B and C.
        if ((Root3D.IsMultiTouching == false) && IsEnabled && !isLongTooltip)
        {
            _clickQueue.Enqueue(ScreenResolution.LastTouchPosition);

            if (_clickQueue.Count > 2)
            {
                _clickQueue.Dequeue();
            }

            // The sound plays before onClick runs.
            AudioEffect();
            if (onClick != null) onClick();
        }
    }

    protected override void OnDoubleClick()
    {
        base.OnDoubleClick();

        // Needs two recorded clicks, and dequeues both, so the queue is empty afterwards and each
        // pair is tested only once. Example: (100, 100) and (105, 103) are about 5.8 apart, below
        // 10, so onDoubleClick fires.
        if (_clickQueue.Count == 2)
        {
            var p2 = _clickQueue.Dequeue();
            var p1 = _clickQueue.Dequeue();
            var dis = Vector2.Distance(p1, p2);
            if (dis < 10f)
            {
                if (onDoubleClick != null) onDoubleClick();
            }
        }
    }

    protected virtual void AudioEffect()
    {
        if (audioIndex < 0)
        {
            UIAudioManager.PlaySound(this);
        }
        else
        {
            UIAudioManager.PlaySound(audioIndex);
        }
    }

    public override void Refresh()
    {
        // The base refresh runs first, then the label controller is adopted, and the final
        // _UpdateShape reapplies colours with the updated list.
        base.Refresh();

        if (label != null)
        {
            var labelColorController = label.GetComponent<ColorController>();
            if (labelColorController != null
                && !labelColorControllers.Contains(labelColorController))
            {
                labelColorControllers.Add(labelColorController);
            }
        }

        _UpdateShape();
    }

    /// <summary>
    /// Colour indices passed to SetSkinColor: 0 disabled, 1 idle, 2 hovered, 3 pressed, 4 idle with
    /// Selected1, 5 idle with Selected2. Hover and press take precedence over selection, which
    /// shows only while idle.
    /// </summary>
    protected virtual void _UpdateShape()
    {
        if (EnabledState == EnableState.Disabled)
        {
            if (disableAnimation != null)
            {
                disableAnimation.HalfAnimate(true);
            }

            // The disabled look ignores the event and selected states. Without a skin name, the
            // button's colourController is left as it is.
            if (colorController != null && _UseSkinColor)
            {
                colorController.SetSkinColor(skinColor, 0);
            }

            if (labelColorControllers != null)
            {
                if (_UseLabelSkinColor)
                {
                    foreach (var controller in labelColorControllers)
                    {
                        controller.SetSkinColor(labelSkinColor, 0);
                    }
                }
                else
                {
                    foreach (var controller in labelColorControllers)
                    {
                        controller.SetColorKey(labelColorKeyDisable);
                    }
                }
            }
        }
        else
        {
            if (disableAnimation != null)
            {
                disableAnimation.HalfAnimate(false);
            }

            if (labelColorControllers != null)
            {
                if (_UseLabelSkinColor)
                {
                    if (EventState == ButtonState.MouseOvered)
                    {
                        foreach (var controller in labelColorControllers)
                        {
                            controller.SetSkinColor(labelSkinColor, 2);
                        }
                    }
                    else if (EventState == ButtonState.Pressed)
                    {
                        foreach (var controller in labelColorControllers)
                        {
                            controller.SetSkinColor(labelSkinColor, 3);
                        }
                    }
                    else if (EventState == ButtonState.Idle)
                    {
                        if (SelectedState == SelectedState.Selected1)
                        {
                            foreach (var controller in labelColorControllers)
                            {
                                controller.SetSkinColor(labelSkinColor, 4);
                            }
                        }
                        else if (SelectedState == SelectedState.Selected2)
                        {
                            foreach (var controller in labelColorControllers)
                            {
                                controller.SetSkinColor(labelSkinColor, 5);
                            }
                        }
                        else
                        {
                            foreach (var controller in labelColorControllers)
                            {
                                controller.SetSkinColor(labelSkinColor, 1);
                            }
                        }
                    }
                }
                else
                {
                    // Without a label skin, the enable key is used for every event and selected
                    // state.
                    foreach (var controller in labelColorControllers)
                    {
                        controller.SetColorKey(labelColorKeyEnable);
                    }
                }
            }

            // skin database 에서 셋팅된 색상으로 할당
            if (colorController != null)
            {
                // Without a skin name, the widget colour is not changed here in any enabled state.
                if (EventState == ButtonState.MouseOvered)
                {
                    if (_UseSkinColor)
                    {
                        colorController.SetSkinColor(skinColor, 2);
                    }
                }
                else
                    if (EventState == ButtonState.Pressed)
                {
                    if (_UseSkinColor)
                    {
                        colorController.SetSkinColor(skinColor, 3);
                    }
                }
                else
                    if (EventState == ButtonState.Idle)
                {
                    if (SelectedState == SelectedState.Selected1)
                    {
                        if (_UseSkinColor)
                        {
                            colorController.SetSkinColor(skinColor, 4);
                        }
                    }
                    else
                        if (SelectedState == SelectedState.Selected2)
                    {
                        if (_UseSkinColor)
                        {
                            colorController.SetSkinColor(skinColor, 5);
                        }
                    }
                    else
                    {
                        if (_UseSkinColor)
                        {
                            colorController.SetSkinColor(skinColor, 1);
                        }
                    }
                }
            }
        }
    }
    #endregion
}
