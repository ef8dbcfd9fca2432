/*
 * Edits weight groups: a list of named groups, each carrying a WeightGroup, and a joint table
 * whose rows hold a joint id and a weight. A weight's sign tracks its row's selection state:
 * positive is Selected1, negative is Selected2 and zero is deselected. Picking a group loads its
 * weights into the table, the weight labels and the 3D selectors. Picking joints binds the weight
 * slider, so moving it writes a signed weight into every picked row. Saving or creating a group
 * copies the table back into a group.
 */
using static Motion2;
using System.Collections.Generic;
using UnityEngine;

public class UIWeightGroupWindow : MotionWindowBase
{
	#region INSPECTOR

	public UIJointSelectWindow jointSelector;
	public UIJointWeightWindow jointWeightViewer;
	public UIList3 groupList;
	public UIList3 jointList;
	public UIWeightControlWindow weightControlWindow;

	[SerializeField]
	private UILabel _nameLabel;
	[SerializeField]
	private float _maxWeight = 10f;
	[SerializeField]
	private float _minWeight = -10f;

	#endregion

	#region GETTER

	public bool IgnorePickJointCallback { get; private set; }
	public bool IsNotPickedGroup
	{
		get
		{
			return groupList.PickedItems.Count == 0;
		}
	}
	public string NameInputText
	{
		get
		{
			return _nameLabel.text;
		}
		set
		{
			_nameLabel.text = value;
		}
	}
	public WeightGroup SelectedGroupData
	{
		get
		{
			// Needs at least one picked group, because _SelectedGroup reads PickedItems[0].
			return _SelectedGroup.GetData<WeightGroup>(1);
		}
	}
	protected UIItemBase _SelectedGroup
	{
		get
		{
			return groupList.PickedItems[0];
		}
	}

	#endregion

	#region UNITY FUNCTION

	protected override void Start()
	{
		base.Start();

		// Gives the weight slider a range of _minWeight.._maxWeight, which is -10..10 by default.
		weightControlWindow.SetBoundary(_maxWeight, _minWeight);
	}

	#endregion

	#region BILLBOARD

	public void LoadBilboardWeightViewer(Motion3DModel model)
	{
		jointWeightViewer.Open();
		jointWeightViewer.Clear();
		// Uses the jointList field, while the selector loader below takes the list as a parameter.
		jointWeightViewer.Initialize(jointList, model);
		jointWeightViewer.Close();
	}

	public void LoadBilboardJointSelector(Motion3DModel model, UIList3 jointList)
	{
		jointSelector.Open();
		jointSelector.Clear();
		jointSelector.Initialize(jointList, model);
		jointSelector.Close();
	}

	#endregion

	#region LIST

	public void LoadGroupList(List<WeightGroup> weightGroupList)
	{
		groupList.Clear();

		for (int i = 0; i < weightGroupList.Count; i++)
		{
			DataListItem data = new DataListItem(2);
			data.attributes[0] = weightGroupList[i].name;
			data.attributes[1] = weightGroupList[i];

			groupList.AddItem();
			groupList.Bind(i, data);
		}

		groupList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	public void LoadWeightTable(int[] ids)
	{
		jointList.Clear();
		for (int row = 0; row < ids.Length; row++)
		{
			DataListItem data = new DataListItem(2);
			data.attributes[0] = ids[row];
			// New rows start at weight 0, which means deselected.
			data.attributes[1] = 0f;

			jointList.AddItem();
			jointList.Bind(row, data);
		}
		jointList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	#endregion

	#region EVENT

	public void RegisterOnOpenCloseGroupEditor()
	{
		onClose += jointList.ResetPickedItems;
	}

	public void RegisterOnPickGroup(UIList3 jointList)
	{
		// Inside this handler, jointList is the parameter, not the field of the same name.
		groupList.onPick += item =>
		{
			if (groupList.PickedItems.Count == 0)
				return;

			jointWeightViewer.Set(_SelectedGroup.GetData<WeightGroup>(1));
			jointWeightViewer.Open();

			// Raised while the table is re-picked from the saved weights and lowered once that
			// sync is done.
			IgnorePickJointCallback = true;

			var data = _SelectedGroup.GetData<WeightGroup>(1);
			int sum = 0;
			for (int i = 0; i < data.Count; i++)
			{
				if (data[i] > 0)
				{
					jointList.ForcePick(i, SelectedState.Selected1);
					sum++;
				}
				else if (data[i] < 0)
				{
					jointList.ForcePick(i, SelectedState.Selected2);
					sum++;
				}
				else
				{
					jointList.ForcePick(i, SelectedState.Deselected);
				}
			}

			// Example: weights [3, 0, -2] pick row 0 as Selected1 and row 2 as Selected2, so sum
			// is 2 and the pose window switches to angle mode.
			if (sum >= 2)
			{
				MotionGUI.poseWindow.SwitchPositioningMode(PositioningMode.Angle);
			}

			jointSelector.CopyEvent(jointList.items);

			if (jointList.PickedItems.Count > 0)
			{
				MotionGUI.poseWindow.InitializeAdditionMode();
			}

			IgnorePickJointCallback = false;

			UIItemsRootBase.KeyFocus(jointList);
			jointList.AutoScroll();
		};
	}

	public void RegisterOnPickGroupJoint()
	{
		jointList.onPick += item =>
		{
			jointWeightViewer.CopyEvent(jointList.items);

			var selectedItem = jointList.PickedItem;

			if (jointList.PickedItem == null)
			{
				weightControlWindow.Value = 0f;
				return;
			}

			// The handler list is cleared before the new handler is added, so each pick leaves
			// exactly one handler and none from an earlier pick.
			weightControlWindow.slider.onValueChange = null;
			weightControlWindow.Value = jointList.PickedItem.GetData<float>(1);
			weightControlWindow.slider.onValueChange += sliderValue =>
			{
				// With the default -10..10 range, a slider value of 0.75 gives (0.75 - 0.5) * 20 =
				// 5.0, rounded to one decimal.
				float weight = (float)System.Math.Round(_ConvertToWeight(sliderValue), 1);

				for (int i = 0, iend = jointList.PickedItems.Count; i < iend; i++)
				{
					var pickedItem = jointList.PickedItems[i];

					// Selected1 rows store the weight as it is; any other picked state stores it
					// negated, which keeps the sign rule.
					float reverse = pickedItem.SelectedState == SelectedState.Selected1 ? 1f : -1f;
					pickedItem.SetData(1, weight * reverse);
					jointWeightViewer.weightLabelList[pickedItem.ItemID].text = pickedItem.GetData(1).ToString();
				}
				weightControlWindow.Value = weight;
			};

			float value = selectedItem.GetData<float>(1);
			// Inverse of _ConvertToWeight: a weight of -4 in -10..10 gives -4/20 + 0.5 = 0.3.
			weightControlWindow.slider.sliderValue = (value / (_maxWeight - _minWeight)) + 0.5f;

			// The last entry in PickedItems decides the camera depth mode through its joint id.
			int modelId = jointList.PickedItems[jointList.PickedItems.Count- 1].GetData<int>(0);
			if (MotionGUI.modelController.MainModel.IsRemovableID(modelId))
			{
				MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Orthographic_Perspective);
			}
			else
			{
				MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Perspective_Orthographic);
			}
		};
	}

