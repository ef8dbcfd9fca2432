/*
 * A slider window holding a value clamped to MinStep..MaxStep and mirrored to the slider position,
 * the numeric input and the labels. Buttons step the slider by a fraction of its length. While a
 * button is held, Update repeats the step once the press time passes _pressSpeed. Typed input is
 * evaluated by RPlus.Math.Calculator and written through Value, whose setter derived windows
 * override.
 */
using UnityEngine;

public class UISliderWindow : MotionWindowBase
{
	#region INSPECTOR

	public UISlider slider;
	[SerializeField]
	protected UINumericInput _numericInput;
	[SerializeField]
	protected UILabel _valueLabel;
	[SerializeField]
	protected UILabel _maxLabel;
	[SerializeField]
	protected UILabel _minLabel;

	[SerializeField]
	protected int      _stepCount     = 5;
	[SerializeField]
	protected float    _pressSpeed    = 0.1f;

	#endregion

	#region FIELD

	protected float _minStep;
	protected float _maxStep;

	protected float _value;      // 실제 값

	protected float _accumulcatedTime;

	protected bool _increaseButtonPressed; // + 버튼 감지
	protected bool _decreaseButtonPressed; // - 버튼 감지

	protected float _stepSize = 1f;

	#endregion

	#region GETTERS

	public bool IsSelected
	{
		get
		{
			return _numericInput != null ? _numericInput.selected : false;
		}
	}

	public float SliderLength
	{
		get
		{
			return MaxStep - MinStep;
		}
	}
	public virtual float MinStep
	{
		get
		{
			return _minStep;
		}
		protected set
		{
			_minStep = value;

			if (_minLabel != null)
			{
				_minLabel.text = _minStep.ToString("0.0");
			}
		}
	}
	public virtual float MaxStep
	{
		get
		{
			return _maxStep;
		}
		protected set
		{
			_maxStep = value;

			if (_maxLabel != null)
			{
				_maxLabel.text = _maxStep.ToString("0.0");
			}
		}
	}

	public virtual float Value
	{
		get
		{
			return _value;
		}
		set
		{
			if (value > MaxStep)
			{
				value = MaxStep;
			}
			else if (value < MinStep)
			{
				value = MinStep;
			}

			_value = value;

			// Maps MinStep..MaxStep onto 0..1, e.g. 5 in -10..10 -> (5+10)/20 = 0.75.
			slider.sliderValue = SliderLength == 0 ? 0.5f : (_value - MinStep) / SliderLength;

			string str = _value.ToString("0.0");

			_numericInput.text = str;
			_numericInput.defaultText = str;
			_valueLabel.text = str;
		}
	}

	#endregion

	#region UNITY FUNCTIONS

	protected override void Update()
	{
		base.Update();

		if (_increaseButtonPressed)
		{
			_accumulcatedTime += Time.deltaTime;

			// The timer is not reset after a repeat, so once it passes _pressSpeed the step runs
			// every frame until the button is released. Both buttons share this one timer.
			if (_accumulcatedTime > _pressSpeed)
			{
				Increase();
			}
		}

		if (_decreaseButtonPressed)
		{
			_accumulcatedTime += Time.deltaTime;

			if (_accumulcatedTime > _pressSpeed)
			{
				Decrease();
			}
		}
	}

	#endregion

	#region EVENT

	public override void Open()
	{
		base.Open();

		// Clears the held-button flags and the timer so a newly opened window starts with no
		// repeat running.
		_accumulcatedTime = 0f;
		_increaseButtonPressed = false;
		_decreaseButtonPressed = false;
	}

	public void PressIncreaseButton()
	{
		// One step happens at once on press; later repeats wait for Update.
		Increase();
		_increaseButtonPressed = true;
	}

	public void ReleaseIncreaseButton()
	{
		_increaseButtonPressed = false;
		_accumulcatedTime = 0f;
	}

	public void PressDecreaseButton()
	{
		Decrease();
		_decreaseButtonPressed = true;
	}

	public void ReleaseDecreaseButton()
	{
		_decreaseButtonPressed = false;
		_accumulcatedTime = 0f;
	}

	#endregion

	#region FUNCTION

	public void SetBoundary(float maxStep, float minStep)
	{
		// MaxStep is set first, so a MinStep override already sees the final SliderLength.
		MaxStep = maxStep;
		MinStep = minStep;
	}

	public void SetStepCount(int stepCount)
	{
		_stepCount = stepCount;
	}

	public void SetStepSize(float size)
	{
		// Maps size to a power of ten: 0 gives 0.1, 0.5 gives 1 and 1 gives 10.
		_stepSize = Mathf.Pow(10f, (size * 2) - 1);
	}

	public void SetMax()
	{
		slider.sliderValue = 1f;
	}

	public void SetCenter()
	{
		slider.sliderValue = 0.5f;
	}

	public void SetMin()
	{
		slider.sliderValue = 0f;
	}

	public virtual void Increase()
	{
		// Moves the slider by _stepSize / _stepCount of its length: with 5 steps and a step size
		// of 1, that is 0.2.
		slider.sliderValue += (1f / _stepCount * _stepSize);
	}

	public virtual void Decrease()
	{
		slider.sliderValue -= (1f / _stepCount * _stepSize);
	}

	public virtual float OnSubmit(string input)
	{
		// 공백 삭제
		input = input.Replace(" ", string.Empty);

		bool isVoidInput = Input.GetKeyDown(KeyCode.Escape);
		bool isVoidText = string.IsNullOrEmpty(input);
		if (isVoidInput || isVoidText)
		{
			// Escape or blank input reassigns the current value, which rewrites the input text
			// back to that value.
			Value = Value;
		}
		else
		{
			float value = RPlus.Math.Calculator(input);
			Value = value;
		}

		return Value;
	}

	#endregion
}
