/*
 * A slider window whose value runs from 0 to SliderLength and is shown as a signed figure from
 * -100.0 to 100.0 around the slider's centre. Typed input is mapped back from that figure. The +/-
 * steps move the slider by value units and then refresh the pose window's angle assignment
 * display.
 */
using RPlus;
using UnityEngine;

public class UIAngleAdditionWindow : UISliderWindow
{
	public float[] originAngleList;
	public float[] weightList;

	private float _angle;

	public float Angle
	{
		get
		{
			return _angle;
		}
		set
		{
			_angle = value;
		}
	}
	public override float MinStep
	{
		get
		{
			return base.MinStep;
		}
		protected set
		{
			base.MinStep = value;

			// Centres the value: with MinStep -10 and MaxStep 10 already set, Value becomes 10 and
			// the slider 10/20 = 0.5, shown as 0.0.
			Value = -MinStep;
		}
	}
	public override float Value
	{
		get
		{
			return base.Value;
		}
		set
		{
			_value = value;
			slider.sliderValue = SliderLength == 0 ? 0.5f : _value / SliderLength;

			if (_numericInput != null)
			{
				string str = (200f * (slider.sliderValue - 0.5f)).ToString("0.0");
				_numericInput.text = str;
				_numericInput.defaultText = str;
				_valueLabel.text = str;
			}
		}
	}

	public override float OnSubmit(string input)
	{
		// 공백 삭제
		input = input.Replace(" ", string.Empty);

		bool isVoidInput = Input.GetKeyDown(KeyCode.Escape);
		bool isVoidText = string.IsNullOrEmpty(input);
		if (isVoidInput || isVoidText)
		{
			Value = Value;
		}
		else
		{
			float value = RPlus.Math.Calculator(input);

			// Inverse of the display mapping: typing 50 with SliderLength 20 gives (50/200 + 0.5)
			// * 20 = 15, which puts the slider at 0.75.
			Value = ((value / 200f) + 0.5f) * SliderLength;
		}

		return Value;
	}

	public override void Increase()
	{
		if (MotionGUI.IgnoredPageEvent)
			return;

		if (!slider.gameObject.activeInHierarchy)
			return;

		float sliderLength = SliderLength;

		if (sliderLength == 0f)
			return;

		_MountProcess(_stepSize);
	}

	public override void Decrease()
	{
		if (MotionGUI.IgnoredPageEvent)
			return;

		_MountProcess(-_stepSize);
	}

	private void _MountProcess(float value)
	{
		if (!slider.gameObject.activeInHierarchy)
			return;

		float sliderLength = SliderLength;

		if (sliderLength == 0f)
			return;

		slider.sliderValue += (1f / sliderLength * value);

		MotionGUI.poseWindow.angleAssignmentWindow.RefreshValue();
	}
}
