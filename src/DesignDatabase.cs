/*
 * Holds the device and design category lists set up in the inspector and answers lookups by
 * searching them in list order, returning the first hit. Setting sortNow orders both lists by
 * sortOrder and then key, then asks each category to sort itself, which also changes which match
 * the searches find first. Some lookups throw KeyNotFoundException on a miss, while others return
 * null or an empty string.
 */
using System.Collections.Generic;

using UnityEngine;

[ExecuteInEditMode]
public class DesignDatabase : SingletonBase<DesignDatabase>
{
	public bool sortNow;
	public List<MotionDeviceCategory> deviceCategoryList = new List<MotionDeviceCategory>();
	public List<MotionDesignCategory> designCategoryList = new List<MotionDesignCategory>();

	protected override void OnAwake()
	{
		base.OnAwake();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		// One-shot trigger, cleared before sorting so the sort runs once each time it is set.
		if (sortNow)
		{
			sortNow = false;
			_Sort();
		}
	}

	void _Sort()
	{
		// Lower sortOrder comes first and ties fall back to key order, so sortOrder 1 with key "a"
		// comes before sortOrder 1 with key "b", and both come after sortOrder 0.
		deviceCategoryList.Sort((mdc1, mdc2) =>
		{
			if (mdc1.sortOrder != mdc2.sortOrder)
				return mdc1.sortOrder.CompareTo(mdc2.sortOrder);
			return mdc1.key.CompareTo(mdc2.key);
		});
		designCategoryList.Sort((mdc1, mdc2) =>
		{
			if (mdc1.sortOrder != mdc2.sortOrder)
				return mdc1.sortOrder.CompareTo(mdc2.sortOrder);
			return mdc1.key.CompareTo(mdc2.key);
		});

		foreach (var dc in deviceCategoryList)
			dc.Sort();
		foreach (var dc in designCategoryList)
			dc.Sort();
	}

	public MotionMotorDesign FindMotorDesign(string motorKey)
	{
		foreach (MotionDeviceCategory item in deviceCategoryList)
		{
			MotionMotorDesign md = item.FindMotorDesign(motorKey);
			if (md != null)
			{
				return md;
			}
		}

		// Unlike FindRobotDesign and FindControllerName, a miss here throws instead of returning
		// null.
		throw new KeyNotFoundException("can not find motorKey : " + motorKey);
	}

	public MotionMotorDesign FindMotorDesign2(string dgnKey)
	{
		foreach (MotionDeviceCategory item in deviceCategoryList)
		{
			MotionMotorDesign md = item.FindMotorDesign2(dgnKey);
			if (md != null)
			{
				return md;
			}
		}
		throw new KeyNotFoundException("can not find dgnKey : " + dgnKey);
	}

	public string FindMotorDesignKey(string motorUiName)
	{
		foreach (MotionDeviceCategory item in deviceCategoryList)
		{
			string mdname = item.FindMotorKey(motorUiName);
			if (mdname != null)
			{
				return mdname;
			}
		}

		throw new KeyNotFoundException("can not find designKey : " + motorUiName);
	}

	public MotionRobotDesign FindRobotDesign(string designName)
	{
		foreach (var dc in designCategoryList)
		{
			var md = dc.FindRobotDesign(designName);
			if (md != null)
				return md;
		}
		return null;
	}

	public MotionDeviceCategory FindController(string controllerKey)
	{
		string cntrlKey = controllerKey.ToLower();

		// Exact case-insensitive matches are tried over the whole list before any prefix match, so
		// "ArmPro" picks a category keyed "armpro" over one keyed "Arm" even if "Arm" comes first.
		foreach (MotionDeviceCategory item in deviceCategoryList)
		{
			if (cntrlKey.Equals(item.key.ToLower()))
			{
				return item;
			}
		}

		foreach (MotionDeviceCategory item in deviceCategoryList)
		{
			if (cntrlKey.StartsWith(item.key.ToLower()))
			{
				return item;
			}
		}

		return null;
	}

	public string FindControllerName(MotionRobotDesign robotDesign)
	{
		foreach (MotionDesignCategory item in designCategoryList)
		{
			string cn = item.FindControllerName(robotDesign);
			if (cn != null)
			{
				return cn;
			}
		}

		return null;
	}

	public string FindMotorUiName(string controllerKey, string motorKey)
	{
		MotionDeviceCategory dc = null;
		foreach (MotionDeviceCategory item in deviceCategoryList)
		{
			// Case-sensitive key compare, unlike FindController.
			if (item.key == controllerKey)
			{
				dc = item;
				break;
			}
		}

		if (dc == null)
		{
			throw new KeyNotFoundException("can not find motorUiName : " + controllerKey);
		}

		MotionMotorDesign md = dc.FindMotorDesign(motorKey);
		if (md != null)
		{
			return md.uiName;
		}
		throw new KeyNotFoundException("can not find motorUiName : " + controllerKey + ":" + motorKey);
	}

	public string FindMotorUiName(string motorKey)
	{
		// Searches every category's devices directly and returns string.Empty instead of throwing
		// when motorKey is absent.
		foreach (var dc in deviceCategoryList)
		{
			foreach (var md in dc.deviceList)
			{
				if (md.key == motorKey)
				{
					return md.uiName;
				}
			}
		}

		return string.Empty;
	}
}
