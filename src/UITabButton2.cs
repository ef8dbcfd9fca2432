#region


using UnityEngine;

#endregion

/// <summary>
///     작동 방식은
///     UINotebook에 작동 방식과 유사.
///     제작방법은
///     1) U템플릿 영역에 있는 UITabButton를 가져다 쓰고,
///     2) 해당 버튼을 UINotebook 의 직속 자식으로 놓는다.
///     3) UITabButton에 targetWindow에 연결하면
///     4) 작동완료.
///     5) Editor에서 Tab을 바꾼 뒤 Refresh 버튼을 눌러 화이트 박스에 제대로 출력되도록 한다.
/// </summary>
public class UITabButton2 : UIStateButton
{
    public Window targetWindow;
    public UITabButtonGroup tabGroup;

    #region Inherited

    protected override void OnClick()
    {
        base.OnClick();

        // Clicks during multitouch, while disabled, or while a long tooltip is shown are ignored.
        if (Root3D.IsMultiTouching || !IsEnabled || isLongTooltip)
        {
            return;
        }

        tabGroup.Tab(this);
        return;
    }

    #endregion
}
