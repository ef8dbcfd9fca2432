/*
 * Floating editor for one joint's goal position, placed at a given transform. Awake points the
 * controller's OnChange at ChangeValue, so each controller edit writes the joint's GoalPosition
 * and then raises OnChange. Open and ChangeJoint pick the joint by index from the editor robot's
 * joints and load its goal into the controller. Close clears the joint and anchor; later edits
 * then change no joint but still raise OnChange.
 */
using System;
using UnityEngine;

public class PoseValueInputWindow : Window {
	public PoseValueController controller;

	private SkeletonJoint selectedJoint;
	public Action OnChange;
	private Transform point;
	
	protected override void Awake() {
		base.Awake();
		controller.OnChange = null;
		controller.OnChange = ChangeValue;
	}
	
	public override void Close () {
		selectedJoint = null;
		point = null;
		base.Close();
	}

	protected void _Open(int jointIndex) {
		// Set position
		if(point != null) {
			transform.position = point.position;
		}
		// Open
		base.Open();
		// Select node
		selectedJoint = (SingletonBase<GUIMainBase>.Instance as SkeletonEditorGUI).robot.joints[jointIndex];
		// Update UI value
		controller.Degree = selectedJoint.GoalPosition;
	}
	
	/// <summary>
	/// The anchor is stored first because _Open moves the window to it before opening.
	/// </summary>
	public void Open(int jointIndex, Transform t) {
		point = t;
		_Open(jointIndex);
	}
	
	public void ChangeJoint(int jointIndex) {
		// Set position
		if(point != null) {
			transform.position = point.position;
		}
		// Select node
		selectedJoint = (SingletonBase<GUIMainBase>.Instance as SkeletonEditorGUI).robot.joints[jointIndex];
		// Update UI value
		controller.Degree = selectedJoint.GoalPosition;
	}
	
	public void ChangeJoint(int jointIndex, Transform t) {
		point = t;
		ChangeJoint(jointIndex);
	}
	
	public void ChangeValue(int value) {
		if(selectedJoint != null) {
			selectedJoint.GoalPosition = value;
		}
		if(OnChange != null) { OnChange(); }
	}
	
	public void UpdateValue() {
		if(selectedJoint == null) { return; }
		controller.Degree = selectedJoint.GoalPosition;
	}

	public void ChangePosition() {
		// Set position
		if(IsOpened && point != null) {
			transform.position = point.position;
		}
	}
}
