using UnityEngine;

/// <summary>
/// Base of the value widgets stepped by +/- buttons and by the arrow keys (PoseValueController,
/// UIValueController). The widget on top of keyFocusedStack receives the arrow keys; GUIMainBase.OnKey
/// drops inactive entries and calls CheckPressArrowKey on the top one every frame.
/// </summary>
public class RNguiIncreaseDecrease : MonoBehaviour
{
	/// <summary>
	/// Shared by all value widgets, like UIItemsRootBase.keyFocusedStack for the lists.
	/// </summary>
	public static DontOverlapStack<RNguiIncreaseDecrease> keyFocusedStack = new DontOverlapStack<RNguiIncreaseDecrease>();

	public UICommonButton increaseButton;
	public UICommonButton decreaseButton;

	private UIInput _input;
	private bool _prevSelected;

	private float _increasePressingTime;
	private float _decreasePressingTime;

	/// <summary>
	/// True when the widget's text input had the focus in the previous frame. A click on a step
	/// button takes the focus away from the input in the same frame, so the click that ends typing
	/// does not also step the value.
	/// </summary>
	protected bool PrevSelected
	{
		get
		{
			return _prevSelected;
		}
	}

	/// <summary>
	/// Called from the subclass's Awake: finds the widget's text input and hooks the step buttons,
	/// which also make this widget the one the arrow keys act on.
	/// </summary>
	protected void Initialize()
	{
		_input = GetComponentInChildren<UIInput>();

		if (increaseButton != null)
		{
			increaseButton.onClick += () =>
			{
				keyFocusedStack.Current = this;
				Increase();
			};
		}
		if (decreaseButton != null)
		{
			decreaseButton.onClick += () =>
			{
				keyFocusedStack.Current = this;
				Decrease();
			};
		}
	}

	protected virtual void LateUpdate()
	{
		_prevSelected = _input != null && _input.selected;
	}

	/// <summary>
	/// Up and Right increase, Down and Left decrease. Holding a key repeats the step every 0.2
	/// seconds, as the lists do.
	/// </summary>
	public void CheckPressArrowKey()
	{
		bool increaseDown = Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.RightArrow);
		bool decreaseDown = Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftArrow);

		if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.RightArrow))
			_increasePressingTime += Time.deltaTime;
		else
			_increasePressingTime = 0f;

		if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.LeftArrow))
			_decreasePressingTime += Time.deltaTime;
		else
			_decreasePressingTime = 0f;

		if (increaseDown || _increasePressingTime > 0.2f)
		{
			_increasePressingTime = 0f;
			Increase();
		}
		if (decreaseDown || _decreasePressingTime > 0.2f)
		{
			_decreasePressingTime = 0f;
			Decrease();
		}
	}

	public virtual void Increase()
	{
	}

	public virtual void Decrease()
	{
	}
}
