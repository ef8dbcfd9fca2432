/*
 * Serializable data for robot designs grouped into categories, and for motor designs grouped into
 * device categories. Each entry carries a key and a sortOrder. Each category's Sort orders its
 * list by sortOrder, then by key. Each lookup scans its list in order and returns the first match,
 * or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// key and sortOrder are what the Sort comparators in the categories order by.
/// </summary>
public abstract class OrderableData
{
	[SerializeField]
	public string key; 	// unique string
    [SerializeField]	
    public int sortOrder;	// UI를 위한 표시 순서
}

[Serializable]
public class MotionMotorDesign : OrderableData
{
    public string    uiName;
    public string    dgnKey; 	// unique string
    public GameObject       prefab;

    public int      resolution = 1024;
    public float    angleRange = 300f;
}

[Serializable]
public class MotionDesignCategory : OrderableData
{
    public bool                     disable;
    public string                   controllerKey;
    public Texture2D                texture;
    public Texture2D                texture2;
    public List<MotionRobotDesign> 	designList;

    public void Sort()
    {
        // Example: entries (2, "b"), (1, "z"), (2, "a") sort to (1, "z"), (2, "a"), (2, "b").
        // Under a tie, a null key on the first item throws.
        designList.Sort(delegate(MotionRobotDesign mrd1, MotionRobotDesign mrd2)
        {
            if (mrd1.sortOrder != mrd2.sortOrder)
            {
                return mrd1.sortOrder.CompareTo(mrd2.sortOrder);
            }
            else
            {
                return mrd1.key.CompareTo(mrd2.key);
            }
        });
    }

    /// <summary>
    /// Matches on key; a null designList throws.
    /// </summary>
    public MotionRobotDesign FindRobotDesign(string designName)
    {
        foreach (var robotDesign in designList)
        {
            if (robotDesign.key == designName)
            {
                return robotDesign;
            }
        }
        return null;
    }

    /// <summary>
    /// Compares by reference and returns this category's controllerKey only when the given design
    /// object is in its list, so a caller can tell which category owns a design.
    /// </summary>
    public string FindControllerName(MotionRobotDesign robotDesign)
    {
        foreach (var menuRobotDesign in designList)
        {
            if (menuRobotDesign == robotDesign)
            {
                return controllerKey;
            }
        }
        return null;
    }
}

[Serializable]
public class MotionDeviceCategory : OrderableData
{
    public bool disable;
    public float minimumVersion;
    public int   storageCount;
    public int   address;
    public List<MotionMotorDesign> deviceList;

    public void Sort()
    {
        deviceList.Sort(delegate(MotionMotorDesign mmd1, MotionMotorDesign mmd2)
        {
            if (mmd1.sortOrder != mmd2.sortOrder)
            {
                return mmd1.sortOrder.CompareTo(mmd2.sortOrder);
            }
            else
            {
                return mmd1.key.CompareTo(mmd2.key);
            }
        });
    }

    public MotionMotorDesign FindMotorDesign(string motorKey)
    {
        foreach (var motorDesign in deviceList)
        {
            if (motorDesign.key == motorKey)
            {
                return motorDesign;
            }
        }
        return null;
    }

    /// <summary>
    /// Same scan as FindMotorDesign, but matching dgnKey instead of key.
    /// </summary>
    public MotionMotorDesign FindMotorDesign2(string dgnKey)
    {
        foreach (var motorDesign in deviceList)
        {
            if (motorDesign.dgnKey == dgnKey)
            {
                return motorDesign;
            }
        }
        return null;
    }

    /// <summary>
    /// Maps a display name to its key; when display names repeat, the first one in list order wins.
    /// </summary>
    public string FindMotorKey(string motorUiName)
    {
        foreach (var motorDesign in deviceList)
        {
            if (motorDesign.uiName == motorUiName)
            {
                return motorDesign.key;
            }
        }
        return null;
    }
}

[Serializable]
public class MotionRobotDesign : OrderableData
{
    public GameObject prefab;
    public TextAsset[] examples;
}
