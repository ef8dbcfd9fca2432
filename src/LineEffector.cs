/*
 * Keeps a list of two-point lines and redraws each one every frame from the current world
 * positions of its two transforms. Add creates a child object under the end transform, and that
 * object owns the LineRenderer. Update calls _DrawLine for every entry, and Clear destroys those
 * objects and empties the list. Awake creates the list, so it must run before Add or Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class LineEffector : MonoBehaviour {
	/// <summary>
	/// Master is the first vertex and LineTransform the second; the renderer lives on
	/// LineTransform's object.
	/// </summary>
	public class Singleline {
		public Singleline(Transform master, Transform lineTransform, Material material) {
			Master = master;
			LineTransform = lineTransform;
			LineRenderer = lineTransform.gameObject.AddComponent<LineRenderer>();
			LineRenderer.sharedMaterial = material;
		}
		public Transform Master { get; set; }
		public Transform LineTransform { get; set; }
		public LineRenderer LineRenderer { get; protected set; }
		/// <summary>
		/// Both setters return the same entry so calls can be chained right after Add.
		/// </summary>
		public Singleline SetColor(Color start, Color end) {
			LineRenderer.SetColors(start, end);
			return this;
		}
		public Singleline SetWidth(float start, float end) {
			LineRenderer.SetWidth(start, end);
			return this;
		}
	}
	protected CachedComponent<Transform> _transform;
	protected List<Singleline> _lines;
	#region Unity API
	protected virtual void Awake() {
		_transform = new CachedComponent<Transform>(gameObject);
		_lines = new List<Singleline>();
	}
	protected virtual void Update() {
		for(int i = 0; i < _lines.Count; i++) {
			_DrawLine(i);
		}
	}
	#endregion
	protected void _DrawLine(int idx) {
		// The renderer is skipped if the entry is null or the renderer went with its line object.
		if(_lines[idx] == null || _lines[idx].LineTransform == null || _lines[idx].Master == null) {
			// Setting zero vertices hides a line whose endpoint is gone while keeping its entry
			// and index.
			if(_lines[idx] != null && _lines[idx].LineRenderer != null) _lines[idx].LineRenderer.SetVertexCount(0);
			return;
		}
		_lines[idx].LineRenderer.SetVertexCount(2);
		_lines[idx].LineRenderer.SetPosition(0, _lines[idx].Master.position);
		_lines[idx].LineRenderer.SetPosition(1, _lines[idx].LineTransform.position);
	}
	public void Clear() {
		for(int i = 0; i < _lines.Count; i++) {
			// Destroying the line object also removes its LineRenderer, which sits on that object.
			if(_lines[i].LineTransform != null) Destroy(_lines[i].LineTransform.gameObject);
		}
		_lines.Clear();
	}
	public Singleline Add(Transform start, Transform end, Material material, bool drawScreenTop) {
		GameObject go = new GameObject("Singleline");
		go.transform.parent = end;
		// The offset is in the end transform's local space: -5 when drawScreenTop is true,
		// otherwise 100 along z.
		go.transform.localPosition = new Vector3(0, 0, drawScreenTop ? -5 : 100);
		go.transform.localRotation = Quaternion.identity;
		// The line object takes this object's layer, so the same camera that sees this object
		// renders it.
		go.layer = gameObject.layer;
		_lines.Add(new Singleline(start, go.transform, material));
		// The new entry's index is Count - 1 at this point, which is the idx later passed to
		// SetColor and SetWidth.
		return _lines[_lines.Count - 1];
	}
	public void SetColor(int idx, Color start, Color end) {
		_lines[idx].SetColor(start, end);
	}
	public void SetWidth(int idx, float start, float end) {
		_lines[idx].SetWidth(start, end);
	}
}
