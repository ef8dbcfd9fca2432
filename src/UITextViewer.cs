using UnityEngine;

[ExecuteInEditMode]
public class UITextViewer : UIControlBase
{
    public UILabel label;
    public UIPanel panel;
    public UIScrollBar scrollbar;
    public float scrollSpeed = 1f;

    #region

    /// <summary>
    ///     View(뷰포트)의 크기
    /// </summary>
    private Vector2 _viewSize;

    /// <summary>
    ///     라벨의 크기.
    /// </summary>
    private Vector2 _labelSize;

    /// <summary>
    ///     bar의 0 지점의 위치
    /// </summary>
    private float _min;

    /// <summary>
    ///     bar의 1 지점의 위치
    /// </summary>
    private float _max;

    /// <summary>
    ///     콜백을 무시해야 될 지 확인하는 변수. Scrollbar가 값을 바꿨을 때
    ///     값이 연쇄적으로 변경될 것을 막기 위해 사용한다.
    /// </summary>
    private bool _ignoreCallBacks;

    /// <summary>
    ///     이 변수가 true가 되거나,
    ///     스크롤바의 값이 변경되면 스크롤이 된다.
    /// </summary>
    private bool _isScrolling;

    /// <summary>
    ///     스크롤 값. 이 값이 mount에 합쳐지면서 감쇠 작용이 일어남.
    /// </summary>
    private float _scrollValue;

    /// <summary>
    ///     마우스 휠 등의 델타값을 합한 값.
    /// </summary>
    private float _scrollMount;

    private RealDeltaTime _realDeltaTime;

    public static UITextViewer FocusedTextViewer { get; protected set; }

    #endregion

    /// <summary>
    ///     뷰어에 출력 될 텍스트. Text.text를 그대로 출력하거나 입력할 수 있도록
    ///     치환한 변수.
    /// </summary>
    public string Text
    {
        get { return label.text; }
        set
        {
            label.text = value;
            Refresh();
        }
    }

    protected override void OnAwake()
    {
        _realDeltaTime = GetComponent<RealDeltaTime>();
        if (_realDeltaTime == null)
        {
            _realDeltaTime = gameObject.AddComponent<RealDeltaTime>();
        }

        if (Application.isPlaying)
        {
            Refresh();
        }
    }

    protected override void OnStart()
    {
    }

    protected override void OnUpdate()
    {
    }

    /// <summary>
    ///     이동 값이 들어온 경우 자체적으로 라벨 트랜스폼을 업데이트한다.
    ///     LateUpdate에서 수행한다.
    ///     OnUpdate와 순서 보장이 안된다고 적혀있는데.. 어차피 역전되도 상관 없는 코드임.
    /// </summary>
    protected override void OnLateUpdate()
    {
        if (!enabled)
        {
            return;
        }

        if (!_isScrolling)
        {
            return;
        }

        var rdt = _realDeltaTime.UpdateRealTimeDelta();

        _scrollMount += _scrollValue;
        _scrollValue = 0;
        // Scrolling stops after the pass where the accumulated amount falls below 0.0001.
        if (Mathf.Abs(_scrollMount) < 0.0001f)
        {
            _isScrolling = false;
        }

        // 골의 개념은 0으로 쭉 수렴. 5f는 감쇠값.
        _scrollMount = NGUIMath.SpringLerp(
            _scrollMount,
            0,
            5f,
            rdt);

        // 프레임값을 0의 비율에 영향을 주지 않기 위해
        // scroll bar 쪽 처리는 0.05f를 곱함.
        var result = -0.05f * _scrollMount * scrollSpeed;
        if (scrollbar != null)
        {
            var newValue = result + scrollbar.scrollValue;
            scrollbar.scrollValue = newValue;
        }
    }

    private void ScrollCallback(UIScrollBar scrollbar)
    {
        // ignore칠 경우 양쪽이 서로를 호출했을수도 있으므로
        // 그냥 무시한다.
        if (_ignoreCallBacks)
        {
            return;
        }

        _ScrollValue(scrollbar.scrollValue);
    }

    /// <summary>
    ///     라벨 위치를 스크롤 바 위치에 맞춤.
    /// </summary>
    protected void _ScrollValue(float scrollValue)
    {
        // Maps a bar value of 0..1 linearly onto _min.._max. With _min = 49 and _max = 249, a
        // value of 0.5 gives 149.
        var goalPos = scrollValue * (_max - _min) + _min;

        _Scroll(goalPos);
    }

    protected void _Scroll(float goalPos)
    {
        // The position is clamped to [_min, _max].
        goalPos = goalPos > _max ? _max : goalPos < _min ? _min : goalPos;

        label.transform.localPosition = new Vector3(
            label.transform.localPosition.x,
            goalPos,
            label.transform.localPosition.z);
    }

    /// <summary>
    ///     드래그하여 라벨 위치를 움직임. 이값은 center point에 곱해지지 않는다.
    ///     또한 value에 더해지므로 각별히 주의. (UITextViewerBackground.cs에 작성되어있다.)
    /// </summary>
    public void Drag(float deltaPos)
    {
        // t is not clamped, so the bar value computed below can fall outside 0..1 even though the
        // label is clamped.
        var t = label.transform.localPosition.y + deltaPos;
        _Scroll(t);

        // 드래그를 통해 움직였을 때도 바가 움질일 가능성이 있으므로
        // 당사는 이 값만을 변경한 뒤 바에게 콜백 호출을 하지 말라고 요청한다.
        if (scrollbar != null && _max > _min)
        {
            // The flag keeps ScrollCallback from moving the label back while the bar is being
            // synced.
            _ignoreCallBacks = true;
            scrollbar.scrollValue = (t - _min) / (_max - _min);
            _ignoreCallBacks = false;
        }
    }

    /// <summary>
    ///     스크롤 작업을 멈추도록 한다.
    /// </summary>
    public void StopScrolling()
    {
        _scrollMount = 0;
        _scrollValue = 0;
        _isScrolling = false;
    }

    public void Scroll(float delta)
    {
        _scrollValue = delta;
        _isScrolling = true;
    }

    public override void Refresh()
    {
        base.Refresh();

        if (scrollbar != null)
        {
            // Clearing onChange first stops repeated Refresh calls from adding the callback more
            // than once.
            scrollbar.onChange = null;
            scrollbar.onChange += ScrollCallback;
        }

        _viewSize = background.transform.localScale;
        _labelSize = label.relativeSize * label.transform.localScale.y;
        panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, _viewSize.x, _viewSize.y);
        label.lineWidth = (int)_viewSize.x;

        // For example, with a view height of 100, _min is 49. With a label height of 300, _max is
        // 249.
        _min = _viewSize.y * 0.49f; // max도 이 바닥을 기준으로 계산.
        _max = _min + _labelSize.y - _viewSize.y;
        // When the label is shorter than the view, _max equals _min and there is no scroll range.
        _max = _max < _min ? _min : _max;

        if (scrollbar != null)
        {
            _ignoreCallBacks = true;
            // The bar size is the fraction of the label that is visible.
            scrollbar.barSize = _labelSize.y > 0 ? _viewSize.y / _labelSize.y : 1f;
            scrollbar.scrollValue = 0f;
            _ignoreCallBacks = false;
        }

        _Scroll(_min);
        return;
    }
}
