/*
 * List rows for the skeleton editor. Only the ID map row has logic: it derives columns 0 and 1
 * from the SkeletonJoint in attribute 2 and shows its mirror ID.
 */
using UnityEngine;

public class IDMapListItem : UIListItem3 {
	public UILabel mirror;
	public override void SetData(DataListItem data) {
		base.SetData(data);
		_RefreshUI(data);
	}
	public override void SetData(int attributeIndex, object attributeData) {
		base.SetData(attributeIndex, attributeData);
		// Only an update to attribute 2 re-derives the ID columns.
		if(attributeIndex == 2) {
			_RefreshUI(_data);
		}
	}
	private void _RefreshUI(DataListItem data) {
		SkeletonJoint j = data.attributes[2] as SkeletonJoint;
		data.attributes[0] = j.ID;
		data.attributes[1] = j.MirrorID;
		// A negative mirror ID shows as "-"; for example, -1 gives "-" and 3 gives "3".
		mirror.text = j.MirrorID > -1 ? j.MirrorID.ToString() : "-";
		_data = data;
	}
}
public class SkinToggleListItem : UIListItem3 {
	public UIToggleButton togglebutton;
}
public class ValueControlListItem : UIListItem3 {
	public Transform controlWindowPosition;
}
