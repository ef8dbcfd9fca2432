#region

using System;

using UnityEngine;

#endregion

/// <summary>
///     Unity의 Display OnGUI를 이용하기 때문에 기존의 다른 UI컨트롤들과는 다른방식으로 작동합니다.
///     BindScreenResolution 스크립트가 붙은 게임오브젝트의 카메라에 그려야 합니다. ( 그 곳이 GUI가 그려지는
///     카메라입니다.)
/// </summary>
[ExecuteInEditMode]
public class UITextEditor : UIControlBase
{
    private const float PressingThresholdTime = 0.2f;

    private static float _prevTime;
    private static float _currentTime;

    public Font font;

    public int fontSize = 30;
    public Color fontColor = Color.black;

    public bool multiline = true;
    public int maxLength = 20;
    public bool wordWrap;

    public UITextEditor next;
    public UITextEditor prev;
    public Camera uiCamera;

    // 해당 오브젝트의 instanceid
    private string _guiControlName;
    private Rect _rect;
    private Vector2 _scrollPos;
    private Vector2 _prevCursorPos;
    private bool _prevFocused;
    private bool _doSelectAll;

    [SerializeField]
    private string _cacheText = string.Empty;
    private bool _isEnable = true;
    private GUIStyle _style = new GUIStyle();

    private TouchScreenKeyboard _screenKeyboard;

    public static UITextEditor FocusedTextEditor
    {
        get;
        protected set;
    }

    public bool IsEnable
    {
        get { return _isEnable; }
        set { _isEnable = value; }
    }

    public string Text
    {
        get { return _cacheText; }
        private set { _cacheText = value; }
    }

    protected TextEditor _TextEditor
    {
        // Unity's TextEditor state for whichever control currently has keyboard focus.
        get { return (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl); }
    }

    #region 초기화

    protected override void OnAwake()
    {
        //// Unity3D 의 GUI를 이용함 

        _style.clipping = TextClipping.Clip;
        _style.padding.left = 10;
        _style.padding.right = 10;
        _style.padding.top = 10;
        _style.padding.bottom = 10;

        // guiControlName에 들어갈 이름은, 게임 오브젝트마다 1개밖에 존재할 수 없는 고유값이 필요함.
        _guiControlName = gameObject.GetInstanceID().ToString();
        _style.wordWrap = wordWrap;
        _style.font = font;
    }

    public void UpdateSize()
    {
        // Maps the NGUI widget rectangle to IMGUI screen space. IMGUI's y axis points down, and
        // its origin is offset by the difference between the scene height and the screen height.
        var newSize = Size * ScreenResolution.HeightScale;

        // Sceneview 사이즈.
        var sceneViewHeight = ScreenResolution.SceneSize.y;

        // 현재 화면의 사이즈.
        var screenHeight = ScreenResolution.ScreenSize.y;

        // 카메라에서 계산된 스크린 좌표
        var cameraWorldPos = (Vector2)uiCamera.WorldToScreenPoint(CachedTransform.position);

        // GUI ScreenPos = (SceneView ScreenPos - ScreenEmpty)
        var guiScreenPos = new Vector2(
            cameraWorldPos.x,

            // 왼쪽 상단이 아래에 scroll bar가 있는 상태에서 y 0 이므로 이를 맞춰줌 SceneView Height에서 스크롤 위치를 뺀 값.
            sceneViewHeight - cameraWorldPos.y - (sceneViewHeight - screenHeight));

        // NGUI 에서 피벗은 중앙 이므로, rect.postion에는 중앙 위치에서 사이즈의 절반만큼 이동시킨 값을 넣어줌.
        var guiRectPos = guiScreenPos - (newSize * 0.5f);

        _rect = new Rect(guiRectPos.x, guiRectPos.y, newSize.x, newSize.y);
    }

    protected override void OnStart()
    {
    }

    #endregion

    protected override void OnUpdate()
    {
    }

    protected override void OnLateUpdate()
    {
    }

    #region Open/Close

    protected override void OnEnable()
    {
        base.OnEnable();

        // 텍스트 에디터 한정으로 열리는 순간 Focus를 얻도록 한다.
        Focus();
        UpdateSize();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Reset so that the next time it is drawn, the editor grabs focus and selects all text
        // again.
        _prevFocused = false;
    }

    #endregion

