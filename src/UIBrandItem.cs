/*
 * Swaps two attribute visuals by scale. In either the Selected1 or the Selected2 state, attribute
 * 1 is shown at showSize and attribute 0 is hidden; otherwise it is the reverse. The shape is
 * reapplied whenever the item is enabled.
 */
using UnityEngine;

public class UIBrandItem : UIListItem3 {

	public Vector2 showSize = Vector2.one;
	
	protected override void OnEnable ()
	{
		base.OnEnable ();
		_UpdateShape();
	}

	protected override void _UpdateShape ()
	{
		base._UpdateShape ();

		if (SelectedState == SelectedState.Selected1) {
			_attributes[1].cachedTransform.localScale = showSize;
			_attributes[0].cachedTransform.localScale = hideSizeVector;
		} else if (SelectedState == SelectedState.Selected2) {
			_attributes[1].cachedTransform.localScale = showSize;
			_attributes[0].cachedTransform.localScale = hideSizeVector;
		} else {
			_attributes[0].cachedTransform.localScale = showSize;
			_attributes[1].cachedTransform.localScale = hideSizeVector;
		}
	}

}
