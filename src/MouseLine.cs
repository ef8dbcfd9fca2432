/*
 * A single line from a start transform to an end that follows the pointer, redrawn only when
 * UpdateMousePosition runs and not every frame. Awake creates the end object if none is assigned
 * and registers the line through Add.
 */
using UnityEngine;

public class MouseLine : LineEffector {
	public Material lineMaterial;
	private Singleline _line;
	[SerializeField]
	private Transform _start;
	[SerializeField]
	private Transform _end;
	public Color start = Color.white;
	public Color end = Color.white;
	#region Unity API
	protected override void Awake() {
		base.Awake();
		if(_end == null) {
			GameObject go = new GameObject("End");
			go.transform.parent = transform;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			go.layer = gameObject.layer;
			_end = go.transform;
		}
		if(_start == null) {
			_start = transform;
		}
		// Both ends of the line use the start color.
		_line = Add(_start, _end, lineMaterial, true).SetWidth(0.01f, 0.01f).SetColor(start, start);
	}
	protected override void Update() {
		//Do nothing here.
	}
	public void UpdateMousePosition() {
		Vector3 mousePos = UICamera.currentCamera.ScreenToWorldPoint(UICamera.currentTouch.pos);
		// The end keeps the master's z, so only x and y follow the pointer.
		_end.position = new Vector3(mousePos.x, mousePos.y, _line.Master.position.z);
		for(int i = 0; i < _lines.Count; i++) { _DrawLine(i); }
	}
	#endregion

	public void SetStart(Transform target) {
		// A null target hides the renderer; otherwise the end snaps to the target, so the line
		// starts at zero length.
		_line.LineRenderer.enabled = target != null;
		_line.Master = target;
		if(target != null) {
			_end.transform.position = target.transform.position;
		}
	}
}
