/*
 * Applies its own colour key, then pushes that key to every listed ColorController, and each of
 * them updates itself at once.
 */
using System.Collections.Generic;

public class ColorBroadcastController : ColorController
{
    public List<ColorController> broadcastTargets;

    public override void ForceUpdate()
    {
        base.ForceUpdate();
        foreach (var target in broadcastTargets)
        {
            target.SetColorKey(this._colorKey);
        }
    }
}
