/*
 * Keeps a joint transform. When SaveChildren runs after Awake, it appends the active SkeletonSkin
 * components found on its parent and below.
 */
using UnityEngine;
using System.Collections.Generic;

public class Horn : CachedComponentBase {
	
    public Transform joint;

    public List<SkeletonSkin>    children;
	void Awake() {
        children = new List<SkeletonSkin>();
	}

    public void SaveChildren() {
        children.AddRange(CachedTransform.parent.GetComponentsInChildren<SkeletonSkin>());
    }
}
