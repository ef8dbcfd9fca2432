/*
 * After a resolution change, sets local x to _ratio times the current local y and keeps y and z; a
 * ratio of 2 and y of 50 give x 100.
 */
using UnityEngine;

[ExecuteInEditMode]
public class XPositionRatio : RatioBase
{
    #region method
    public override void OnChangeResolution()
    {
        base.OnChangeResolution();

        if (!enabled)
        {
            return;
        }

        transform.localPosition = new Vector3(_ratio * transform.localPosition.y, transform.localPosition.y, transform.localPosition.z);
    }
    #endregion
}
