/*
 * Singleton that runs in edit mode and holds motor and horn tables, and turns a horn angle into a
 * motor position value. When the refresh flag is ticked, motors are sorted by id and renumbered 0
 * to n-1 in that order.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MotorDataHelper : SingletonBase<MotorDataHelper> {
	public bool refresh;
	public List<MotorData> motorData;
	public List<HornData> hornData;
	#region Unity API
	protected override void OnUpdate() {
		base.OnUpdate();
		if(refresh) {
			refresh = false;
			motorData.Sort((m1, m2) => { return m1.id.CompareTo(m2.id); });
			foreach(MotorData m in motorData) {
				m.id = motorData.IndexOf(m);
			}
		}
	}

	#endregion
	public int GetInitValue(string motorKey, string hornKey, float angle) {
		MotorData m = null;
		HornData h = null;
		foreach(HornData hd in hornData) {
			if(hd.key.Equals(hornKey)) {
				h = hd;
				break;
			}
		}
		foreach(MotorData md in motorData) {
			if(md.key.Equals(motorKey)) {
				m = md;
				break;
			}
		}
		if(h == null || m == null) {
			return -1;
		}
		// The offset is wrapped into -180..180; for example, initAngle 30 and angle 250 give -220,
		// which becomes 140.
		float offset = h.initAngle - angle;
		while(offset < -180) { offset += 360; }
		while(offset > 180) { offset -= 360; }
		// With defaults, 140 maps to (140 + 150) * (1024 / 300.0), about 989.87, which rounds to
		// 990.
		return m.GetPositonValue(offset);
	}

	public int GetCenterValue(string key) {
		MotorData m = FindMotorData(key);
		// Integer division gives 512 for the default range of 1024.
		return m.valueRange / 2;
	}

	public int GetRangeValue(string key) {
		MotorData m = FindMotorData(key);
		return m.valueRange;
	}

	private MotorData FindMotorData(string key) {
		if(string.IsNullOrEmpty(key)) {
			return null;
		}
		MotorData found = motorData.Find((MotorData m) => { return m.key.Equals(key); });
		return found;
	}
}

[Serializable]
public class MotorData {
	public int id;
	public string key = string.Empty;
	public float angleRange = 300;
	public int valueRange = 1024;
	/** 最小值*/
	public int minValue = 0;
	public int maxValue = 1023;

	/// <summary>
	/// Maps degrees -angleRange/2..+angleRange/2 onto 0..valueRange, using float division; with
	/// defaults, 0 gives 512 and -150 gives 0.
	/// </summary>
	public int GetPositonValue(float degree) {
		return Mathf.RoundToInt((degree + 0.5f * angleRange) * (valueRange / angleRange));
	}
}

[Serializable]
public class HornData {
	public float initAngle;
	public string key = string.Empty;
}
