using System;
using System.Collections.Generic;
using UnityEngine;

public class PartListWindow : SkeletonWindowBase {
	/// <summary>
	/// List of parts attached to the current selected object
	/// </summary>
	public UIList3 totalPartList;
	/// <summary>
	/// List of left parts
	/// </summary>
	public UIList3 remainedPartList;
	/// <summary>
	/// Window of total part
	/// </summary>
	public Window totalPartWindow;
	/// <summary>
	/// Window of remained part
	/// </summary>
	public Window remainedPartWindow;
	/// <summary>
	/// Toggle button between totalPartWindow and remainedPartWindow
	/// </summary>
	public UIToggleButton filterButton;
	/// <summary>
	/// Texture instead of empty item
	/// </summary>
	public Texture2D emptyImage;
	
	public override void Open() {
		base.Open();
		// Reassigning the current value looks like a no-op but is relied on to re-run onCheck, so
		// the right list window opens and picks are cleared each time the window opens.
		filterButton.IsChecked = filterButton.IsChecked;
	}
	
	/// <summary>
	/// Load all UI.
	/// </summary>
	public void LoadUI() {
		SkeletonSkin[] skins = SkeletonGUI.robot.GetComponentsInChildren<SkeletonSkin>();
		// Sorted by object name so the full part list keeps a stable order between loads.
		Array.Sort(skins, (s1, s2) => s1.name.CompareTo(s2.name));
		_LoadList(skins, totalPartList);
		ReloadPickedNode();
	}
	
	/// <summary>
	/// Calls when the picked node changes or update
	/// </summary>
	public void ReloadPickedNode() {
		SkeletonNode node = SkeletonGUI.skinningWindow.GetPreviousNode();
		// Lists only the skins of the last picked node; with no node picked the index is -1, which
		// GetNode maps to the robot itself.
		_LoadList(node.skins.ToArray(), remainedPartList);
	}
	
	protected void _LoadList(SkeletonSkin[] skins, UIList3 partList) {
		if(!Application.isPlaying) { return; }
		// Clear Part List
		partList.Clear();
		if(skins != null && skins.Length != 0) {
			foreach(SkeletonSkin child in skins) {
				BaseComponent skinnedObject = child.GetComponent<BaseComponent>();
				// Horn skins and objects without a BaseComponent are never listed, so they cannot
				// be picked or linked.
				if(child.isHorn || skinnedObject == null) { continue; }
				Texture2D image = null;
				if(skinnedObject is Part) {
					image = (skinnedObject as Part).image;
				}else if(skinnedObject is Fixer) {
					image = (skinnedObject as Fixer).image;
				}else if(skinnedObject is Cable) {
					image = (skinnedObject as Cable).image;
				}
				// Add an item
				DataListItem data = new DataListItem(3);
				data.attributes[0] = image;
				data.attributes[1] = skinnedObject.name;
				data.attributes[2] = child;
				UIItemBase item = partList.AddItem();
				// The new item is always the last one, so ItemCount - 1 is its index.
				partList.Bind(partList.ItemCount - 1, data);
				// If the skins are selected from screen, it should be selected and mark at the part list
				if(child.IsSelect) {
					item.SelectedState = SelectedState.Selected1;
				}
			}
		}
		// If the item count is 0, insert a item that indicates empty
		if(partList.ItemCount == 0) {
			DataListItem temporaryItem = new DataListItem(3);
			temporaryItem.attributes[0] = emptyImage;
			temporaryItem.attributes[1] = "No parts to link";
			temporaryItem.attributes[2] = null;
			partList.AddItem();
			partList.Bind(0, temporaryItem);
		}
		// Update Items
		partList.UpdateItems(0);
	}
	
	/// <summary>
	/// Updates the mark of picked skin in list
	/// </summary>
	/// <param name='skins'>
	/// Skins.
	/// </param>
	public void UpdatePickedList(params SkeletonSkin[] skins) {
		// Selecting the skins first clears and sets PickedSkins, then both lists are re-marked to
		// match.
		SkeletonGUI.skinningWindow.SelectSkinObjects(skins);
		totalPartList.ResetPickedItems();
		// A null array only clears the marks; nothing is force-picked and the list does not
		// auto-scroll.
		if(skins != null) {
			foreach(UIItemBase item in totalPartList.items) {
				SkeletonSkin skin = item.GetData<SkeletonSkin>(2);
				if(Array.IndexOf(skins, skin) > -1) {
					totalPartList.ForcePick(item, SelectedState.Selected1);
				}
			}
			totalPartList.AutoScroll();
		}
		remainedPartList.ResetPickedItems();
		if(skins != null) {
			foreach(UIItemBase item in remainedPartList.items) {
				SkeletonSkin skin = item.GetData<SkeletonSkin>(2);
				if(Array.IndexOf(skins, skin) > -1) {
					remainedPartList.ForcePick(item, SelectedState.Selected1);
				}
			}
			remainedPartList.AutoScroll();
		}
	}

	public void RegisterUIEvent() {
		totalPartList.onPick = (item) => {
			// Set focus to picked the selected skin
			SkeletonSkin[] focusedObjects = new SkeletonSkin[totalPartList.PickedItems.Count];
			for(int i = 0; i < totalPartList.PickedItems.Count; i++) {
				focusedObjects[i] = (SkeletonSkin)totalPartList.PickedItems[i].GetData(2);
			}
			SkeletonGUI.skinningWindow.SelectSkinObjects(focusedObjects);
		};
		remainedPartList.onPick = (item) => {
			// The focus set joins the picks from both lists, total-list picks first, so a pick in
			// one list keeps the other list's selection; skins shown in this list follow only its picks.
			int count1 = totalPartList.PickedItems.Count;
			int count2 = remainedPartList.PickedItems.Count;
			List<SkeletonSkin> focusedObjects = new List<SkeletonSkin>();
			for(int i = 0; i < count1; i++) {
				SkeletonSkin skin = (SkeletonSkin)totalPartList.PickedItems[i].GetData(2);
				if(!remainedPartList.items.Exists(listed => listed.GetData<SkeletonSkin>(2) == skin)) {
					focusedObjects.Add(skin);
				}
			}
			for(int i = 0; i < count2; i++) {
				focusedObjects.Add((SkeletonSkin)remainedPartList.PickedItems[i].GetData(2));
			}
			SkeletonGUI.skinningWindow.SelectSkinObjects(focusedObjects.ToArray());
		};
		filterButton.onCheck = (isChecked) => {
			if(isChecked) {
				totalPartWindow.Close();
				remainedPartWindow.Open();
			} else {
				totalPartWindow.Open();
				remainedPartWindow.Close();
			}
			// Switching lists drops every selection, because picks in the hidden list would no
			// longer be visible.
			UpdatePickedList(null);
		};
	}
}
