/*
 * Integer stepper for a pose value that starts at 512. The increase and decrease buttons change it
 * by stepSize, or the user types a number. Button steps and submitted numbers raise OnChange and
 * refresh the label; setting Degree directly only refreshes the label.
 */
using UnityEngine;

public class PoseValueController : RNguiIncreaseDecrease {
	public System.Action<int> OnChange;
	public UINumericInput _numericInput;
	private int _degree = 512;
	public int stepSize = 1;
	public int Degree {
		get { return _degree; }
		set { 
			_degree = value;
			UpdateLabel();
		}
	}

	protected void Awake() {
		Initialize();
		// Text that does not parse as an int is ignored, and parsed values are not clamped.
		_numericInput.onSubmit = (string value) =>
		{
			int temp;
			if(int.TryParse(value, out temp)) {
				UpdateValue(temp);
			}
		};
	}

	public override void Increase() {
		// Steps are skipped while PrevSelected is true.
		if(PrevSelected) {
			return;
		}
		_AddValue(stepSize);
	}
	public override void Decrease() {
		if(PrevSelected) {
			return;
		}
		_AddValue(-stepSize);
	}
	private void _AddValue(int step) {
		_degree += step;
		if(OnChange != null) {
			OnChange(_degree);
		}
		UpdateLabel();
	}
	private void UpdateValue(int value) {
		_degree = value;
		if(OnChange != null) {
			OnChange(_degree);
		}
		UpdateLabel();
	}
	public void UpdateLabel() {
		// The input text is written only when the numeric input has a label.
		if(_numericInput.label != null) {
			_numericInput.text = _degree.ToString();
			_numericInput.defaultText = _numericInput.text;
		}
	}
}
