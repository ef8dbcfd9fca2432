/*
 * Rectangle and click selection of components of type T under a chosen root, for a window that
 * blocks all input handling while it is closed. Each LateUpdate reads the mouse: a press on empty
 * space starts a drag, holding the button grows _dragRect, which OnGUI draws as a translucent box,
 * and release either raycasts as a click or collects the children with enabled colliders whose
 * screen positions fall inside the rectangle. The result is merged with the previous selection
 * according to the Ctrl or Shift state in GUIMainBase, stored, and reported through onSelected.
 * Subclasses hook in through OnAwake, OnStart and OnUpdate.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MouseSelector<T> : MonoBehaviour where T : Component {
	public Window window;
	public SelectorType selectType;
	public Action onMouseDown;
	public Action onMouseUp;
	public Action<List<T>> onSelected;

	bool _isDragging;
	Vector2 _screenPos;
	Vector2 _dragStartPos;
	Texture2D _dragTexture;
	[SerializeField]
	protected float _dragthreshold = 0.5f;
	Rect _dragRect;
	protected List<T> _currentSelected = new List<T>();
	/// <summary>
	/// These properties resolve the roots and cameras from singletons on each access.
	/// </summary>
	protected Transform _Transform3D {
		get { return SingletonBase<Root3D>.Instance.object3D; }
	}
	protected Transform _TransformUI {
		get { return SingletonBase<UI3DBilboardRoot>.Instance.transform; }
	}
	protected Camera _Camera3D {
		get { return SingletonBase<Root3D>.Instance.camera3D; }
	}
	protected Camera _CameraUI {
		get { return SingletonBase<Root3D>.Instance.cameraUI; }
	}
	#region Unity API

	protected void Awake() {
		if(window == null) {
			// Update, LateUpdate and OnGUI all read window.IsOpened, so window must resolve here
			// or on the inspector.
			window = GetComponent<Window>();
		}
		// GUI.DrawTexture stretches this 1x1 pixel over the drag rectangle, giving a green box at
		// 0.4 alpha.
		_dragTexture = new Texture2D(1, 1);

		_dragTexture.SetPixel(0, 0, new Color(0, 1f, 0, 0.4f));
		_dragTexture.Apply();

		// OnAwake runs after the base setup, so subclasses can change fields such as selectType.
		OnAwake();
	}

	protected void Start() {
		OnStart();
	}

	protected void Update() {
		if(window.IsOpened == false) {
			return;
		}
		OnUpdate();
	}

	protected void LateUpdate() {
		if(window.IsOpened == false) {
			return;
		}
		OnMouse();
	}
	protected void OnGUI() {
		if(window.IsOpened == false) {
			return;
		}
		if(_isDragging) {
			GUI.DrawTexture(_dragRect, _dragTexture);
		}
	}
	protected virtual void OnAwake() {

	}
	protected virtual void OnStart() {

	}
	protected virtual void OnUpdate() {

	}
	protected void OnMouse() {
		_screenPos = Input.mousePosition;
		// Input.mousePosition counts y from the bottom, and the GUI rectangle counts it from the
		// top; with a height of 600, a mouse y of 100 becomes 500.
		_screenPos.y = Screen.height - _screenPos.y;

		if(Input.GetMouseButtonDown(0)) {
			OnMouseDown();
		} else if(Input.GetMouseButton(0) && _isDragging) {
			// Min and Abs keep the width and height positive when the drag goes up or left.
			_dragRect.x = Mathf.Min(_dragStartPos.x, _screenPos.x);
			_dragRect.y = Mathf.Min(_dragStartPos.y, _screenPos.y);
			_dragRect.width = Mathf.Abs(_dragStartPos.x - _screenPos.x);
			_dragRect.height = Mathf.Abs(_dragStartPos.y - _screenPos.y);

		} else if(Input.GetMouseButtonUp(0) && _isDragging) {
			// With neither Ctrl nor Shift held, the old selection is cleared first, so a plain
			// release replaces it.
			if((GUIMainBase.CurrentKeyCombine & KeyCombine.Ctrl) != KeyCombine.Ctrl
				&& (GUIMainBase.CurrentKeyCombine & KeyCombine.Shift) != KeyCombine.Shift) {
				_currentSelected.Clear();
			}
			if(_dragRect.width + _dragRect.height < _dragthreshold) {
				OnMouseUpAsButton();
			} else {
				OnMouseUp();
			}


		}
	}

	#endregion

	#region Protected API
	/// <summary>
	/// A press whose ray hits the UI camera's layer, or the layer opposite selectType, returns
	/// early, so only those presses leave _isDragging false.
	/// </summary>
	protected void OnMouseDown() {
		//Check Button Layer
		if(_IsUILayerClicked()) {
			return;
		}
		//Check target layer
		if(_IsIgnoreLayerClick()) {
			return;
		}
		_dragStartPos = _screenPos;
		_isDragging = true;
		if(onMouseDown != null) {
			onMouseDown();
		}
	}
	protected void OnMouseUp() {
		if(_isDragging) {
			// A rectangle with zero width and height reports no selection.
			if(_dragRect.width > 0 || _dragRect.height > 0) {
				List<T> dragComponents = new List<T>();
				// GetComponentsInChildren also includes the root itself.
				Transform[] children = _GetTargetRoot(selectType).GetComponentsInChildren<Transform>();
				foreach(Transform tran in children) {
					if(tran.collider == null || tran.collider.enabled == false) {
						continue;
					}
					Camera camera = _GetSelectorCamera(selectType);
					Vector3 pos = camera.WorldToScreenPoint(tran.position);
					// The projected point is flipped the same way as _screenPos so it matches the
					// rectangle's coordinates.
					pos.y = Screen.height - pos.y;
					if(_dragRect.Contains(pos)) {
						T target = tran.GetComponent<T>();
						if(target != null) {
							dragComponents.Add(target);
						}
					}
				}
				_SelectProcess(dragComponents);
			}
		}
		_isDragging = false;
		// Resetting the size keeps an old rectangle from being reused on the next release.
		_dragRect.width = 0;
		_dragRect.height = 0;
		if(onMouseUp != null) {
			onMouseUp();
		}
	}
	protected void OnMouseUpAsButton() {
		if(_isDragging) {
			List<T> btns = new List<T>();
			Camera selectorCamera = _GetSelectorCamera(selectType);
			RaycastHit hit;
			// ScreenPointToRay expects bottom-origin coordinates, so the raw mouse position is
			// used here and not _screenPos.
			Ray ray = selectorCamera.ScreenPointToRay(Input.mousePosition);
			// The mask holds only the selector camera's own layer, so colliders on other layers
			// are ignored.
			int mask = 1 << selectorCamera.gameObject.layer;
			if(Physics.Raycast(ray, out hit, Mathf.Infinity, mask)) {
				T comp = hit.collider.GetComponent<T>();
				if(comp != null) {
					btns.Add(comp);
				}
			}
			_SelectProcess(btns);
		}
		_isDragging = false;
		if(onMouseUp != null) {
			onMouseUp();
		}
	}
	/// <summary>
	/// This replaces the stored list by reference and does not raise onSelected.
	/// </summary>
	public void UpdateSelectedComponents(List<T> selected) {
		_currentSelected = selected;
	}
	#endregion

	#region Private API
	private void _SelectProcess(List<T> selected) {
		// The previous selection is merged into the new list, which then becomes current.
		_CombineList(_currentSelected, selected);
		_currentSelected = selected;
		if(onSelected != null) {
			onSelected(_currentSelected);
		}
	}
	/// <summary>
	/// Ctrl toggles and wins over Shift; Shift adds. For example, previous {A,B} and new {B,C} give
	/// {C,A} with Ctrl and {B,C,A} with Shift.
	/// </summary>
	private void _CombineList(List<T> srcComponents, List<T> dstComponents) {

		if((GUIMainBase.CurrentKeyCombine & KeyCombine.Ctrl) == KeyCombine.Ctrl) {
			foreach(T component in srcComponents) {
				if(dstComponents.Contains(component) == false) {
					dstComponents.Add(component);
				} else {
					dstComponents.Remove(component);
				}
			}
			return;
		}
		if((GUIMainBase.CurrentKeyCombine & KeyCombine.Shift) == KeyCombine.Shift) {
			foreach(T component in srcComponents) {
				if(dstComponents.Contains(component) == false) {
					dstComponents.Add(component);
				}
			}
		}
	}
	private bool _IsUILayerClicked() {
		Camera camera = _GetSelectorCamera(SelectorType.LayerUI);
		RaycastHit hit;
		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		int mask = 1 << camera.gameObject.layer;
		return Physics.Raycast(ray, out hit, Mathf.Infinity, mask);
	}
	private bool _IsIgnoreLayerClick() {
		// The ignored layer is always the one that selectType does not pick.
		Camera camera = _GetSelectorCamera(selectType == SelectorType.Layer3D ? SelectorType.LayerUI : SelectorType.Layer3D);
		RaycastHit hit;
		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		int mask = 1 << camera.gameObject.layer;
		return Physics.Raycast(ray, out hit, Mathf.Infinity, mask);
	}
	private Transform _GetTargetRoot(SelectorType type) {

		switch(type) {
			case SelectorType.LayerUI: { return _TransformUI; }
			case SelectorType.Layer3D: { return _Transform3D; }
			// Any SelectorType other than LayerUI or Layer3D throws.
			default: { throw new ArgumentOutOfRangeException("type"); }
		}
	}
	private Camera _GetSelectorCamera(SelectorType type) {
		switch(type) {
			case SelectorType.LayerUI: { return _CameraUI; }
			case SelectorType.Layer3D: { return _Camera3D; }
			default: { throw new ArgumentOutOfRangeException("type"); }
		}
	}
	#endregion
}
