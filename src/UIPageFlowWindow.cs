/*
 * Exposes the page flow settings (speed, loop count and the call-site toggle) as read from
 * inspector controls, and sets them together with the selected tab.
 */
using UnityEngine;

public class UIPageFlowWindow : MotionWindowBase
{
	#region INSPECTOR

	[SerializeField]
	private UITabButtonGroup    _tabGroup;
	[SerializeField]
	private UIValueController   _speedController;
	[SerializeField]
	private UIValueController   _loopController;
	[SerializeField]
	private UIToggleButton      _callSiteButton;

	#endregion

	#region GETTER

	public float Speed
	{
		get
		{
			return _speedController.CtrlValue.Value;
		}
	}
	public int LoopCount
	{
		get
		{
			// The cast truncates toward zero, so a controller value of 2.7 gives 2.
			return (int)_loopController.CtrlValue.Value;
		}
	}
	public bool CallSite
	{
		get
		{
			return _callSiteButton.IsChecked;
		}
	}

	#endregion

	#region RESET

	public void Reset()
	{
		// Defaults are the first tab, speed 1, one loop and the call site off.
		Set(0, 1f, 1, false);
	}

	public void Set(int tabIndex, float speed, int loop, bool callSite)
	{
		_tabGroup.Tab(tabIndex);

		if (_speedController != null)
		{
			_speedController.CtrlValue.Value = speed;
		}
		if (_loopController != null)
		{
			_loopController.CtrlValue.Value = loop;
		}

		if (_callSiteButton == null)
			return;

		_callSiteButton.IsChecked = callSite;
	}

	#endregion
}
