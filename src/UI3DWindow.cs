/*
 * Window whose Reposite is deferred: it only sets a flag, and the next Open broadcasts
 * ForceReposite to the children, so billboards move in their next LateUpdate.
 */
using UnityEngine;

public class UI3DWindow : Window 
{
	public override void Open ()
	{
		base.Open ();
		
		if(_forcedReposite)
		{
			_forcedReposite = false;
			
			BroadcastMessage("ForceReposite", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void Clear()
	{
		// Destroy is delayed until the end of the frame, so childCount stays constant and every
		// child except the background is visited.
		for(int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			
			if(child == background.transform)
				continue;
			
			Destroy(child.gameObject);
		}
	}
	
	private bool _forcedReposite;

	public void Reposite()
	{
		_forcedReposite = true;
	} 
}
