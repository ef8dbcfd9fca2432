/*
 * Turns raw mouse and touch input into camera moves for the 3D scene and tracks which Object3D is
 * pressed. Each LateUpdate it checks whether the pointer is over nothing or over an object outside
 * ignoreLayer. If so, two or more touches enter multi-touch, where a pinch zooms and a vertical
 * move of the touch center shifts height. A button press or single touch starts a drag that orbits
 * the camera through Root3D's camera3DController. Object3D reports press and release through
 * Notify, which sets and clears FocusedObject before passing the trigger to the overridable
 * OnEvent.
 */
using UnityEngine;

public class Object3DObserver : MonoBehaviour 
{
	public LayerMask ignoreLayer;
		
	public Root3D Root
	{
		get
		{
			return SingletonBase<Root3D>.Instance;	
		}
	}
	
	private bool _isDragging = false;
	/// <summary>
	/// Starting a drag records the current pointer as the baseline, so the first DragProcess delta
	/// is zero. Ending one clears the focused object and the tracking flag. Assigning the current
	/// value does nothing.
	/// </summary>
	public bool IsDragging
	{
		get { return _isDragging; }
		set
		{
			if(_isDragging != value)
			{
				_isDragging = value;

				if(value)
				{
					_prevMouse = TouchPos;
				}
				else
				{
					_focusedObject = null;
					_isTracking = false;
				}
				
			}
		}
	}
	
	private Vector3 _prevMouse;
	
	private bool _isMultiTouch = false;
	/// <summary>
	/// Entering multi-touch seeds the pinch baseline from touches 0 and 1, so it needs two touches
	/// present, and hides the billboard layer. Leaving resets the drag baseline so a remaining
	/// finger doesn't jump the camera, then shows the billboards again.
	/// </summary>
	public bool IsMultiTouching
	{
		get { return _isMultiTouch; }
		set
		{
			if(_isMultiTouch != value)
			{
				_isMultiTouch = value; 
				
				if(value)
				{
					BeginMultiTouch();
					
					SingletonBase<UI3DBilboardRoot>.Instance.SetEnable(false);
				}
				else
				{
					_prevMouse = TouchPos;
					SingletonBase<UI3DBilboardRoot>.Instance.SetEnable(!IsMultiTouching);
				}
			}
		}
	}
	
	private Vector2 _prevTouchCenter;
	private float _prevTouchDistance;
	private GameObject _focusedObject;

	public GameObject FocusedObject
	{
		get { return _focusedObject; }
	}
	
	/// <summary>
	/// In mobile emulation only exactly one touch yields a position; zero or several touches give
	/// the origin.
	/// </summary>
	public Vector3 TouchPos
	{
		get
		{
			if(PlatformPluginsManager.IsMobileEmulation)
				return Input.touchCount == 1 ? Input.GetTouch(0).position : Vector2.zero;
			else
				return Input.mousePosition;
		}
	}
	
	public bool Is3DTouching
	{
		get
		{
			return IsDragging || IsMultiTouching;
		}
	}
	
	private bool _isTracking = false;
	private Vector3 _firstGapPos;
	
	public void Notify(GameObject object3D, Object3D.Trigger trigger)
	{
		if(trigger == Object3D.Trigger.OnPress)
		{
			_focusedObject = object3D;
		}
		else if(trigger == Object3D.Trigger.OnRelease)
		{
			_focusedObject = null;
			_isTracking = false;
		}
		
		OnEvent(trigger, object3D);
	}
	
	public virtual void OnEvent(Object3D.Trigger trigger, GameObject object3D)
	{
	}


	public void DragProcess()
	{
		// Screen-pixel delta since the last call, e.g. a pointer moving from (100,200) to
		// (130,190) passes (30,-10).
		Vector2 dragMount = TouchPos - _prevMouse;
		
		Root.camera3DController.OnDrag(dragMount);
		
		_prevMouse = TouchPos;
	}

