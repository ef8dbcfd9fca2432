using UnityEngine;

/// <summary>
/// 윈도우에 SkeletonEditorGUI 참조 포인터를 제공하는 베이스 클래스입니다.
/// Base class provides SkeletonEditorGUI reference pointer to window.
/// </summary>
public abstract class SkeletonWindowBase : Window
{
    // 스켈레톤 에디터 GUI에 대한 참조
    // Reference to Skeleton Editor GUI
    private SkeletonEditorGUI _skeletonGUI = null;
    /// <summary>
    /// Resolved lazily from the global GUI instance and cached; it is null when that instance is
    /// not a SkeletonEditorGUI.
    /// </summary>
    public SkeletonEditorGUI SkeletonGUI
    {
        get
        {
            if (_skeletonGUI == null)
            {
                _skeletonGUI = GUIMainBase.Instance as SkeletonEditorGUI;
            }
            return _skeletonGUI;
        }
    }
}
