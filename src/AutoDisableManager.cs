/*
 * Hides or shows child objects depending on whether their position lies between two marker
 * transforms along one axis. LateUpdate reruns Reposition only when this transform's position or
 * world scale changes. The child list is gathered lazily the first time it is needed.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoDisableManager : CachedComponentBase 
{
    List<Transform> _childs = new List<Transform>();
    public UIScrollBar.Direction direction;
    public Transform topLeft;
    public Transform bottomRight;
    /// <summary>
    /// The child count must exceed this before any culling happens. With this many children or
    /// fewer, the list stays empty and Reposition does nothing.
    /// </summary>
    public int minCount = 5;
    Vector3 prevPosition;
    Vector3 prevScale;

    void LateUpdate()
    {
        if (CachedTransform.position != prevPosition || CachedTransform.lossyScale != prevScale)
        {
            prevPosition = CachedTransform.position;
            prevScale = CachedTransform.lossyScale;
            Reposition();
        }
    }

    /// <summary>
    /// While the list is empty, each call tries to collect children again, so they are picked up
    /// once their count passes minCount. After that the list is fixed.
    /// </summary>
    public void Reposition()
    {
        if (_childs.Count == 0)
        {
            _Init();
        }

        if (_childs.Count == 0)
        {
            return;
        }

        foreach (var child in _childs)
        {
            if (!child.gameObject.activeInHierarchy)
            {
                if (_IsContains(child.position))
                {
                    child.gameObject.SetActive(true);
                }
            }
            else
            {
                if (!_IsContains(child.position))
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }

    void _Init()
    {
        if (CachedTransform.childCount <= minCount)
        {
            return;
        }

        for (int i = 0, iMax = CachedTransform.childCount; i < iMax; ++i)
        {
            _childs.Add(CachedTransform.GetChild(i));
        }
    }

    /// <summary>
    /// The bounds include the markers themselves. Example, horizontal: with topLeft at x -5 and
    /// bottomRight at x 5, a child at x 6 is outside and one at x 5 is inside. Vertical mode treats
    /// topLeft as the upper edge.
    /// </summary>
    bool _IsContains(Vector3 position)
    {
        if (direction == UIScrollBar.Direction.Horizontal)
        {
            var isDisable = (position.x < topLeft.position.x || position.x > bottomRight.position.x);
            return !isDisable;
        }
        else
        {
            var isDisable = (position.y > topLeft.position.y || position.y < bottomRight.position.y);
            return !isDisable;
        }
    }
}
