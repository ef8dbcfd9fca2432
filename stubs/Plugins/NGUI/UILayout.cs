// Stand-in for the NGUI 2 toolkit's layout parts: UIPanel (clipping), UIGrid and UITable (laying
// out children), UIDraggablePanel and UIDraggableCamera (scrolling), UIRoot (UI scale) and
// UIStretch (its Style enum). Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] Vector4 mClipRange = Vector4.zero;

	/// <summary>
	/// Clipping area in the panel's local space: centre x, centre y, width, height. A zero width
	/// or height means the panel does not clip.
	/// </summary>
	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>
	/// Whether a world position falls inside the clipping area (always, when the panel does not
	/// clip).
	/// </summary>
	public bool IsVisible(Vector3 worldPos)
	{
		if (mClipRange.z <= 0f || mClipRange.w <= 0f)
			return true;

		Vector3 p = transform.InverseTransformPoint(worldPos);
		return Mathf.Abs(p.x - mClipRange.x) <= mClipRange.z * 0.5f
			&& Mathf.Abs(p.y - mClipRange.y) <= mClipRange.w * 0.5f;
	}
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>
	/// Cells per row before the next row starts; 0 puts every child in one row.
	/// </summary>
	public int maxPerLine = 0;
	/// <summary>
	/// Children are placed in name order instead of their order under the grid.
	/// </summary>
	public bool sorted = false;
	/// <summary>
	/// Set to lay the children out again on the next Update.
	/// </summary>
	public bool repositionNow = false;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>
	/// Places the active children in rows of cells, left to right then downwards: child i goes to
	/// (cellWidth * column, -cellHeight * row), keeping its z.
	/// </summary>
	public void Reposition()
	{
		List<Transform> children = NGUITools.ActiveChildren(transform);
		if (sorted)
			children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

		int x = 0;
		int y = 0;

		foreach (Transform child in children)
		{
			child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, child.localPosition.z);

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UITable : MonoBehaviour
{
	/// <summary>
	/// Cells per row before the next row starts; 0 puts every child in one row.
	/// </summary>
	[SerializeField] int columns = 0;
	[SerializeField] Vector2 padding = Vector2.zero;

	void Start()
	{
		Reposition();
	}

	/// <summary>
	/// Places the active children in rows, each cell as wide as the widest widget bounds in its
	/// column and as high as the highest in its row; a child's top-left corner goes to its cell's
	/// top-left corner, keeping its z.
	/// </summary>
	public void Reposition()
	{
		List<Transform> children = NGUITools.ActiveChildren(transform);
		int count = children.Count;
		if (count == 0)
			return;

		int cols = columns > 0 ? Mathf.Min(columns, count) : count;
		int rows = (count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[count];
		float[] widths = new float[cols];
		float[] heights = new float[rows];

		for (int i = 0; i < count; ++i)
		{
			Transform child = children[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child, child);
			Vector3 s = child.localScale;
			b.SetMinMax(Vector3.Scale(b.min, s), Vector3.Scale(b.max, s));
			bounds[i] = b;
			widths[i % cols] = Mathf.Max(widths[i % cols], b.size.x);
			heights[i / cols] = Mathf.Max(heights[i / cols], b.size.y);
		}

		float y = 0f;
		for (int row = 0, i = 0; row < rows; ++row)
		{
			float x = 0f;
			for (int col = 0; col < cols && i < count; ++col, ++i)
			{
				Transform child = children[i];
				Bounds b = bounds[i];
				child.localPosition = new Vector3(x + padding.x - b.min.x, -y - padding.y - b.max.y, child.localPosition.z);
				x += widths[col] + padding.x * 2f;
			}
			y += heights[row] + padding.y * 2f;
		}
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	/// <summary>
	/// Pixels moved per unit of Scroll's delta.
	/// </summary>
	const float scrollWheelFactor = 1f;

	/// <summary>
	/// Moves the content so that its top-left corner is at the top-left corner of the panel's
	/// clipping area.
	/// </summary>
	public void ResetPosition()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null)
			return;

		Vector4 clip = panel.clipRange;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		MoveRelative(panel, new Vector3(clip.x - clip.z * 0.5f - b.min.x, clip.y + clip.w * 0.5f - b.max.y, 0f));
	}

	/// <summary>
	/// Scrolls the content as the mouse wheel does, along the axis on which it is larger than the
	/// clipping area (vertical first): a positive delta moves it down or right, towards its start.
	/// The content is then kept within the clipping area.
	/// </summary>
	public void Scroll(float delta)
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null)
			return;

		Vector4 clip = panel.clipRange;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		float move = delta * scrollWheelFactor;

		if (b.size.y > clip.w)
			MoveRelative(panel, new Vector3(0f, -move, 0f));
		else if (b.size.x > clip.z)
			MoveRelative(panel, new Vector3(move, 0f, 0f));

		clip = panel.clipRange;
		MoveRelative(panel, new Vector3(
			Constrain(b.min.x, b.max.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f),
			Constrain(b.min.y, b.max.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f),
			0f));
	}

	/// <summary>
	/// Moves the panel (with its content) while its clipping area stays where it is.
	/// </summary>
	void MoveRelative(UIPanel panel, Vector3 offset)
	{
		transform.localPosition += offset;
		Vector4 clip = panel.clipRange;
		clip.x -= offset.x;
		clip.y -= offset.y;
		panel.clipRange = clip;
	}

	/// <summary>
	/// The move that brings content min..max over the clip area min..max: content larger than
	/// the area covers it, smaller content stays inside it.
	/// </summary>
	static float Constrain(float contentMin, float contentMax, float clipMin, float clipMax)
	{
		if (contentMax - contentMin >= clipMax - clipMin)
		{
			if (clipMin < contentMin)
				return clipMin - contentMin;
			if (clipMax > contentMax)
				return clipMax - contentMax;
		}
		else
		{
			if (contentMin < clipMin)
				return clipMin - contentMin;
			if (contentMax > clipMax)
				return clipMax - contentMax;
		}
		return 0f;
	}
}

public class UIDraggableCamera : MonoBehaviour
{
	/// <summary>
	/// Pixels moved per unit of Scroll's delta.
	/// </summary>
	const float scrollWheelFactor = 1f;

	/// <summary>
	/// Moves the camera as the mouse wheel does: a positive delta moves it up.
	/// </summary>
	public void Scroll(float delta)
	{
		transform.localPosition += new Vector3(0f, delta * scrollWheelFactor, 0f);
	}
}

public class UIRoot : MonoBehaviour
{
	/// <summary>
	/// Height of the screen in UI pixels: the root is scaled so that this many pixels span the
	/// UI camera's view (2 units high).
	/// </summary>
	public int manualHeight = 720;

	void Start()
	{
		UpdateScale();
	}

	void Update()
	{
		UpdateScale();
	}

	void UpdateScale()
	{
		if (manualHeight <= 0)
			return;

		float s = 2f / manualHeight;
		Vector3 ls = transform.localScale;
		if (ls.x != s || ls.y != s || ls.z != s)
			transform.localScale = new Vector3(s, s, s);
	}
}

public class UIStretch : MonoBehaviour
{
	public enum Style
	{
		None,
		Horizontal,
		Vertical,
		Both,
	}
}
