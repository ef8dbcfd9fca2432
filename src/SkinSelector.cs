/*
 * Mouse selector for skeleton skins that picks through 3D layers.
 */
using UnityEngine;

public class SkinSelector : MouseSelector<SkeletonSkin>
{
    protected override void OnAwake()
    {
        base.OnAwake();
        selectType = SelectorType.Layer3D;
    }
}
