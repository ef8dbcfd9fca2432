using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Lets the user pick skins and link them to the robot body or a joint; billboard index 0 is the
/// robot and index n is joints[n - 1].
/// </summary>
public class SkinningWindow : SkeletonBilboardWindowBase {
	/// <summary>
	/// Window that show skins
	/// </summary>
	public PartListWindow partListWindow;
	/// <summary>
	/// Window that show joints
	/// </summary>
	public JointListWindow jointListWindow;
	
	protected int _currentButtonIndex = -1;
	/// <summary>
	/// Unlike the current index, the previous index is kept after deselection so the part list can
	/// still show the last picked node.
	/// </summary>
	protected int _prevButtonIndex = -1;
	
	/// <summary>
	/// Gets the picked skins.
	/// </summary>
	/// <value>
	/// The picked skins.
	/// </value>
	public List<SkeletonSkin> PickedSkins { get; private set; }
	
	protected override void Awake() {
		base.Awake();

		PickedSkins = new List<SkeletonSkin>();
		// add callback
		SkinSelector selector = GetComponent<SkinSelector>();
		selector.onSelected = (selected) => {
			partListWindow.UpdatePickedList(selected.ToArray());
		};
	}
	
	/// <summary>
	/// Loads the UI.
	/// </summary>
	public override void LoadUI() {
		base.LoadUI();
		partListWindow.LoadUI();
		jointListWindow.LoadUI();
	}
	
	protected override void _RegisterUIEvent() {
		partListWindow.RegisterUIEvent();
		jointListWindow.RegisterUIEvent();
	}
	
	/// <summary>
	/// Refreshs the user interface.
	/// </summary>
	public override void RefreshUI() {
		jointListWindow.LoadUI();
	}
	
	protected override void _RegisterBillboardEvent() {
		foreach(UI3DButton button in _bilboardButtons) {
			UI3DButton button3D = button;
			UISelectButton innerButton = button.button as UISelectButton;
			innerButton.onSelect = (SelectedState state) => {
				// When user select a node,
				// Join list item should be deleted and user should be able to reload parts
				partListWindow.totalPartList.ResetPickedItems();
				partListWindow.remainedPartList.ResetPickedItems();
				// Clear selected skins
				_ResetPickedSkins();
				// Determine which node was picked
				int selectedIdx = _bilboardButtons.IndexOf(button3D);
				// Billboard 0 stands for the robot body; the rest are offset by one into joints.
				SkeletonNode node = ((selectedIdx == 0) ? (SkeletonNode)SkeletonGUI.robot : SkeletonGUI.robot.joints[selectedIdx - 1]);
				// Any selected state selects the node; only Deselected clears it without choosing
				// another.
				if(state != SelectedState.Deselected) {
					// Deselect node
					_DeselectNode();
					// Close joint list window
					jointListWindow.Close();
					// Select node
					node.Select();
					// Save current button index
					_currentButtonIndex = selectedIdx;
					// Save previous node for getting previous parts
					_prevButtonIndex = selectedIdx;
					// Load part list
					partListWindow.ReloadPickedNode();
				}else{
					// Deselect node
					_DeselectNode();
				}
			};
		}
	}
		
	/// <summary>
	/// Open this instance.
	/// </summary>
	public override void Open() {
		base.Open();
		SkeletonGUI.subTitle.text = "Skinning";
	}
	
	/// <summary>
	/// Close this instance.
	/// </summary>
	public override void Close() {
		// Clear selected skins
		_ResetPickedSkins();
		_DeselectNode();
		base.Close();
	}
	
