/*
 * Base for edit-mode components sized against the screen: the percent value times
 * RPlus.Const.ScreenSize gives _CalculatedSize, so (0.5, 0.25) on 1920x1080 gives (960, 270, 1).
 * Each Update polls the percent value and style, and a change sets _doUpdate, which makes the same
 * Update call OnChangeResolution. The base OnChangeResolution records the change time and clears
 * the flag; subclasses call it and then apply the size. Enabling the component reapplies it when
 * the global change time differs from the one last recorded.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class RelativeBase : MonoBehaviour
{
    [SerializeField]
    protected UIStretch.Style _style;

    [SerializeField]
    private Vector2 _percentValue = RPlus.Const.NAN_VECTOR2;

    [SerializeField]
    protected bool _doUpdate;

    private Vector2 _prevPercentValue = RPlus.Const.NAN_VECTOR2;
    private Camera _uiCamera;
    private float _changingResolutionTime = -1f;
    private UIStretch.Style _prevStyle;

    #region properties
    protected Camera _UiCamera
    {
        get
        {
            if (_uiCamera == null)
            {
                // Found by the object's layer and cached until that camera is destroyed.
                _uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
            }

            return _uiCamera;
        }
    }

    protected Vector3 _CalculatedSize
    {
        get
        {
            return new Vector3(_percentValue.x * RPlus.Const.ScreenSize.x, _percentValue.y * RPlus.Const.ScreenSize.y, 1f);
        }
    }
    #endregion

    #region MonoBehaviour functions
    protected virtual void Awake()
    {

    }

    protected virtual void Start()
    {

    }

    protected virtual void Update()
    {
        if (!enabled)
        {
            return;
        }

        _PollPercentValue();

        if (_doUpdate)
        {
            OnChangeResolution();
        }
    }

    protected void OnEnable()
    {
        if (RPlus.Const.changingResolutionTime != _changingResolutionTime)
        {
            OnChangeResolution();
        }
    }
    #endregion

    #region method
    private void _PollPercentValue()
    {
        if (RPlus.Math.IsNanVector2(_percentValue))
        {
            return;
        }

        // The first real value becomes the baseline, so setting it does not by itself count as a
        // change.
        if (RPlus.Math.IsNanVector2(_prevPercentValue))
        {
            _prevPercentValue = _percentValue;
        }

        if (_percentValue != _prevPercentValue)
        {
            _prevPercentValue = _percentValue;

            _doUpdate = true;
        }
        else if (_style != _prevStyle)
        {
            _prevStyle = _style;

            _doUpdate = true;
        }
    }

    /// <summary>
    /// Only stores the value; the next Update notices the change and triggers OnChangeResolution.
    /// </summary>
    public void SetPercentValue(Vector2 value)
    {
        _percentValue = value;
    }

    public virtual void OnChangeResolution()
    {
        if (!enabled)
        {
            return;
        }

        _changingResolutionTime = RPlus.Const.changingResolutionTime;

        _doUpdate = false;
    }
    #endregion    
}
