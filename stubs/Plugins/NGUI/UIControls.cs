// Stand-in for the NGUI 2 toolkit's input controls: UIInput, UISlider, UIScrollBar, UIPopupList,
// UICheckbox and UITooltip. Nothing is drawn; the controls keep their values and raise the
// callbacks the scripts hook (delegates, and the eventReceiver/functionName message a scene wires).
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate void OnSubmit(string inputString);

	/// <summary>
	/// The input selected or submitted last.
	/// </summary>
	public static UIInput current;

	public UILabel label;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	public OnSubmit onSubmit;

	[SerializeField] string mText = "";
	[SerializeField] string mDefaultText;

	/// <summary>
	/// The typed text. Typing is done by setting it.
	/// </summary>
	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			UpdateLabel();
		}
	}

	/// <summary>
	/// Shown by the label while the input is empty and not selected. Defaults to the text the
	/// label had before the input first wrote to it.
	/// </summary>
	public string defaultText
	{
		get { return mDefaultText ?? ""; }
		set
		{
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public bool selected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (value)
				UICamera.selectedObject = gameObject;
			else if (UICamera.selectedObject == gameObject)
				UICamera.selectedObject = null;
		}
	}

	/// <summary>
	/// Stand-in API: what pressing Return in the field does. Raises onSubmit and sends functionName
	/// with the text to eventReceiver, then deselects the field.
	/// </summary>
	public void Submit()
	{
		current = this;
		string submitted = mText;

		if (onSubmit != null)
			onSubmit(submitted);

		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, submitted, SendMessageOptions.DontRequireReceiver);

		selected = false;
	}

	void OnSelect(bool isSelected)
	{
		if (isSelected)
			current = this;
		UpdateLabel();
	}

	void UpdateLabel()
	{
		if (label == null)
			return;
		if (mDefaultText == null)
			mDefaultText = label.text;
		label.text = (string.IsNullOrEmpty(mText) && !selected) ? defaultText : mText;
	}
}

public class UISlider : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnValueChange(float val);

	public Direction direction = Direction.Horizontal;
	/// <summary>
	/// Size of the slider's full track in pixels.
	/// </summary>
	public Vector2 fullSize = new Vector2(100f, 20f);
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public OnValueChange onValueChange;
	/// <summary>
	/// While set, value changes raise no callback.
	/// </summary>
	public bool ignoreCallback;

	[SerializeField] float rawValue = 1f;

	/// <summary>
	/// 0..1; values outside are clamped. A change raises onValueChange and the eventReceiver
	/// message.
	/// </summary>
	public float sliderValue
	{
		get { return rawValue; }
		set { Set(value, false); }
	}

	/// <summary>
	/// Raises the callbacks for the current value even though it did not change.
	/// </summary>
	public void ForceUpdate()
	{
		Set(rawValue, true);
	}

	void Set(float value, bool force)
	{
		value = Mathf.Clamp01(value);
		bool changed = rawValue != value;
		rawValue = value;

		if ((changed || force) && !ignoreCallback)
		{
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);

			if (onValueChange != null)
				onValueChange(value);
		}
	}
}

public class UIScrollBar : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnScrollBarChange(UIScrollBar sb);

	public OnScrollBarChange onChange;

	[SerializeField] float mScroll = 0f;
	[SerializeField] float mSize = 1f;

	/// <summary>
	/// Position of the bar, 0..1; values outside are clamped. A change raises onChange.
	/// </summary>
	public float scrollValue
	{
		get { return mScroll; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mScroll != val)
			{
				mScroll = val;
				if (onChange != null)
					onChange(this);
			}
		}
	}

	/// <summary>
	/// Size of the bar as a fraction of the track, 0..1. A change raises onChange.
	/// </summary>
	public float barSize
	{
		set
		{
			float val = Mathf.Clamp01(value);
			if (mSize != val)
			{
				mSize = val;
				if (onChange != null)
					onChange(this);
			}
		}
	}
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();

	[SerializeField] string mSelectedItem;

	/// <summary>
	/// The chosen item.
	/// </summary>
	public string selection
	{
		get { return mSelectedItem; }
		set { mSelectedItem = value; }
	}
}

public class UICheckbox : MonoBehaviour
{
	public UISprite checkSprite;
	public bool isChecked = true;

	/// <summary>
	/// Re-applies the check mark's colour: opaque when checked, transparent when not.
	/// </summary>
	public void ForceUpdateColor()
	{
		if (checkSprite == null)
			return;
		Color c = checkSprite.color;
		c.a = isChecked ? 1f : 0f;
		checkSprite.color = c;
	}
}

public class UITooltip : MonoBehaviour
{
	static UITooltip mInstance;

	/// <summary>
	/// The label the tooltip text is shown in.
	/// </summary>
	public UILabel text;

	void Awake()
	{
		mInstance = this;
	}

	void OnDestroy()
	{
		if (mInstance == this)
			mInstance = null;
	}

	/// <summary>
	/// Shows the text for the hovered object go (at the mouse position, but nothing is drawn);
	/// empty text hides the tooltip.
	/// </summary>
	public static void ShowText(GameObject go, string text, Vector2 mousePos)
	{
		if (mInstance == null)
			return;

		if (mInstance.text != null)
			mInstance.text.text = text;
	}
}
