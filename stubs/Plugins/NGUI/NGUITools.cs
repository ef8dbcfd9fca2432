// Stand-in for the NGUI 2 toolkit's helper classes NGUITools (adding children, widgets and
// colliders; finding the camera for a layer) and NGUIMath (widget bounds, spring interpolation).
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// Instantiates prefab under parent, at the parent's origin with no rotation and unit scale,
	/// on the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);

		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// Adds a new child object with a widget of type T under go, on go's layer, drawn above the
	/// widgets already there (depth one more than the deepest).
	/// </summary>
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
			depth = Mathf.Max(depth, w.depth);

		GameObject child = new GameObject(typeof(T).Name);
		Transform t = child.transform;
		t.parent = go.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = new Vector3(100f, 100f, 1f);
		child.layer = go.layer;

		T widget = child.AddComponent<T>();
		widget.depth = depth + 1;
		return widget;
	}

	/// <summary>
	/// Gives go a BoxCollider (its own, if it has one) covering the widgets under it, flat in z.
	/// </summary>
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null)
			return null;

		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null)
			box = go.AddComponent<BoxCollider>();

		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	/// <summary>
	/// The first live camera whose culling mask includes layer, or null.
	/// </summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;

		foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
		{
			Camera cam = (Camera)o;
			if ((cam.cullingMask & mask) != 0)
				return cam;
		}
		return null;
	}

	/// <summary>
	/// The active children of t, in order.
	/// </summary>
	internal static List<Transform> ActiveChildren(Transform t)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (child.gameObject.activeSelf)
				list.Add(child);
		}
		return list;
	}
}

public static class NGUIMath
{
	/// <summary>
	/// Bounds of the widgets under child (child included), in root's local space. A widget covers
	/// relativeSize around its pivot in its own space. Zero bounds at the origin if there are none.
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0)
			return new Bounds(Vector3.zero, Vector3.zero);

		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize;
			float x0, y0;

			switch (w.pivot)
			{
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.BottomLeft:
				x0 = 0f;
				break;
			case UIWidget.Pivot.TopRight:
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.BottomRight:
				x0 = -size.x;
				break;
			default:
				x0 = -size.x * 0.5f;
				break;
			}

			switch (w.pivot)
			{
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.TopRight:
				y0 = -size.y;
				break;
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Bottom:
			case UIWidget.Pivot.BottomRight:
				y0 = 0f;
				break;
			default:
				y0 = -size.y * 0.5f;
				break;
			}

			Transform wt = w.cachedTransform;
			for (int i = 0; i < 4; ++i)
			{
				Vector3 corner = new Vector3(x0 + ((i & 1) != 0 ? size.x : 0f), y0 + ((i & 2) != 0 ? size.y : 0f), 0f);
				Vector3 p = root.InverseTransformPoint(wt.TransformPoint(corner));
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
			}
		}

		Bounds b = new Bounds();
		b.SetMinMax(min, max);
		return b;
	}

	/// <summary>
	/// Moves from towards to as a damped spring does over deltaTime seconds: the remaining
	/// distance shrinks by e^(-strength * deltaTime), independent of the frame rate.
	/// </summary>
	public static float SpringLerp(float from, float to, float strength, float deltaTime)
	{
		if (deltaTime > 1f)
			deltaTime = 1f;
		return Mathf.Lerp(from, to, 1f - Mathf.Exp(-strength * deltaTime));
	}
}