	public void BeginMultiTouch()
	{
		Vector2 t1 = Input.GetTouch(0).position;
		Vector2 t2 = Input.GetTouch(1).position;
		
		// Center and distance are scaled by 0.001 so pixel motions become small steps, e.g. a
		// pinch widening from 400 to 500 pixels gives a 0.1 scroll.
		Vector2 touchCenter = (t1 + t2) * 0.5f * 0.001f;
		float touchDistance = Vector2.Distance(t1, t2) * 0.001f;
		
		_prevTouchCenter = touchCenter;
		_prevTouchDistance = touchDistance;
	}
	

	public void MultiTouchProcess()
	{		
		Vector2 t1 = Input.GetTouch(0).position;
		Vector2 t2 = Input.GetTouch(1).position;
		
		Vector2 touchCenter = (t1 + t2) * 0.5f * 0.001f;
		float touchDistance = Vector2.Distance(t1, t2) * 0.001f;
		
		
		if(touchCenter.y != _prevTouchCenter.y)
		{
			// Negated, so moving the touch center up the screen passes a negative height change.
			Root.camera3DController.OnUpDownKey(-(touchCenter.y - _prevTouchCenter.y));
		}
		
		if(touchDistance != _prevTouchDistance)
		{
			Root.camera3DController.OnScroll(touchDistance - _prevTouchDistance);
			
		}
		_prevTouchCenter = touchCenter;
		_prevTouchDistance = touchDistance;
	}

	/// <summary>
	/// Mobile reads button 0; other platforms read button 1, the right mouse button.
	/// </summary>
	int _buttonIndex = PlatformPluginsManager.IsMobile ? 0 : 1;
	
	private void LateUpdate()
	{
		GameObject go = UICamera.hoveredObject;
		bool isHitNothing = go == null;
		// True when the hovered object's layer is outside ignoreLayer, e.g. layer 5 is bit 32 and
		// passes only if ignoreLayer lacks that bit.
		bool isExceptedLayer = go != null && ((1 << go.layer) & ignoreLayer.value) == 0;
		bool isOnlyExceptedLayer = isHitNothing || isExceptedLayer;
		// Detecting ragging
		
		if(Input.touchCount >= 2)
		{
			// Two touches over blocked UI start nothing, but an existing multi-touch keeps
			// running.
			if(isOnlyExceptedLayer)
				IsMultiTouching = true;
			
			if(IsMultiTouching)
			{
				MultiTouchProcess();
			}
		}
		else
		{
			bool mouseDown = Input.GetMouseButtonDown(_buttonIndex);
			bool mouseUp = Input.GetMouseButtonUp(_buttonIndex);
			bool dragging = Input.GetMouseButton(_buttonIndex);
			
			if(PlatformPluginsManager.IsMobileEmulation)
			{
				// With no fingers down, any drag and multi-touch end and the rest of the frame is
				// skipped.
				if(Input.touchCount == 0)
				{
					if(IsDragging)
					{
						IsDragging = false;
						IsMultiTouching = false;
					}

					if(IsMultiTouching)
					{
						IsMultiTouching = false;
					}
					return;
				}
			}
			else
			{
				float mouseWheel = Input.GetAxis("Mouse ScrollWheel");
				if(mouseWheel != 0 && isOnlyExceptedLayer)
				{
					Root.camera3DController.OnScroll(mouseWheel);
				}
			}
		
			if(isOnlyExceptedLayer && mouseDown)
			{
				IsDragging = true;
			}
	
			// With fewer than two touches, multi-touch always ends here.
			if(IsMultiTouching)
				IsMultiTouching = false;
			
			if(mouseUp)
			{ 
				IsDragging = false;
			}
			
			// The camera orbits only while the drag flag is set and the button is still held.
			if(IsDragging && dragging)
			{
				DragProcess();
			}
		}
	}
}
