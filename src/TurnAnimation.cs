/*
 * Rotates the object about one local axis in proportion to the shared progress value, from 0
 * degrees at alpha 0 to 180 degrees at alpha 1, so a half run flips it over.
 */
using UnityEngine;

public class TurnAnimation : AnimationBase
{
    public enum TurnType
    {
        None,
        AxisX,
        AxisY,
        AxisZ,
    }

    public TurnType turnType = TurnType.AxisY;

    protected override void _Animate()
    {
        // Example: alpha 0.5 gives 90 degrees. None leaves the rotation untouched, and each axis
        // case replaces the whole local rotation.
        switch (turnType)
        {
            case TurnType.AxisX:
                CachedTransform.localRotation = Quaternion.Euler(180 * _currentAlpha, 0, 0);
                break;
            case TurnType.AxisY:
                CachedTransform.localRotation = Quaternion.Euler(0, 180 * _currentAlpha, 0);
                break;
            case TurnType.AxisZ:
                CachedTransform.localRotation = Quaternion.Euler(0, 0, 180 * _currentAlpha);
                break;
        }
    }
}
