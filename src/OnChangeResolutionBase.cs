/*
 * Base for components that redo a layout after a resolution change: OnChangeResolution records the
 * change time and starts a coroutine that waits for the end of the frame before calling the
 * subclass's _Reposition.
 */
using UnityEngine;
using System.Collections;

public abstract class OnChangeResolutionBase : MonoBehaviour
{
    #region MonoBehaviour functions
    protected void OnEnable()
    {
        if (RPlus.Const.changingResolutionTime != _changingResolutionTime)
        {
        }
    }
    #endregion

    /// <summary>
    /// Starts at -1 so it differs from any recorded change time other than -1.
    /// </summary>
    private float _changingResolutionTime = -1f;

    #region method
    protected abstract void _Reposition();

    protected virtual void OnChangeResolution()
    {
        _changingResolutionTime = RPlus.Const.changingResolutionTime;

        StartCoroutine(_DelayAndReposition());
    }

    protected virtual IEnumerator _DelayAndReposition()
    {
        yield return new WaitForEndOfFrame();

        _Reposition();
    }
    #endregion
}
