/*
 * Base for buttons; it holds the click, press and double-click callbacks and handles tooltips. On
 * mobile, holding a press for 0.6 seconds of real time shows the tooltip at the press position
 * until release, with isLongTooltip set meanwhile. On other platforms the tooltip follows the
 * OnTooltip event at the current mouse position.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// UIButton의 동작
/// </summary>
[ExecuteInEditMode]
public abstract class UIButtonBase : UIControlBase
{
    public string tooltipText = null;

    public System.Action onClick = null;
    public System.Action onDoubleClick = null;
    public System.Action onPressDown = null;
    public System.Action onPressUp = null;


    protected bool _currentPressed = false;

    /// <summary>
    /// Set while a long-press tooltip is showing, and cleared only when the coroutine resumes after
    /// release, so a click handled in the release frame still sees it set. UIStateButton ignores
    /// clicks while it is set.
    /// </summary>
    public bool isLongTooltip = false;

    protected override void OnAwake()
    {
    }

    protected override void OnStart()
    {
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnLateUpdate()
    {
    }

    #region UI 이벤트

    protected virtual void OnPress(bool pressed)
    {
        // 모바일인 경우 OnPress 통해서 LongTime Tooltip을 체크한다.
        if (PlatformPluginsManager.IsMobile)
        {
            _currentPressed = pressed;
            if (_currentPressed)
            {
                StartCoroutine(_LongTooltip());
            }
        }
    }

    /// <summary>
    /// If the press ends before 0.6 seconds, the first loop ends, the second is skipped, and the
    /// hide call still runs.
    /// </summary>
    IEnumerator _LongTooltip()
    {
        if (PlatformPluginsManager.IsMobile)
        {
            var _longClickDuration = 0.6f;
            // Real time keeps the hold threshold independent of Time.timeScale.
            var _lastPress = Time.realtimeSinceStartup;
            var mousePos = (Vector2)Input.mousePosition;
            while (_currentPressed)
            {
                yield return null;
                if (Time.realtimeSinceStartup - _lastPress > _longClickDuration)
                {
                    isLongTooltip = true;
                    TooltipProcess(this.tooltipText, mousePos);
                    break;
                }
            }

            //==손을 떄는 순간까지 기다림==//
            while (_currentPressed)
            {
                yield return null;
            }
            TooltipProcess(null, mousePos);
            isLongTooltip = false;
        }
    }

    protected virtual void OnDrag(Vector2 dragMount)
    {
    }

    protected virtual void OnHover(bool hovered)
    {
    }

    protected virtual void OnScroll(float mount)
    {
    }

    protected virtual void OnClick()
    {
    }

    protected virtual void OnDoubleClick()
    {
    }

    protected void OnTooltip(bool show)
    {
        if (!PlatformPluginsManager.IsMobile)
        {
            if (show)
            {
                TooltipProcess(tooltipText);
            }
            else
            {
                TooltipProcess(null);
            }
        }
    }

    protected virtual void TooltipProcess(string text, Vector2 mousePos)
    {
        UITooltip.ShowText(this.gameObject, text, mousePos);
    }
    protected void TooltipProcess(string text)
    {
        TooltipProcess(text, (Vector2)Input.mousePosition);
    }
    #endregion
}
