/*
 * After a resolution change, puts the draggable camera back at the set local position and scrolls
 * it by scrollValue.
 */
using UnityEngine;

[RequireComponent(typeof(UIDraggableCamera))]
public class OnChangeResolutionDragCamera : OnChangeResolutionBase
{
    public Vector2 position = Vector2.zero;
    public float scrollValue = 100f;

    #region method
    protected override void _Reposition()
    {
        // The Vector2 converts with z set to 0.
        transform.localPosition = position;

        GetComponent<UIDraggableCamera>().Scroll(scrollValue);
    }
    #endregion
}
