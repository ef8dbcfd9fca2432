/*
 * Keeps a joint row's toggle button, its bool in attribute 2 and the enable flag of the Joint in
 * attribute 3 in agreement. A toggle click writes attribute 2 and then attribute 3. An update of
 * either attribute copies its value into the other and onto the toggle.
 */
using UnityEngine;
using static Motion2;

/// <summary>
/// 모니터(컴퓨터 오른쪽) UI를 archieve하기 위해, 1차로 item별로 class화.
/// </summary>
public class UIJointDesignItem:UIListItem3
{
	public UIPopupList 		motorTypePopup;
	public UIToggleButton	toggleButton;
	
	protected override void _InitData(DataListItem data)
	{
		base._InitData(data);
	
		// Attribute 2 is written first, then the edited joint is pushed back as attribute 3, so
		// both columns match the new state.
		toggleButton.onCheck = (isChecked)=>
		{
			// Io table
			SetData(2, isChecked);
			
			// File Data
			Motion2.Joint	jointData = _data.attributes[3] as Motion2.Joint;
			
			jointData.enable = isChecked;
			SetData(3, jointData);  
		};
	}
	
	public override void	SetData(DataListItem data)
	{
		base.SetData(data);
	
		// The popup holds a single entry, the UI name looked up from the part name in attribute 1.
		motorTypePopup.items.Clear();
		motorTypePopup.items.Add(_FindMotorUiName());
		motorTypePopup.selection = motorTypePopup.items[0];
		
		// Callbacks are muted while IsChecked is set from data, so onCheck does not fire and write
		// the attributes back again.
		toggleButton.IgnoreCallback = true;
		
		bool		temp = (_data.attributes[3] as Motion2.Joint).enable;
		
		toggleButton.IsChecked = temp;
		
		toggleButton.IgnoreCallback = false;
	}
	
	public override void SetData(int attributeIndex, object attributeData)
	{	
		base.SetData(attributeIndex, attributeData);
		
		if (attributeIndex == 1)
		{
			motorTypePopup.items.Clear();
			motorTypePopup.items.Add(_FindMotorUiName());
			motorTypePopup.selection = motorTypePopup.items[0];
		}
		
		// IO table list from Io table view
		else if (attributeIndex == 2)
		{
			toggleButton.IgnoreCallback = true;

			bool		temp = (bool)_data.attributes[attributeIndex];

			(_data.attributes[3] as Motion2.Joint).enable = temp; 
			toggleButton.IsChecked = temp;
			
			toggleButton.IgnoreCallback = false;
		}

		// Io table list from designModel File
		else if (attributeIndex == 3)
		{
			toggleButton.IgnoreCallback = true;
	
			bool		temp = (_data.attributes[attributeIndex] as Motion2.Joint).enable;
			
			_data.attributes[2] = temp;
			toggleButton.IsChecked = temp;
			
			toggleButton.IgnoreCallback = false;
		}
	}
	
	private string	_FindMotorUiName()
	{
		string	uiName = GUIMain.Main.DesignDB.FindMotorUiName((string)_data.attributes[1]);	
		return uiName;
	}
}
