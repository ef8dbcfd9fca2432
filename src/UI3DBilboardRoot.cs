/*
 * Hides and restores the billboard clip windows, remembering which ones were open; the observer
 * drives it when multi-touch starts and ends.
 */
using UnityEngine;

public class UI3DBilboardRoot : SingletonBase<UI3DBilboardRoot>
{
	public bool IsEnable
	{
		get;
		private set;
	}

	private UI3DBilboardClip[] bilboardClips;
	private bool[] cilpStatus;

	private Window _window;
	
	protected override void OnAwake ()
	{
		base.OnAwake();
		
		_window = GetComponent<Window>();
		bilboardClips = GetComponentsInChildren<UI3DBilboardClip>();
		// One remembered open flag per clip, in the same order as bilboardClips.
		cilpStatus = new bool[bilboardClips.Length];

		IsEnable = _window.IsOpened;
	}

	public void SetEnable(bool enable)
	{
		Debug.Log(IsEnable + ":" + enable);
		if(IsEnable != enable)
		{
			// Disabling stores each window's open state and closes the open ones. Enabling
			// repositions and reopens only those stored as open, so windows already closed stay
			// closed. A call with the current value changes nothing.
			if(!enable)
			{
				for(int i = 0; i < bilboardClips.Length; i++)
				{
					cilpStatus[i] = bilboardClips[i].window.IsOpened;
					if(cilpStatus[i])
						bilboardClips[i].window.Close();
				}
			}
			else
			{
				for(int i = 0; i < bilboardClips.Length; i++)
				{
					if(cilpStatus[i])
					{
						bilboardClips[i].window.Reposite();
						bilboardClips[i].window.Open();
					}
				}
			}
		}
		
		IsEnable = enable;
	}
}
