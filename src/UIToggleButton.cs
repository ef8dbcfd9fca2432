/*
 * Two-state switch built on the selected state: Selected2 means checked and Selected1 unchecked.
 * Each state has its own set of shape objects. The hidden set is scaled to hideSizeVector, and the
 * shown set is restored to the scales Refresh recorded. Every shape update from the base class
 * reapplies the shapes, and clicks can flip the value automatically.
 */
using UnityEngine;

public class UIToggleButton : UIStateButton
{
    /// <summary>
    /// When false, clicks never change IsChecked, and callers set it themselves.
    /// </summary>
    public bool autoChangeState;

    public GameObject[] onStateShapes;
    public GameObject[] offStateShapes;

    public Vector3[] cacheOnShapeScales;
    public Vector3[] cacheOffShapeScales;

    #region 속성
    public bool IsChecked
    {
        get
        {
            return SelectedState == SelectedState.Selected2;
        }
        // Assigning always sets the state and redraws the button. It fires onCheck even when the
        // value is unchanged, unless IgnoreCallback is set.
        set
        {
            if (value)
            {
                SelectedState = SelectedState.Selected2;
            }
            else
            {
                SelectedState = SelectedState.Selected1;
            }

            if (IgnoreCallback)
            {
                return;
            }

            if (onCheck != null) onCheck(value);
        }
    }
    #endregion

    #region Event
    public System.Action<bool> onCheck = null;
    #endregion

    public override void Refresh()
    {
        base.Refresh();

        Vector3[] prevOnScales = cacheOnShapeScales;
        Vector3[] prevOffScales = cacheOffShapeScales;
        cacheOnShapeScales = new Vector3[onStateShapes.Length];
        cacheOffShapeScales = new Vector3[offStateShapes.Length];
        for (int i = 0, iMax = onStateShapes.Length; i < iMax; ++i)
        {
            Vector3 scale = onStateShapes[i].transform.localScale;
            // A shape currently at hideSizeVector has been hidden by this toggle, so its earlier
            // cached scale is kept rather than the hidden size. If no earlier entry exists at that
            // index, the hidden size is stored.
            cacheOnShapeScales[i] = (scale == hideSizeVector && prevOnScales != null && i < prevOnScales.Length) ? prevOnScales[i] : scale;
        }

        for (int i = 0, iMax = offStateShapes.Length; i < iMax; ++i)
        {
            Vector3 scale = offStateShapes[i].transform.localScale;
            cacheOffShapeScales[i] = (scale == hideSizeVector && prevOffScales != null && i < prevOffScales.Length) ? prevOffScales[i] : scale;
        }

        if (this.SelectedState == SelectedState.None)
        {
            // 기본 상태는 Selected1로 한다.
            SelectedState = SelectedState.Selected1;
        }

        _UpdateToggleShape();
    }

    protected override void OnStart()
    {
        base.OnStart();
        _UpdateToggleShape();
    }

    #region UI Event
    protected override void OnHover(bool hovered)
    {
        base.OnHover(hovered);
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
    /// base.OnClick fires onClick before this toggle, so onClick sees the old IsChecked while
    /// onCheck sees the new one.
    /// </summary>
    protected override void OnClick()
    {
        base.OnClick();
        // toggle event
        if ((Root3D.IsMultiTouching == false) && IsEnabled && !isLongTooltip && autoChangeState)
        {
            IsChecked = (!IsChecked);
        }
    }

    protected override void _UpdateShape()
    {
        base._UpdateShape();
        _UpdateToggleShape();
    }
    #endregion

    /// <summary>
    /// 값에 따라 모양을 다시 한번 갱신한다.
    /// </summary>
    private void _UpdateToggleShape()
    {
        // Needs the cached arrays to be at least as long as the shape arrays, which Refresh
        // ensures. Any state other than Selected1 or Selected2 leaves the scales unchanged.
        if (!Application.isPlaying)
        {
            return;
        }

        // 켬으로 되어있는 경우
        if (SelectedState == SelectedState.Selected2)
        {
            for (int i = 0, iMax = onStateShapes.Length; i < iMax; ++i)
            {
                onStateShapes[i].transform.localScale = cacheOnShapeScales[i];
            }

            for (int i = 0, iMax = offStateShapes.Length; i < iMax; ++i)
            {
                offStateShapes[i].transform.localScale = hideSizeVector;
            }
        }
        // 꺼져 있는 경우
        else if (SelectedState == SelectedState.Selected1)
        {
            for (int i = 0, iMax = onStateShapes.Length; i < iMax; ++i)
            {
                onStateShapes[i].transform.localScale = hideSizeVector;
            }

            for (int i = 0, iMax = offStateShapes.Length; i < iMax; ++i)
            {
                offStateShapes[i].transform.localScale = cacheOffShapeScales[i];
            }
        }
    }
}