    /// <summary>
    ///     IMGUI는 이 함수 내에서 그릴 수 있다.
    /// </summary>
    protected void OnGUI()
    {
        if (!IsOpened)
        {
            return;
        }

        // The font size follows the screen height scale.
        _style.fontSize = Mathf.FloorToInt(fontSize * ScreenResolution.HeightScale);
        _style.normal.textColor = fontColor;
        GUI.skin.settings.cursorColor = fontColor;

        var textSize = _style.CalcSize(new GUIContent(Text));
        GUILayout.BeginArea(_rect);
        _scrollPos = GUILayout.BeginScrollView(_scrollPos);

        //// GUI 키보드 입력.

        if (_screenKeyboard != null && _screenKeyboard.done)
        {
            Text = _screenKeyboard.text;
            _screenKeyboard.active = false;
            _screenKeyboard = null;
        }

        // On mobile a button opens the system keyboard, because IMGUI text fields do not bring one
        // up on those platforms.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if (GUILayout.Button(
                    Text,
                    _style,
                    GUILayout.ExpandHeight(true),
                    GUILayout.ExpandWidth(true),
                    GUILayout.MinWidth(textSize.x),
                    GUILayout.MinHeight(textSize.y)))
            {
                if (IsEnable)
                {
                    _screenKeyboard = TouchScreenKeyboard.Open(Text);
                }
            }

            if (maxLength > 0 && _screenKeyboard != null)
            {
                // The keyboard text is cut to maxLength on every GUI pass while it is open.
                if (_screenKeyboard.text.Length > maxLength)
                {
                    _screenKeyboard.text = _screenKeyboard.text.Substring(0, maxLength);
                }
            }
        }
        else
        {
            if (IsEnable)
            {
                // 고유의 이름
                GUI.SetNextControlName(_guiControlName);

                var newText = GUILayout.TextArea(
                    Text,
                    maxLength,
                    _style,
                    GUILayout.ExpandHeight(true),
                    GUILayout.ExpandWidth(true),
                    GUILayout.MinWidth(textSize.x),
                    GUILayout.MinHeight(textSize.y));

                if (multiline)
                {
                    Text = newText;
                }
                else
                {
                    // In single-line mode, pasted or typed line breaks are removed.
                    Text = newText.Replace("\n", string.Empty).Replace("\r", string.Empty);
                }
            }
            else
            {
                GUILayout.Button(
                    Text,
                    _style,
                    GUILayout.ExpandHeight(true),
                    GUILayout.ExpandWidth(true),
                    GUILayout.MinWidth(textSize.x),
                    GUILayout.MinHeight(textSize.y));
            }

            // OnGUI는 프레임마다 호출되므로, doSelectAll 이벤트를 강제 설정하지 않는 이상 문제가 발생하지 않음.
            if (_doSelectAll)
            {
                _doSelectAll = false;
                _TextEditor.SelectAll();
            }

            if (!_prevFocused)
            {
                GUI.FocusControl(_guiControlName);
                _prevFocused = true;
                _doSelectAll = true; // 텍스트 내용 전체 선택
            }
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // 화면에 UITextEditor 의 Open Area를 표시
        if (!IsOpened)
        {
            return;
        }

        if (SingletonBase<ScreenResolution>.Instance.rootUI != null)
        {
            Gizmos.DrawWireCube(
                CachedTransform.position,
                Size * SingletonBase<ScreenResolution>.Instance.rootUI.transform.localScale.y);
        }
    }

    #region Public

    public void SetText(string text, int textMaxLength = 18)
    {
        // Calling SetText also overwrites maxLength, which defaults to 18.
        maxLength = textMaxLength;
        Text = text;
    }

    /// <summary>
    ///     텍스트 에디터 특칭. 텍스트 에디터를 Focus 합니다.
    ///     원활한 에디터의 작동을 위해, 텍스트 에디터에는 Collider와 Focusable Component를 부착해주어야 합니다.
    ///     또한 텍스트 에디터는 window에 딸린 컴포넌트임으로, window(단일창 혹은 팝업창) 여부에 따라
    ///     FocusedTextEditor(static), Window.FocusedOBJ 가 지정됩니다. ( 텍스트 에디터가 단일창(UIWindow)에 있다면
    ///     UIWindow.FocusedOBJ 가 지정됩니다.
    ///     팝업창(UIPopUpWindow)이라면 UIPopUpWindow.FocusedOBJ 에 지정됩니다.
    /// </summary>
    public void Focus()
    {
        if (window != null)
        {
            window.Select();
        }

        FocusedTextEditor = this;
    }

    /// <summary>
    ///     또한 텍스트 에디터가 Focus되어있는 것으로 지정되어 있을 경우(FocusedTextEditor 변수와 연동됨.)
    ///     호출하면 해제되어 답변이 타이핑이 되질 않습니다. 강제로 해제하고 싶을시 혹은 window 변수가 null인 상화에서는
    ///     많이 사용하지 않도록.
    /// </summary>
    public void Unfocus()
    {
        if (FocusedTextEditor == this)
        {
            FocusedTextEditor = null;
        }
    }

    #endregion
}
