/*
 * Pasting keeps this row's attributes 0, 2 and 3, writing them into the pasted data.
 */
using static Motion2;

public class UIJointItem:UIListItem3
{
	// 개별 column을 complete하게 paste하기 위해서...
#region Override
	public override void	Paste(DataListItem data)
	{
		data.attributes[0] = _data.attributes[0];
		data.attributes[2] = _data.attributes[2];
		data.attributes[3] = _data.attributes[3];
		
		SetData(data);
	}
	
#endregion	
}