	/// <summary>
	/// Confirms the link.
	/// </summary>
	public void ConfirmLink() {
		UIItemBase item = jointListWindow.jointList.PickedItem;
		if(item == null) { return; }		
		int picked_idx = jointListWindow.jointList.PickedItem.ItemIndex;
		// The joint type value is offset by one to match AttachType, so choice 0 maps to
		// AttachType value 1.
		AttachType attachType = (AttachType)(jointListWindow.jointTypeWindow.GetValue() + 1);
		// invalid index
		if(picked_idx < 0 || picked_idx > SkeletonGUI.robot.joints.Count) {
			return;
		}
		// Absolute attachment is only allowed on the robot body, index 0.
		if(attachType == AttachType.Absolute && picked_idx != 0) { return; }
		// linked!
		_LinkSkins(picked_idx, attachType);
		// update UI
		UISelectButton innerButton = _bilboardButtons[picked_idx].button as UISelectButton;
		innerButton.SelectedState = SelectedState.Selected1;
		// Setting the state does not fire onSelect, so it is called by hand to select the node and
		// reload its parts.
		innerButton.onSelect(SelectedState.Selected1);
		partListWindow.ReloadPickedNode();
	}
	
	/// <summary>
	/// Selects the skin objects and refreshes PickedSkins and each skin's state.
	/// </summary>
	/// <param name='skinObjects'>
	/// Array of SkeletonSkin
	/// </param>
	public void SelectSkinObjects(params SkeletonSkin[] skinObjects) {
		// clear
		_ResetPickedSkins();
		// Deselect node
		_DeselectNode();
		// set
		_SetPickedSkins(skinObjects);
		// open or close joint list window?
		if(PickedSkins.Count > 0) {
			jointListWindow.Open();
		}else{
			jointListWindow.Close();
		}
	}
	
	private void _ResetPickedSkins() {
		foreach(SkeletonSkin savedObject in PickedSkins) {
			savedObject.IsSelect = false;
		}
		PickedSkins.Clear();
	}
	
	private void _SetPickedSkins(SkeletonSkin[] skinObjects) {
		if(skinObjects == null) { return; }
		foreach(SkeletonSkin obj in skinObjects) {
			// pass if this object is horn
			if(obj == null || obj.isHorn) { continue; }
			// add object?
			if(!PickedSkins.Contains(obj)) {
				obj.IsSelect = true;
				PickedSkins.Add(obj);
			}
		}
	}
	
	/// <summary>
	/// Each skin is detached from its old parent before being added to the new one, so it never has
	/// two parents.
	/// </summary>
	private void _LinkSkins(int parentNodeIndex, AttachType type) {
		SkeletonNode parentNode = ((parentNodeIndex == 0) ? (SkeletonNode)SkeletonGUI.robot : SkeletonGUI.robot.joints[parentNodeIndex - 1]);
		foreach(SkeletonSkin obj in PickedSkins) {
			// Remove relation
			if(obj.Parent != null) {
				obj.Parent.RemoveSkin(obj);
			}
			// Link them!
			obj.ParentType = (type == AttachType.Absolute ? AttachType.Default : type);
			parentNode.AddSkin(obj);
			obj.MoveSkin();
		}
	}
	
	private void _DeselectNode() {
		// The bounds check keeps -1 and stale indexes from touching a billboard.
		if(_currentButtonIndex > -1 && _currentButtonIndex < _bilboardButtons.Count) {
			_bilboardButtons[_currentButtonIndex].button.SelectedState = SelectedState.Deselected;
			SkeletonNode node = GetNode(_currentButtonIndex);
			node.Cancel();
			_currentButtonIndex = -1;
		}
	}
	
	/// <summary>
	/// Gets the node.
	/// </summary>
	/// <returns>
	/// The node at idx
	/// </returns>
	/// <param name='idx'>
	/// The node index.
	/// </param>
	/// <remarks>
	/// This function is added for getting node from outside script such as part list window.
	/// </remarks>
	public SkeletonNode GetNode(int idx) {
		// Any index of 0 or less, including -1, returns the robot.
		SkeletonNode node = ((idx > 0) ? (SkeletonNode)SkeletonGUI.robot.joints[idx-1] : (SkeletonNode)SkeletonGUI.robot);
		return node;
	}
		
	/// <summary>
	/// Gets the previous node.
	/// </summary>
	/// <returns>
	/// The previous node.
	/// </returns>
	public SkeletonNode GetPreviousNode() {
		return GetNode(_prevButtonIndex);
	}
	
	/// <summary>
	/// Reset skinning window and makes next join to root robot part.
	/// </summary>
	public void Reset() {
		_currentButtonIndex = -1;
		_prevButtonIndex = -1;
	}
}
