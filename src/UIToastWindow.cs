/*
 * Shows a short message in a popup that closes itself after periodTime seconds and sizes its
 * background to the text. Awake stores the window in a static field so MakeToast can color the
 * title widgets, set title and message, open it and then resize it. Open starts the countdown
 * coroutine only when none is running; otherwise it zeroes the elapsed time so the running
 * countdown starts over.
 */
using UnityEngine;
using System.Collections;

public class UIToastWindow : Window
{
    #region 필드변수
    /// <summary>
    /// Inspector switch: Update recomputes the background once and clears it.
    /// </summary>
    public bool refreshNow;
    public UILabel label;
    public Transform titleTransform;
    public UIWidget[] titleWidget;
    /// <summary>
    /// Seconds shown so far; 0 means no countdown coroutine is running.
    /// </summary>
    protected float _currentTime = 0.0f;
    #endregion

    #region 인스펙터의 데이터
    public float periodTime = 1.0f;
    public Vector2 minSize = new Vector3(200.0f, 30.0f);
    public Vector2 maxSize = new Vector3(900.0f, 500.0f);

    // 오십보 백보는 아니고 줄바꿈에 의한 Y축 상향 처리와 비슷한 연산은 어렵다.
    // 기본 띄우기는 오른쪽 위에서 배경의 어디까지 떨어질것인가.
    // 상부
    public float topOffset = 10;
    // 하부
    public float bottomOffset = 10;
    // 좌
    public float leftOffset = 10;
    // 오른쪽
    public float rightOffset = 10;
    #endregion

    #region 인스턴스
    /// <summary>
    /// Last awakened toast window; until one exists MakeToast only logs a warning.
    /// </summary>
    private static UIToastWindow _instance = null;
    #endregion

    #region 설정 & 취득
    public static void MakeToast(Color color, string title, string message, float periodTime = 1.0f)
    {
        if(_instance == null)
        {
            Debug.LogWarning("_instance is Null");
            return;
        }

        foreach(UIWidget widget in _instance.titleWidget)
        {
            widget.color = color;
        }

        _instance.titleText.text = title;
        _instance.label.text = message;

        _instance.Open();
        _instance._UpdateBackground();

    }
    #endregion

    #region 초기화
    protected override void Awake()
    {
        base.Awake();

        _instance = this;
    }
    #endregion

    #region 업데이트 관련: 갱신
    protected override void Update()
    {
        base.Update();

        if(refreshNow)
        {
            refreshNow = false;
            _UpdateBackground();
        }
    }

    public override void Open()
    {
        if(IsOpened)
            Close();

        // 토스트팝업 출력!
        base.Open();

        // A toast arriving during another only resets the timer, so one coroutine counts for both.
        if(_currentTime == 0.0f)
        {
            // Toast Animation
            StartCoroutine(_ToastProcess());
        }
        else
        {
            _currentTime = 0.0f;
        }
    }
    #endregion

    /// <summary>
    /// Fits the background to the label between minSize and maxSize, places the title above the
    /// label box's top-left, then scales and shifts the background around both.
    /// </summary>
    private void _UpdateBackground()
    {
        if(background == null)
            return;

        // label.printedSize를 처리 해주어야 하는데, 아래와 같은 기능으로 대체 되었다.
        // BitMont폰트를 사용시 발생되는 문제일지 모르지만, GetPrintSize()라는 함수가
        // 0, 0이 아닌 잘못된 값을 반환하여 처리를 위해 추가하였다. 
        // 하지만, Dynamic폰트를 사용시 필요없는 코드일 듯 하다.
        label.lineWidth = 0;
        label.lineHeight = 0;

        Transform root = background.transform;

        Transform elementTransform = label.transform;
        Vector3 ori = elementTransform.localPosition;
        Vector3 scale = elementTransform.localScale;
        Vector3 size = new Vector3(label.relativeSize.x * scale.x, label.relativeSize.y * scale.y, 1.0f);

        // Too narrow is padded up to minSize; too wide wraps the label at maxSize.x and measures
        // it again, so the wrapped width can end below the maximum.
        if(minSize.x > size.x)
        {
            size.x = minSize.x;
            label.lineWidth = 0;
        }
        else if(size.x > maxSize.x)
        {
            size.x = maxSize.x;
            label.lineWidth = (int)maxSize.x;
            size = new Vector3(label.relativeSize.x * scale.x, label.relativeSize.y * scale.y, 1.0f);
        }
        else
        {
            label.lineWidth = 0;
        }

        // Height follows the same rule through lineHeight, measuring the label again when it is
        // clamped at maxSize.y.
        if(minSize.y > size.y)
        {
            size.y = minSize.y;
            label.lineHeight = 0;
        }
        else if(size.y > maxSize.y)
        {
            size.y = maxSize.y;
            label.lineHeight = (int)maxSize.y;
            size = new Vector3(label.relativeSize.x * scale.x, label.relativeSize.y * scale.y, 1.0f);
        }
        else
        {
            label.lineHeight = 0;
        }

        // 처리끝!--------------------------------------------


        // 타이틀의 Bounds를 취득한다.
        Bounds bds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, titleTransform);

        // The title goes to x = -size.x/2 and its half height plus a gap of 5 on mobile or 2
        // otherwise above the box's top.
        if(PlatformPluginsManager.IsMobile)
            titleTransform.localPosition = new Vector3(size.x * -0.5f, size.y * 0.5f + bds.extents.y + 5f, -1);// 인게임에서는 아주 약간 다르다...
        else
            titleTransform.localPosition = new Vector3(size.x * -0.5f, size.y * 0.5f + bds.extents.y + 2f, -1);// 인게임에서는 아주 약간 다르다...

        float offsetExtent = rightOffset + leftOffset;
        float offsetPosZ = topOffset + bottomOffset + bds.extents.y * 2.0f;

        // Width adds both borders, twice the label's inset past the left border and the side
        // offsets. Example: size.x 200, borders 10 and 10, ori.x 20 and default offsets give 200 +
        // 20 + 20 + 20 = 260.
        size.x += background.border.x + background.border.z + (ori.x - background.border.x) * 2.0f + offsetExtent;
        // Height does the same with -ori.y and adds the title's full height to the top and bottom
        // offsets.
        size.y += background.border.y + background.border.w + (-ori.y - background.border.y) * 2.0f + offsetPosZ;
        size.z = 1.0f;
        root.localScale = size;

        float gapX = (rightOffset - leftOffset);
        // Unequal offsets shift the background, and the title's half height raises it so it also
        // covers the title.
        float gapZ = ((topOffset - bottomOffset) * 0.5f + bds.extents.y);
        root.localPosition = new Vector3(gapX, gapZ, 0);

    }

    /// <summary>
    /// Adds Time.deltaTime each frame until periodTime is reached, then zeroes the timer and
    /// closes; Open restarts the count by zeroing _currentTime.
    /// </summary>
    protected IEnumerator _ToastProcess()
    {
        while(true)
        {
            if(_currentTime < periodTime)
            {
                _currentTime += Time.deltaTime;
                yield return null;
            }
            else
            {
                _currentTime = 0.0f;
                Close();
                yield break;
            }
        }
    }
}
