/*
 * Reads callIndex and subIndex from data attributes 0 and 1, labels the item with callIndex minus
 * subIndex, and shows the sub-index marker only when subIndex is nonzero.
 */
using UnityEngine;

public class UICallFlowListItem : UIListItem3 {

	// call ��ȣ
	public Transform subIndexTransform; // subIndex�� 0�� �ƴϸ� true
	public UILabel mainIndexLabel;	// main�ε���, tabIndex = callPoint.callIndex - callPoint.subIndex;
	
	public override void SetData (DataListItem data)
	{
		base.SetData (data);

		// Convert.ToInt16 throws for values outside the short range. For example, callIndex 7 and
		// subIndex 2 display 5.
		int callIndex = System.Convert.ToInt16(_data.attributes[0]);
		int subIndex = System.Convert.ToInt16(_data.attributes[1]);

		if (mainIndexLabel != null) {
			mainIndexLabel.text = (callIndex - subIndex).ToString();
		}
		if (subIndex == 0) {
			subIndexTransform.localScale = Vector3.zero;
		} else {
			subIndexTransform.localScale = Vector3.one;
		}
	}

	public override void SetData (int attributeIndex, object attributeData)
	{
		base.SetData (attributeIndex, attributeData);

		// Changing attribute 0 recomputes the label from both stored attributes. Changing
		// attribute 1 only toggles the marker and leaves the label as it was.
		if (attributeIndex == 0) {
			int callIndex = System.Convert.ToInt16(_data.attributes[0]);
			int subIndex = System.Convert.ToInt16(_data.attributes[1]);

			mainIndexLabel.text = (callIndex - subIndex).ToString();
		} else if (attributeIndex == 1) {
			int subIndex = System.Convert.ToInt16(attributeData);
			if (subIndex == 0) {
				subIndexTransform.localScale = Vector3.zero;
			} else {
				subIndexTransform.localScale = Vector3.one;
			}
		}
	}
}
