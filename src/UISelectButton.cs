using UnityEngine;

public class UISelectButton : UICommonButton
{
    public System.Action<SelectedState> onSelect = null;

    protected override void OnClick()
    {
        base.OnClick();
        // As in the base button, no toggle while multi-touching, disabled or ending a long-press
        // tooltip.
        if (Root3D.IsMultiTouching || !IsEnabled || isLongTooltip)
            return;
        // MouseButton Left == 0, MouseButton Right == 1, MouseButton Middle == 2
        // 좌클릭 토글
        if (Input.GetMouseButtonUp(0))
        {
            if (SelectedState == SelectedState.Selected1)
            {
                SelectedState = SelectedState.Deselected;
            }
            else
            {
                SelectedState = SelectedState.Selected1;
            }
        }
        else
            // 우클릭 토글
            if (Input.GetMouseButtonUp(1))
        {
            if (SelectedState == SelectedState.Selected2)
            {
                SelectedState = SelectedState.Deselected;
            }
            else
            {
                SelectedState = SelectedState.Selected2;
            }
        }

        // select event
        if (onSelect != null) onSelect(SelectedState);
    }

    protected override void OnHover(bool hovered)
    {
        // 현재 유효하지 않도록 cs:코드만 남겨둠.
    }
}
