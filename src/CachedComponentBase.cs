/*
 * Caches the component's transform on first access, so later reads reuse the stored reference.
 */
using UnityEngine;

public class CachedComponentBase : MonoBehaviour
{
    private Transform _transform;

    public Transform CachedTransform
    {
        get
        {
            if (_transform == null)
            {
                _transform = transform;
            }

            return _transform;
        }
    }
}
