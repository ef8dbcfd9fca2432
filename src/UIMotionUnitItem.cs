/*
 * Pasting a unit whose name already exists in column 0 gives the row a unique name, renames its
 * Page in attribute 1 to match, then uses the base paste.
 */
using System;
using static Motion2;

public class UIMotionUnitItem:UIUniqueItem
{
#region Override
	public override void Paste(DataListItem data)
	{		
		string	pasteName = (string)data.attributes[0];
		string[]	str = (itemsRootControl as UIList3).GetColumns<string>(0);
		
		if (Array.Exists(str, k => k == pasteName))
		{
			string	newName = GUIMainBase.NewUniqueName(pasteName, str);
			
			// control에 paste 될 data의 이름.
			data.attributes[0] = newName;
			
			// missing copy되었기 때문에.
			Motion2.Page	sub = data.attributes[1] as Motion2.Page;
			
			sub.name = newName;
		}
	
		base.Paste(data);
	}
#endregion	
}
