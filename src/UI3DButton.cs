/*
 * Billboard button that, on Refresh, takes its UICommonButton and that button's background from
 * the same object when either is unassigned.
 */
using UnityEngine;

public class UI3DButton : UI3DBilboardBase
{
	public UICommonButton button;

	public override void Refresh ()
	{
		base.Refresh ();
		
		if(button == null || background == null)
		{
			UICommonButton uiButton = GetComponent<UICommonButton>();
			if(uiButton != null)
			{
				button = uiButton;
				background = button.background;
			}
		}
	}
}
