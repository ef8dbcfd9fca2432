/*
 * Models a servo as a rotation about its local z axis, mapping integer positions to degrees
 * through angleRange over valueRange, and runs in the editor so that ticking refreshNow calls
 * Refresh.
 */
using UnityEngine;
using UnityEngine.Serialization;

[ ExecuteInEditMode ]
public class ServoController : CachedComponentBase {
		
	public float angleRange = 360f;
	public float maxSpeed = 60;
	
	public int valueRange = 1024;

	// Constantable
	public bool fixedBody = true;
	public int valueLength = 2;
	
	// Physical Geometricable
	public int maxValue = 1023;

	// Modifier(Genomable)
	public int centerValue = 512;
	public int minValue = 0;
	
	int _goalValue;
	[SerializeField]
	int _presentValue;
	
	public Transform hornPart;
	
	public int GoalValue{
		get{ return _goalValue; }
		set {
			if(_goalValue == value)
				return ;
			// The value is clamped to minValue..maxValue. For example, going from 512 to 768 with
			// 360 degrees over 1024 steps gives sub 90, which turns the servo -90 about z and,
			// when fixedBody is false, turns the parent +90 about the servo.
			_goalValue = Mathf.Clamp(value, minValue, maxValue);
			
			float sub = (_goalValue - _presentValue) * angleRange / valueRange;
			CachedTransform.Rotate(new Vector3(0, 0, -sub), Space.Self);
			
			if(!fixedBody)
				CachedTransform.parent.RotateAround(CachedTransform.position, CachedTransform.forward, sub);
			
			_presentValue = _goalValue;
		}
	}
	public int PresentValue{
		get{ return _presentValue; }
	}
	
	public bool refreshNow;
	void Update(){
		if(refreshNow){
			refreshNow = false;
			Refresh();
		}
	}
	
	public void Refresh(){
		float sub;
		if(hornPart == null)
			sub = - CachedTransform.localEulerAngles.z * valueRange / angleRange;
		else
			sub = - (CachedTransform.localEulerAngles.z + hornPart.localEulerAngles.z) * valueRange / angleRange;
		sub = Mathf.RoundToInt(sub);
		
		// This is the inverse of the setter: a z angle of 90 with no horn gives sub -256, so with
		// center 512 both present and goal become 256.
		_presentValue = centerValue + ((int)sub);
		_goalValue = _presentValue;
	}
}
