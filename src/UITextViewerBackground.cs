using UnityEngine;

/// <summary>
///     UITextViewer 로 전달할 send message를 정리.
///     배경에 컴포넌트를 부착시킴.
///     사용법은
///     UITextViewer 가 붙어있는 오브젝트의 Background 에 해당 컴포넌트를 부착시키고,
///     해당 컴포넌트의 textViewer 변수에 UITextViewer컴포넌트가 붙어있는 오브젝트를 넣는다.
/// </summary>
public class UITextViewerBackground : MonoBehaviour
{
    public UITextViewer textViewer;

    // Send Messages
    private void OnScroll(float delta)
    {
        textViewer.Scroll(delta);
    }

    /// <summary>
    /// Pressing the background stops any inertia scrolling still in progress.
    /// </summary>
    private void OnPress(bool pressed)
    {
        if (pressed)
        {
            textViewer.StopScrolling();
        }
    }

    // 스크롤 감쇠작용이 발생하는 구문.
    // 드래그한 만큼 스크롤되는 프레임 구문은 UITextViewer.cs 안에 구현됨.
    private void OnDrag(Vector2 dragMount)
    {
        textViewer.Drag(dragMount.y);
    }
}
