/*
 * Draws one call-flow row by switching widgets from its attribute values. Attribute 1, the sub
 * index, chooses between the sub background and icon or the main background with attribute widget
 * 3. Attribute 2, the exit index, can set the exit label, and attribute 4, a Flow, decides whether
 * the exit button shows. SetData(DataListItem) applies all three; SetData(int, object) reapplies
 * only the one tied to the changed attribute.
 */
using UnityEngine;
using static Motion2;

public class UICallFlowListItem2:UIListItem3
{
	public ColorController	subBackground;
	public ColorController	subIcon;
	
	public UICommonButton	indexButton;
	public UICommonButton	exitIndexButton;

	/// <summary>
	/// Sets enabled only when it differs, and does nothing if the object has no UIWidget.
	/// </summary>
	public static void	ShowWidget(GameObject go, bool draw)
	{
		UIWidget		w = go.GetComponent<UIWidget>();
		
		if (w != null && w.enabled != draw)
			w.enabled = draw;
	}

	public override void	SetData(DataListItem data)
	{
		base.SetData(data);

		int		subIndex = System.Convert.ToInt16(_data.attributes[1]);
		// Sub index 0 shows the main background and widget 3 and hides the sub ones; any other
		// value reverses this.
		bool	subEnable = subIndex == 0;

		ShowWidget(subBackground.gameObject, !subEnable);
		ShowWidget(subIcon.gameObject, !subEnable);
		ShowWidget(background.gameObject, subEnable);
		ShowWidget(_attributes[3].gameObject, subEnable);
	
		int		exitIndex = System.Convert.ToInt16(_data.attributes[2]);

		// Only a zero exit index changes the label; other values keep what the base class set.
		if (exitIndex == 0)
			exitIndexButton.label.text = "-";

		Motion2.Flow	flowData = data.attributes[4] as Motion2.Flow;

		// The button is hidden by shrinking it to hideSizeVector, not by disabling it.
		if (flowData.IsExitable(subIndex))
			exitIndexButton.CachedTransform.localScale = Vector3.one;
		else
			exitIndexButton.CachedTransform.localScale = UIControlBase.hideSizeVector;	
	}

	public override void	SetData(int attributeIndex, object attributeData)
	{
		base.SetData(attributeIndex, attributeData);

		// CallIndex and Name need nothing beyond the base update.
		Index.CallFlow	index = (Index.CallFlow)attributeIndex;

		switch (index)
		{
		case Index.CallFlow.CallIndex:
			break;
		case Index.CallFlow.SubIndex:
		{
			int		subIndex = System.Convert.ToInt16(_data.attributes[1]);
			bool	subEnable = subIndex == 0;
			
			ShowWidget(subBackground.gameObject, !subEnable);
			ShowWidget(subIcon.gameObject, !subEnable);
			ShowWidget(background.gameObject, subEnable);
			ShowWidget(_attributes[3].gameObject, subEnable);
		}
			break;
		case Index.CallFlow.ExitIndex:
		{
			int		exitIndex = System.Convert.ToInt16(_data.attributes[2]);

			if (exitIndex == 0)
				exitIndexButton.label.text = "-";
		}
			break;
		case Index.CallFlow.Name:
			break;
		case Index.CallFlow.Data:
		{
			int				subIndex = System.Convert.ToInt16(_data.attributes[1]);
			Motion2.Flow	flowData = _data.attributes[4] as Motion2.Flow;

			if (flowData.IsExitable(subIndex))
				exitIndexButton.transform.localScale = Vector3.one;
			else
				exitIndexButton.transform.localScale = UIControlBase.hideSizeVector;	
		}
			break;
		}
	}
}
