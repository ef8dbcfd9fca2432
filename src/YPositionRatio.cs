/*
 * After a resolution change, sets local y to _ratio times the current local x and keeps x and z; a
 * ratio of 0.5 and x of 200 give y 100.
 */
using UnityEngine;

[ExecuteInEditMode]
public class YPositionRatio : RatioBase
{
    #region method
    public override void OnChangeResolution()
    {
        base.OnChangeResolution();

        if (!enabled)
        {
            return;
        }

        transform.localPosition = new Vector3(transform.localPosition.x, _ratio * transform.localPosition.x, transform.localPosition.z);
    }
    #endregion
}
