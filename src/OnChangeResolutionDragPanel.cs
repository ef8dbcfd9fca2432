/*
 * After a resolution change, scrolls the required UIDraggablePanel by scrollValue, 1000 by
 * default.
 */
using UnityEngine;

[RequireComponent(typeof(UIDraggablePanel))]
public class OnChangeResolutionDragPanel : OnChangeResolutionBase
{
    public float scrollValue = 1000f;

    #region method
    protected override void _Reposition()
    {
        GetComponent<UIDraggablePanel>().Scroll(scrollValue);
    }
    #endregion
}
