/*
 * Gives each 3D collider a point where pointer events arrive. Pointer messages (OnPress, OnHover,
 * OnClick, OnDoubleClick) are forwarded as Trigger values to the assigned observer. Any change to
 * the event, enable or selection state re-runs _UpdateColor, which picks one of the overridable
 * color-state hooks. Unity's Awake, Start, Update and LateUpdate are routed to virtual OnAwake,
 * OnStart, OnUpdate and OnLateUpdate, so subclasses extend behavior without redefining the engine
 * callbacks. While IsFocused is true, any held or newly pressed key calls OnKey each frame.
 */
using UnityEngine;

public class Object3D : MonoBehaviour  
{
	public int disableColorIndex;
	public int enableColorIndex;
	public int selectedColorIndex;
	public int hoverColorIndex;
	public int pressColorIndex;
	
	[SerializeField]
	private ButtonState _eventState = 0;
	
	[SerializeField]
	private EnableState _enableState;
	
	[SerializeField]
	private SelectedState _focusState;
	public Object3DObserver observer;
	
	public bool IsFocused
	{
		get;
		set;
	}
	
	public ButtonState EventState
	{
		get { return _eventState; }
		// Every assignment recolors, even when the value is unchanged; the same holds for the two
		// state setters below.
		set
		{
			_eventState = value;
			
			_UpdateColor();
		}
	}
	
	public EnableState EnabledState
	{
		get { return _enableState; }
		set
		{
			_enableState = value;
			
			_UpdateColor();
		}
	}
	
	public SelectedState SelectedState
	{
		get { return _focusState; }
		set
		{
			_focusState = value;
			
			_UpdateColor();
		}
	}

	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick
	}
	
	
	#region Unity Callbacks
	
	// Awake is called when the script instance is being loaded.
	protected void Awake () 
	{
		OnAwake();	
	}
	
	// Start is called just before any of the Update methods is called the first time.
	protected void Start () 
	{
		OnStart();
	}

	/// <summary>
	/// When true, the next Update runs OnRefresh once and clears the flag.
	/// </summary>
	private bool refreshNow = false;
	
	protected void Update()
	{	
		// While disabled, refresh, key and OnUpdate handling are skipped; LateUpdate has no such
		// check.
		if(!enabled) return;
		
		if(refreshNow)
		{
			refreshNow = false;
			OnRefresh();
		}
		
		if(IsFocused)
		{
			if(Input.anyKey || Input.anyKeyDown)
			{
				OnKey();
			}
		}
		
		OnUpdate();
	}

	protected void LateUpdate()
	{
		OnLateUpdate();
	}

	/// <summary>
	/// Runs the subclass Refresh first so the recolor reflects any state it changes.
	/// </summary>
	protected virtual void OnRefresh()
	{
		Refresh();
		_UpdateColor();
	}
	
	#endregion
	#region User Callbacks

	public virtual void OnAwake()
	{}

	public virtual void OnStart()
	{}

	public virtual void OnKey()
	{}
	
	public virtual void OnUpdate()
	{}

	public virtual void OnLateUpdate()
	{}

	public virtual void Refresh()
	{}

	
	#endregion
	#region Events
	
	protected virtual void OnPress(bool pressed)
	{
		// Without an observer the event is dropped; Root3D.Refresh assigns one to every Object3D
		// under its object3D.
		if(observer == null) return;
		
		if(pressed)
		{
			observer.Notify(gameObject, Trigger.OnPress);
		}
		else
		{ 
			observer.Notify(gameObject, Trigger.OnRelease);
		}
	}

	protected virtual void OnDrag(Vector2 dragMount)
	{
		if(observer == null) return;
	}
	
	protected virtual void OnHover(bool hovered)
	{
		if(observer == null) return;
		
		if(hovered)
		{
			observer.Notify(gameObject, Trigger.OnMouseOver);
		}
		else
		{ 
			observer.Notify(gameObject, Trigger.OnMouseOut);
		}
	}

	protected virtual void OnClick()
	{
		if(observer == null) return;

		observer.Notify(gameObject, Trigger.OnClick);
	}

	protected virtual void OnDoubleClick()
	{
		if(observer == null) return;

		observer.Notify(gameObject, Trigger.OnDoubleClick);
	}

	#endregion

	#region VisualUpdate
	/// <summary>
	/// Disabled outranks every event state. For an enabled object, hover is checked first, then
	/// press, then the zero (idle) state. An idle object shows the left color only for Selected1
	/// and the right color otherwise. Any other EventState value leaves the color unchanged.
	/// </summary>
	protected void _UpdateColor()
	{	
		//Update Color
		if(EnabledState == EnableState.Disabled)
		{
			OnDisableState();
		}
		else
		{
			if(EventState == ButtonState.MouseOvered)
			{
				OnHoverState();
			}
			else if(EventState == ButtonState.Pressed)
			{
				OnPressState();
			}
			else if(EventState == 0)
			{
				if(SelectedState == SelectedState.Selected1)
				{
					OnLeftSelectState();
				}
				else
				{
					OnRightSelectState();
				}
			}
		}
	}
	
	#endregion
	#region ButtonColorSetter
	protected virtual void OnRightSelectState()
	{
	}
	
	protected virtual void OnLeftSelectState()
	{
	}
	
	protected virtual void OnPressState()
	{
	}
	
	protected virtual void OnHoverState()
	{
	}
	
	protected virtual void OnDisableState()
	{
	}
	#endregion
	
}
