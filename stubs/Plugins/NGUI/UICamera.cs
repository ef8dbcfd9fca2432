// Stand-in for the NGUI 2 toolkit's UICamera: the static input state the scripts read (selected
// and hovered object, current touch and camera, last touch position, input focus) and the event
// messages it sends to objects (OnHover, OnPress, OnSelect, OnClick, OnDoubleClick, OnDrag,
// OnScroll to the hovered object when the wheel turns, and OnTooltip once the pointer has rested on an object for tooltipDelay seconds of game time).
// Nothing is ray-cast: the host or a test says which object the pointer is over through the
// stand-in methods Notify, Hover, Press, Click and Drag.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		/// <summary>
		/// Screen position of the pointer.
		/// </summary>
		public Vector2 pos;
	}

	/// <summary>
	/// Camera of the UICamera the current event goes through.
	/// </summary>
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static GameObject hoveredObject;
	public static Vector2 lastTouchPosition = Vector2.zero;

	static GameObject mSelected;
	static GameObject mPressed;
	static GameObject mLastClicked;
	static float mLastClickTime = -1f;
	static Vector2 mLastMouse = Vector2.zero;
	static List<UICamera> mList = new List<UICamera>();
	static GameObject mTooltip;
	static float mHoverTime = -1f;

	/// <summary>
	/// Seconds the pointer rests on an object before the object is sent OnTooltip(true).
	/// </summary>
	public float tooltipDelay = 1f;

	/// <summary>
	/// The object that has the keyboard focus. Setting it sends OnSelect(false) to the old one and
	/// OnSelect(true) to the new one.
	/// </summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value)
				return;

			GameObject old = mSelected;
			mSelected = value;

			if (old != null)
				Notify(old, "OnSelect", false);
			if (mSelected != null && mSelected == value)
				Notify(mSelected, "OnSelect", true);
		}
	}

	/// <summary>
	/// True while the selected object is a text input.
	/// </summary>
	public static bool inputHasFocus
	{
		get { return mSelected != null && mSelected.GetComponent<UIInput>() != null; }
	}

	void Awake()
	{
		mList.Add(this);
	}

	void OnDestroy()
	{
		mList.Remove(this);
	}

	void Update()
	{
		if (mList.Count == 0 || mList[0] != this)
			return;

		if (currentCamera == null)
			currentCamera = GetComponent<Camera>();

		// The pointer follows the mouse whenever the mouse moves.
		Vector2 mouse = Input.mousePosition;
		if (mouse != mLastMouse)
		{
			mLastMouse = mouse;
			SetPosition(mouse);
		}

		float wheel = Input.GetAxis("Mouse ScrollWheel");
		if (wheel != 0f)
			Notify(hoveredObject, "OnScroll", wheel);

		if (hoveredObject != null && mHoverTime >= 0f && Time.time - mHoverTime >= tooltipDelay)
		{
			mHoverTime = -1f;
			mTooltip = hoveredObject;
			Notify(mTooltip, "OnTooltip", true);
		}
	}

	// Hides the tooltip shown, if any (OnTooltip(false)), and stops the wait for one.
	static void HideTooltip()
	{
		mHoverTime = -1f;
		GameObject go = mTooltip;
		mTooltip = null;
		if (go != null)
			Notify(go, "OnTooltip", false);
	}

	/// <summary>
	/// Sends the message funcName (with arg, unless null) to go, as NGUI delivers its events.
	/// Stand-in API.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object arg)
	{
		if (go == null)
			return;

		currentCamera = CameraFor(go);
		if (arg == null)
			go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else
			go.SendMessage(funcName, arg, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Moves the pointer to pos over go (null: over nothing), sending OnHover(false) to the object
	/// left and OnHover(true) to go; a tooltip shown hides and go's tooltip waits. Stand-in API.
	/// </summary>
	public static void Hover(GameObject go, Vector2 pos)
	{
		SetPosition(pos);
		if (hoveredObject == go)
			return;

		HideTooltip();
		mHoverTime = Time.time;
		GameObject old = hoveredObject;
		hoveredObject = go;
		if (old != null)
			Notify(old, "OnHover", false);
		if (go != null)
			Notify(go, "OnHover", true);
	}

	/// <summary>
	/// Presses or releases the pointer over the hovered object. A press hides the tooltip, sends
	/// OnPress(true) and selects the object; a release sends OnPress(false) to the pressed object,
	/// then OnClick if the pointer is still over it, and OnDoubleClick too when it is the second
	/// click on it within a quarter second. Stand-in API.
	/// </summary>
	public static void Press(bool pressed)
	{
		if (pressed)
		{
			HideTooltip();
			mPressed = hoveredObject;
			Notify(mPressed, "OnPress", true);
			selectedObject = mPressed;
			return;
		}

		GameObject go = mPressed;
		mPressed = null;
		if (go == null)
			return;

		Notify(go, "OnPress", false);
		if (go != hoveredObject)
			return;

		float time = Time.realtimeSinceStartup;
		Notify(go, "OnClick", null);
		if (go == mLastClicked && time - mLastClickTime < 0.25f)
		{
			Notify(go, "OnDoubleClick", null);
			mLastClicked = null;
		}
		else
		{
			mLastClicked = go;
			mLastClickTime = time;
		}
	}

	/// <summary>
	/// Hover, press and release over go at pos. Stand-in API.
	/// </summary>
	public static void Click(GameObject go, Vector2 pos)
	{
		Hover(go, pos);
		Press(true);
		Press(false);
	}

	/// <summary>
	/// Moves the pointer by delta and sends OnDrag(delta) to the pressed object (or, with nothing
	/// pressed, to the hovered one). Stand-in API.
	/// </summary>
	public static void Drag(Vector2 delta)
	{
		SetPosition(lastTouchPosition + delta);
		Notify(mPressed != null ? mPressed : hoveredObject, "OnDrag", delta);
	}

	static void SetPosition(Vector2 pos)
	{
		lastTouchPosition = pos;
		currentTouch.pos = pos;
	}

	/// <summary>
	/// The camera of the first UICamera that draws go's layer, else of the first UICamera.
	/// </summary>
	static Camera CameraFor(GameObject go)
	{
		Camera first = null;
		int mask = 1 << go.layer;

		foreach (UICamera uc in mList)
		{
			Camera cam = uc.GetComponent<Camera>();
			if (cam == null)
				continue;
			if ((cam.cullingMask & mask) != 0)
				return cam;
			if (first == null)
				first = cam;
		}
		return first != null ? first : currentCamera;
	}
}
