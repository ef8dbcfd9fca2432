/*
 * Extends the joint selectors with a weight label under each one and writes a weight group's
 * values into those labels by joint index.
 */
using static Motion2;
using System.Collections.Generic;
using UnityEngine;

public class UIJointWeightWindow : UIJointSelectWindow
{
	public GameObject jointWeightPrefab;
	public List<UILabel> weightLabelList;

	public override void Initialize(UIList3 jointList, Motion3DModel model)
	{
		base.Initialize(jointList, model);

		weightLabelList.Clear();

		for (int i = 0; i < model.JointCount; i++)
		{
			GameObject weightLabel = NGUITools.AddChild(selectorList[i].gameObject, jointWeightPrefab);
			// Places the label 20 units below its selector.
			weightLabel.transform.localPosition = new Vector3(0f, -20f, 0f);
			UILabel label = weightLabel.GetComponentInChildren<UILabel>();

			weightLabelList.Add(label);
		}
	}

	public override void RemoveAt(int idx)
	{
		// The label goes with its selector, so the labels stay in step with the joints.
		if (weightLabelList.Count > idx)
			weightLabelList.RemoveAt(idx);
		base.RemoveAt(idx);
	}

	public void Reset()
	{
		for (int i = 0; i < weightLabelList.Count; i++)
		{
			weightLabelList[i].text = "0";
		}
	}

	public void Set(WeightGroup weightGroup)
	{
		for (int i = 0; i < weightLabelList.Count; i++)
		{
			// Label i shows group entry i, so the group's order has to match the joint order used
			// in Initialize.
			weightLabelList[i].text = weightGroup[i].ToString();
		}
	}
}