	#endregion

	#region FUNCTION

	public void NewGroup()
	{
		// Takes each row's weight column, in row order, as the new group's values.
		float[] columns = jointList.GetColumns<float>(1);

		WeightGroup group = new WeightGroup(_nameLabel.text, columns);

		DataListItem data = new DataListItem(2);
		data.attributes[0] = _nameLabel.text;
		data.attributes[1] = group;

		groupList.AddItem();
		groupList.Bind(groupList.ItemCount - 1, data);
		groupList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);

		groupList.PickLastItem(SelectedState.Selected1);
	}

	public void DeleteGroup()
	{
		groupList.Delete();
		// After the delete, the last remaining group becomes picked.
		groupList.PickLastItem(SelectedState.Selected1);
	}

	public void ReadyWeightTable()
	{
		jointWeightViewer.Reset();
		NameInputText = "group1";

		jointList.ResetPickedItems();
		for (int row = 0; row < jointList.ItemCount; row++)
		{
			var selectedState = MotionGUI.poseWindow.jointList.items[row].SelectedState;

			// Seeds each weight from the pose window's joint selection at the same row: deselected
			// gives 0, Selected1 gives 1 and any other state gives -1.
			float reverse = selectedState == SelectedState.Deselected ? 0f : selectedState == SelectedState.Selected1 ? 1f : -1f;
			jointList.items[row].SetData(1, reverse);
			jointList.ForcePick(row, selectedState);
		}
	}

	public void LoadWeightTable()
	{
		WeightGroup selectedData = SelectedGroupData;
		jointWeightViewer.Set(selectedData);
		NameInputText = selectedData.name;

		jointList.ResetPickedItems();
		for (int row = 0; row < jointList.ItemCount; row++)
		{
			float value = selectedData[row];
			// Rebuilds the selection state from the weight's sign, the reverse of the sign rule.
			SelectedState selectedState = value > 0f ? SelectedState.Selected1 : value < 0f ? SelectedState.Selected2 : SelectedState.Deselected;
			jointList.items[row].SetData(1, value);
			jointList.ForcePick(row, selectedState);
		}
	}

	public void SaveWeightTable()
	{
		var selectedItem = _SelectedGroup;
		WeightGroup selectedData = SelectedGroupData;
		for (int row = 0; row < jointList.ItemCount; row++)
			selectedData[row] = jointList.items[row].GetData<float>(1);
		groupList.Pick(selectedItem.ItemID, SelectedState.Selected1);
		selectedData.name = _nameLabel.text;
		// The name is written to both the WeightGroup and the list item's first attribute, which
		// is what the group list shows.
		selectedItem.SetData(0, selectedData.name);
	}

	public void ResetGroupMode()
	{
		if (jointWeightViewer.IsOpened)
		{
			jointWeightViewer.Close();
		}

		groupList.ResetPickedItems();
	}

	public void RepickGroup()
	{
		if (IsNotPickedGroup)
			return;

		// Picks the first picked group again with its current state; nothing happens when no group
		// is picked.
		groupList.Pick(groupList.PickedItems[0], groupList.PickedItems[0].SelectedState);
	}

	public void OpenWeightViewer()
	{
		Debug.Log("OpenWeightViewer");

		// Swaps the weight viewer and the joint selector so only one of them is open.
		jointSelector.Close();
		jointWeightViewer.Open();
	}

	public void CloseWeightViewer()
	{
		Debug.Log("CloseWeightViewer");

		jointWeightViewer.Close();
		jointSelector.Open();
	}

	#endregion

	#region PRIVATE

	private float _ConvertToWeight(float sliderValue)
	{
		return (sliderValue - 0.5f) * (_maxWeight - _minWeight);
	}

	#endregion
}
