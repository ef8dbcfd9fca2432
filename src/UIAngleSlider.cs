using System;
using UnityEngine;

/// <summary>
/// Angle slider with a number input. The slider spans -HalfMaxDegree..HalfMaxDegree with 0 at its
/// centre; moving it, typing an angle or setting Degree raises onChangeAngle with the angle in
/// degrees, unless ignoreChangeCallback is set.
/// </summary>
public class UIAngleSlider : MonoBehaviour
{
	public UISlider slider;
	public UINumericInput numericInput;

	public bool ignoreChangeCallback;
	public Action<float> onChangeAngle;

	private float _degree;
	private float _halfMaxDegree = 180f;

	/// <summary>
	/// True while the number input has the focus.
	/// </summary>
	public bool Selected
	{
		get
		{
			return numericInput != null ? numericInput.selected : false;
		}
	}

	/// <summary>
	/// Changing the range keeps the angle and moves the slider to it.
	/// </summary>
	public float HalfMaxDegree
	{
		get
		{
			return _halfMaxDegree;
		}
		set
		{
			_halfMaxDegree = value;
			_MoveSlider();
		}
	}

	/// <summary>
	/// The angle is kept within the slider's range. The label is refreshed by UpdateLabel.
	/// </summary>
	public float Degree
	{
		get
		{
			return _degree;
		}
		set
		{
			_degree = Mathf.Clamp(value, -_halfMaxDegree, _halfMaxDegree);
			_MoveSlider();
			_RaiseChangeAngle();
		}
	}

	protected void Awake()
	{
		if (slider != null)
		{
			slider.onValueChange += _OnChangeSlider;
		}

		if (numericInput != null)
		{
			// The typed text may be arithmetic, as in the other value inputs.
			numericInput.onSubmit = (string text) =>
			{
				text = text.Replace(" ", string.Empty);
				if (string.IsNullOrEmpty(text) == false)
				{
					Degree = RPlus.Math.Calculator(text);
				}
				UpdateLabel();
			};
		}
	}

	public void UpdateLabel()
	{
		if (numericInput != null)
		{
			numericInput.text = _degree.ToString("0.0");
			numericInput.defaultText = numericInput.text;
		}
	}

	private void _OnChangeSlider(float sliderValue)
	{
		_degree = (sliderValue - 0.5f) * 2f * _halfMaxDegree;
		UpdateLabel();
		_RaiseChangeAngle();
	}

	/// <summary>
	/// Moves the slider without taking the move back as a user change.
	/// </summary>
	private void _MoveSlider()
	{
		if (slider == null)
			return;

		bool ignoreCallback = slider.ignoreCallback;
		slider.ignoreCallback = true;
		slider.sliderValue = _halfMaxDegree == 0f ? 0.5f : (_degree / (2f * _halfMaxDegree)) + 0.5f;
		slider.ignoreCallback = ignoreCallback;
	}

	private void _RaiseChangeAngle()
	{
		if (ignoreChangeCallback == false && onChangeAngle != null)
		{
			onChangeAngle(_degree);
		}
	}
}
