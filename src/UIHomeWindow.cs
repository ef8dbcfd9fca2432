/*
 * Home screen that shows the loaded file name and opens help pages. Setting UiIsReady turns every
 * button in the serialized list on or off together.
 */
using UnityEngine;

public class UIHomeWindow : MotionWindowBase
{
	[SerializeField] UILabel _fileNameLabel;
	[SerializeField] UIStateButton[] _unloadedDisableButtonList;

	#region Public Members
	public UITabButtonGroup homeMenuTab;
	public Window blockWindow;
	#endregion

	#region Privmate Members
	bool _uiIsReady = false;
	#endregion

	#region Properties
	public bool UiIsReady
	{
		get 
		{
			return _uiIsReady;
		}
		set 
		{ 
			// Each listed button is enabled exactly when the UI is ready, so setting false
			// disables them all.
			_uiIsReady = value;
			foreach(var button in _unloadedDisableButtonList)
			{
				button.IsEnabled = _uiIsReady;
			}
		}
	}
	#endregion

	#region Public Methods

	public string GetFileName()
	{
	    return _fileNameLabel.text;
	}

	public void OnClickOpenHomepage()
	{
		MotionGUI.OpenURL ("http://www.norsalio.com");
	}

	public void OnClickOpenSupport()
	{
		// The help page is chosen by language code: "ko" gets a mobile or desktop page depending
		// on the platform, and any other code gets a single English page.
		var language = SingletonBase<Localization>.Instance.currentLanguageCode;
		string url;
		
		if (language == "ko")
		{
			if(PlatformPluginsManager.IsMobile)
			{
				url = string.Format("http://support.norsalio.com/{0}/software/roboplus_mobile.htm", "ko");
			}
			else 
			{
				url = string.Format("http://support.norsalio.com/{0}/software/roboplus2/r+motion2/roboplus_motion2_main.htm", "ko");
			}
		}
		else
		{
			url = "http://support.norsalio.com/en/software/roboplus2/r+motion2/rplus_motion2.htm";
		}
		
		MotionGUI.OpenURL (url);
	}

	public void SetFileName(string fileName)
	{
	    _fileNameLabel.text = fileName;
	}

	#endregion

}
