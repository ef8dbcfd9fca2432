/*
 * Drives a progress value, _currentAlpha, between 0 and 1 in coroutines, and subclasses map it
 * onto the scene through _Animate. HalfAnimate, or the endless loop started in OnEnable, runs
 * _HalfAnimate. _HalfAnimate moves the value by a fixed step each frame, snaps it to its end, and
 * pauses before re-enabling the optional collider. Each step calls _DoAnimate, which applies the
 * subclass pose and then re-sorts child widget depths by world z.
 */
using System;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public abstract class AnimationBase : MonoBehaviour
{
    /// <summary>
    /// When set, enabling the component starts an endless cycle that runs forward and then back.
    /// </summary>
    public bool autoLoop = false;
    /// <summary>
    /// On each half run, both the animation time and the pause time get up to 20 percent random
    /// variation either way.
    /// </summary>
    public bool noise = false;
    public float periodTime = 1f;
    public float speedTime = 1f;
    /// <summary>
    /// Disabled for the whole half run, pause included, so it cannot be clicked while the animation
    /// runs.
    /// </summary>
    public Collider targetCollider = null;

    protected float _currentAlpha = 0f;
    private Transform _cachedTransform = null;
    private UIWidget[] _cachedChilds = null;

    public Transform CachedTransform
    {
        get
        {
            if (_cachedTransform == null)
            {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }
    }

    public UIWidget[] CachedChilds
    {
        get
        {
            if (_cachedChilds == null)
            {
                _cachedChilds = GetComponentsInChildren<UIWidget>();
            }
            return _cachedChilds;
        }
    }


    protected void Awake()
    {
    }

    protected void OnEnable()
    {
        if (autoLoop)
        {
            StartCoroutine(_AutoAnimate(Time.fixedDeltaTime));
        }
    }

    /// <summary>
    /// Stops every coroutine on this behaviour first, an auto loop included, so only one half run
    /// drives the value. Passing true ends at 0 and false ends at 1.
    /// </summary>
    public void HalfAnimate(bool frontOrBack)
    {
        StopAllCoroutines();
        StartCoroutine(_HalfAnimate(Time.fixedDeltaTime, frontOrBack));
    }

    protected IEnumerator _AutoAnimate(float fixedDeltaTime)
    {
        while (true)
        {
            yield return StartCoroutine(_HalfAnimate(fixedDeltaTime, false));
            yield return StartCoroutine(_HalfAnimate(fixedDeltaTime, true));
        }
    }

    protected IEnumerator _HalfAnimate(float deltaTime, bool frontOrBack)
    {
        if (targetCollider != null)
        {
            targetCollider.enabled = false;
        }

        var animateTime = noise ? speedTime * (1f + UnityEngine.Random.Range(-0.2f, 0.2f)) : speedTime;
        var waitTime = noise ? periodTime * (1f + UnityEngine.Random.Range(-0.2f, 0.2f)) : periodTime;
        // Example: speedTime 1 and a 0.02 fixed step give 0.02 per frame, so about 50 frames from
        // 0 to 1. The value advances per frame, not per elapsed second.
        var delta = frontOrBack ? -(deltaTime / animateTime) : (deltaTime / animateTime);
        var accumulated = 0f;

        // Snapping first lets the exact comparisons see that the value already sits at the target.
        // In that case nothing animates and the collider is re-enabled at once.
        _DetermineAlpha();
        if (frontOrBack && _currentAlpha == 0f || (!frontOrBack && _currentAlpha == 1f))
        {
            if (targetCollider != null)
            {
                targetCollider.enabled = true;
            }
            yield break;
        }

        _currentAlpha = frontOrBack ? 1 : 0;

        // Outside play mode the stepping is skipped and the pose jumps straight to its end value.
        if (Application.isPlaying)
        {
            while (accumulated < animateTime)
            {
                accumulated += deltaTime;
                _currentAlpha += delta;
                _DoAnimate();
                yield return null;
            }
        }

        // Setting the exact end value removes any overshoot left by the last step.
        _currentAlpha = frontOrBack ? 0 : 1;
        _DoAnimate();

        yield return new WaitForSeconds(waitTime);
        if (targetCollider != null)
        {
            targetCollider.enabled = true;
        }
    }

    protected void _DoAnimate()
    {
        // 애니메이션 동작을 수행하다.
        _Animate();
        // 뎁스를 갱신한다.
        _UpdateDepth();
    }

    protected abstract void _Animate();

    protected virtual void _UpdateDepth()
    {
        if (CachedChilds.Length < 2)
        {
            return;
        }

        // Sorts the cached array in place by ascending world z, then assigns depths 0, -1, -2 and
        // so on, so the child with the smallest z gets the highest depth. Children added after the
        // first access are not in the cached array.
        Array.Sort(CachedChilds, (UIWidget w1, UIWidget w2) => { return (w1.cachedTransform.position).z.CompareTo((w2.cachedTransform).position.z); });

        for (int i = 0; i < CachedChilds.Length; ++i)
        {
            CachedChilds[i].depth = -i;
        }
    }

    protected void _DetermineAlpha()
    {
        // Values within 0.00001 of either end snap to exactly 0 or 1. For example, 0.999995
        // becomes 1, so the checks in _HalfAnimate can compare exactly.
        if (_currentAlpha < 0.00001f)
        {
            _currentAlpha = 0f;
        }
        else if (_currentAlpha > 0.99999f)
        {
            _currentAlpha = 1f;
        }
    }
}
