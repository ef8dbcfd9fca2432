using System;
using UnityEngine;

/// <summary>
/// Numeric up/down control: a number input with +/- buttons and the arrow keys (through
/// RNguiIncreaseDecrease). The value itself lives in CtrlValue, which windows read, write and
/// watch.
/// </summary>
public class UIValueController : RNguiIncreaseDecrease
{
	/// <summary>
	/// The controlled value. Every assignment to Value remembers the old value in PrevValue, shows
	/// the new one and raises onChangeValue; a handler may assign Value again (for example to step
	/// over a value that is taken or out of its range), which runs the same way. The control sets no
	/// range of its own: the windows that own it check the values they accept.
	/// </summary>
	public class ValueController
	{
		private UIValueController _owner;
		private float _value;
		private float _prevValue;

		public Action<float> onChangeValue;

		public ValueController(UIValueController owner)
		{
			_owner = owner;
		}

		public float Value
		{
			get
			{
				return _value;
			}
			set
			{
				_prevValue = _value;
				_value = value;
				_owner.UpdateLabel();

				if (onChangeValue != null)
				{
					onChangeValue(_value);
				}
			}
		}

		public float PrevValue
		{
			get
			{
				return _prevValue;
			}
		}
	}

	public UINumericInput numericInput;
	public float stepSize = 1f;

	private ValueController _ctrlValue;

	public ValueController CtrlValue
	{
		get
		{
			if (_ctrlValue == null)
			{
				_ctrlValue = new ValueController(this);
			}
			return _ctrlValue;
		}
	}

	protected void Awake()
	{
		Initialize();

		if (numericInput != null)
		{
			// Typed text that is not a number leaves the value as it was and restores its text.
			numericInput.onSubmit = (string text) =>
			{
				float value;
				if (float.TryParse(text, out value))
				{
					CtrlValue.Value = value;
				}
				else
				{
					UpdateLabel();
				}
			};
		}
	}

	public override void Increase()
	{
		// Step buttons do nothing in the click that ends typing in the input.
		if (PrevSelected)
			return;

		CtrlValue.Value = CtrlValue.Value + stepSize;
	}

	public override void Decrease()
	{
		if (PrevSelected)
			return;

		CtrlValue.Value = CtrlValue.Value - stepSize;
	}

	public void UpdateLabel()
	{
		if (numericInput != null)
		{
			numericInput.text = CtrlValue.Value.ToString("0.###");
			numericInput.defaultText = numericInput.text;
		}
	}
}
