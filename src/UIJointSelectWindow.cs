/*
 * Builds one clickable 3D selector per model joint, in joint order, and turns a click into picking
 * the matching row of a joint list. It can drop a selector by index, and it can copy enabled,
 * event and selection states from list items onto the selectors by ItemID.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIJointSelectWindow : UI3DWindow
{
	public GameObject jointSelectorPrefab;
	public List<UISelectButton> selectorList;

	/// <summary>
	/// 골라잡기 목록 초기화. Hierarchy Order 순서
	/// </summary>
	public virtual void Initialize(UIList3 jointList, Motion3DModel model)
	{
		Clear();
		selectorList.Clear();

		for (int i = 0; i < model.JointCount; i++)
		{
			GameObject go = NGUITools.AddChild(gameObject, jointSelectorPrefab);
			UI3DButton button = go.GetComponent<UI3DButton>();
			button.button.label.text = model.Joints[i].id2.ToString();
			button.transform3D = model.ControlTables[i].transform;

			UISelectButton sb = (UISelectButton)button.button;
			selectorList.Add(sb);

			sb.onSelect = state =>
			{
				// The index is looked up at click time, so it stays correct after RemoveAt shifts
				// the list.
				int index = selectorList.IndexOf(sb);

				if (jointList != null)
				{
					jointList.PickProcess(index);
				}
			};
		}
	}

	public virtual void RemoveAt(int idx)
	{
		if (selectorList.Count <= idx)
			return;

		Destroy(selectorList[idx].gameObject);
		selectorList.RemoveAt(idx);
	}

	public void CopyEvent(List<UIItemBase> items)
	{
		foreach (var item in items)
		{
			if (selectorList.Count <= item.ItemID)
				continue;

			selectorList[item.ItemID].IsEnabled = item.IsEnabled;
			selectorList[item.ItemID].EventState = item.EventState;
			selectorList[item.ItemID].SelectedState = item.SelectedState;
		}
	}
}
