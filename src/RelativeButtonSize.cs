/*
 * Sizes the sprite like its base class, then has NGUITools add a widget collider on the object.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RelativeButtonSize : RelativeSpriteSize
{
    #region method
    public override void OnChangeResolution()
    {
        base.OnChangeResolution();

        if (!enabled)
        {
            return;
        }

        NGUITools.AddWidgetCollider(gameObject);
    }
    #endregion 
}
