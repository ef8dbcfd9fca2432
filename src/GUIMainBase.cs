/*
 * Abstract singleton base for the application's main screen that runs a fixed Awake, Start, Update
 * and quit sequence and leaves hooks such as OnAwakeEvent, OnLoadUI, OnStartUI and OnUpdateUI to
 * subclasses. Each frame OnKey rebuilds CurrentKeyCombine from held modifiers, then routes arrows,
 * Tab and the Ctrl edit keys to the focused UIItemsRootBase and fires matching Shortcut units,
 * while OnGUI turns Enter and Escape into presses of the focused window's OK or cancel button.
 * Files are chosen through a native Windows dialog on its own thread or the in-app file window
 * elsewhere; both write the static path fields and the remembered directory before the caller's
 * callback. Quitting is held back until the quit confirmation sets allowQuitting.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using WinForms = System.Windows.Forms;

public abstract class GUIMainBase : SingletonBase< GUIMainBase >
{
	/// <summary>
	/// Picks the color, tag and sound Log uses: Notice plays the Notice sound, Error the Warning
	/// sound.
	/// </summary>
	public enum LogType
	{
		Notice,
		Error
	}

	/// <summary>
	/// Result of an open or save attempt; OnUpdateUI reads _openLog and _saveLog, reports only
	/// Fail, and resets them to None.
	/// </summary>
	public enum LogState : int
	{
		None = 0,
		Success,
		Fail,
		Cancel
	}

	private const string _noticeTag = "Notice";
	private const string _errorTag = "Error";
	
	/// <summary>
	/// Shared by every instance: set from a command-line path in OnAwake and by both file pickers;
	/// _fileDirectory falls back to the stored dialogPathKey in OnStartUI.
	/// </summary>
	protected static string _fileName = string.Empty;
	protected static string _fileDirectory = string.Empty;
	protected static string _fileFullPath = string.Empty;
	protected static string _prevFileFullPath = string.Empty;
	/// <summary>
	/// Extension of the last picked project file without its dot, for example mtnx; the
	/// command-line path in OnAwake does not set it.
	/// </summary>
	protected static string _selectedExtension = string.Empty;

	/// <summary>
	/// RGBA colors for Notice and Error lines, used by both the toast and the logger panel.
	/// </summary>
	private static Color32 _noticeLogColor = new Color32( 000, 255, 055, 255 );
	private static Color32 _errorLogColor = new Color32( 255, 055, 000, 255 );

	public UIFont[] uiFonts;
	public Window dimWindow;
	public UIProgressWindow progressWindow;
	public UIConfirmWindow confirmWindow;
	public UIConfirmWindow messageWindow;
	public UIPromptWindow promptWindow;
	public UIFileWindow fileWindow;
	public UISelectionWindow selectionWindow;
	public UILogger3 logger;

	public string applicationName = "application name is null";
	/// <summary>
	/// While false, OnApplicationQuit cancels the quit and asks first; only the quit confirmation's
	/// OK handler sets it to true.
	/// </summary>
	public static bool allowQuitting = false;

	protected LogState _openLog = LogState.None;
	protected LogState _saveLog = LogState.None;

	// 키 입력 처리
	private bool _isReturnKeyDown = false;
	/// <summary>
	/// Like the Return flag above, set on the first keyDown and cleared on keyUp, so a held key
	/// runs its handler once per press however many repeat events OnGUI sees.
	/// </summary>
	private bool _isEscapeKeyDown = false;
	/// <summary>
	/// Filled lazily by _Shortcuts from the children of this object.
	/// </summary>
	protected Shortcut[] _cachedShortcuts = null;
	/// <summary>
	/// Set in OnAwake when a file path arrived on the command line.
	/// </summary>
	protected bool _directlyLoading = false;

	/// <summary>
	/// While the dim or progress window is open, OnGUI and OnKey drop all keyboard handling,
	/// shortcuts included.
	/// </summary>
	public bool IgnoredKey
	{
		get
		{
			return dimWindow.IsOpened || progressWindow.IsOpened;
		}
	}

	/// <summary>
	/// Rebuilt at the start of each OnKey, with Command keys counted as Ctrl; OnUpdate also clears
	/// it once no key or mouse button is held.
	/// </summary>
	public static KeyCombine CurrentKeyCombine { get; private set; }
	public static bool IsPressMouseLeft { get; private set; }
	public static bool IsPressMouseRight { get; private set; }
	/// <summary>
	/// These test a single bit, so IsPressCtrl is also true with Ctrl+Shift, unlike the exact
	/// comparisons OnKey uses for edit keys and shortcuts.
	/// </summary>
	public static bool IsPressCtrl { get { return (CurrentKeyCombine & KeyCombine.Ctrl) == KeyCombine.Ctrl; } }
	public static bool IsPressShift { get { return (CurrentKeyCombine & KeyCombine.Shift) == KeyCombine.Shift; } }
	public static bool IsPressAlt { get { return (CurrentKeyCombine & KeyCombine.Alt) == KeyCombine.Alt; } }

	/// <summary>
	/// Searches the children again on every read while the cache is null or empty, so with no
	/// Shortcut components the search repeats each frame.
	/// </summary>
	protected Shortcut[] _Shortcuts
	{
		get
		{
			if( _cachedShortcuts == null || _cachedShortcuts.Length == 0 )
				_cachedShortcuts = GetComponentsInChildren< Shortcut >();

			return _cachedShortcuts;
		}
	}

	protected abstract void OnAwakeEvent();
	protected abstract void OnLoadUI();

	/// <summary>
	/// Order matters: the font rebuild hook is installed first, then the base singleton setup, the
	/// command-line path, OnAwakeData and finally the subclass's OnAwakeEvent.
	/// </summary>
	protected sealed override void OnAwake()
	{
		bool forcedFullTexture = true;
		// Alternates on each call: the direct call below finds forcedFullTexture true, requests
		// the "|" glyph in every font at the smaller of the maximum texture size and 2048, and
		// flips it to false; the next rebuild only flips it back, so requests happen on every
		// other call.
		Font.FontTextureRebuildCallback rebuildCallback = () =>
		{
			if( forcedFullTexture )
			{
				for( int ii = 0; ii < uiFonts.Length; ++ii )
					uiFonts[ ii ].dynamicFont.RequestCharactersInTexture( "|", Mathf.Min( SystemInfo.maxTextureSize, 2048 ) );
			}

			forcedFullTexture = !forcedFullTexture;
			Debug.Log( "Rebuild font texture! " + forcedFullTexture );
		};

		rebuildCallback();

		for( int ii = 0; ii < uiFonts.Length; ++ii )
		{
			// Assigning null first drops any handlers already attached, so each font ends up with
			// exactly this one callback.
			uiFonts[ ii ].dynamicFont.textureRebuildCallback = null;
			uiFonts[ ii ].dynamicFont.textureRebuildCallback += rebuildCallback;
		}

		base.OnAwake();

		// Desktop only: args[0] is the executable, and args[1], when present, is taken as a file
		// path.
		if( PlatformPluginsManager.IsMobile == false )
		{
			string[] args = System.Environment.GetCommandLineArgs();

			Debug.Log( "@ CommandLine " + System.Environment.CommandLine );
			for( int ii = 0; ii < args.Length; ++ii )
				Debug.Log( string.Format( "@ args[{0}] : {1}", ii, args[ ii ] ) );

			if( args.Length > 1 )
			{
				string arg = args[ 1 ];
				// An argument ending in -projectpath is skipped; any other second argument fills
				// the full path, name and directory and sets _directlyLoading.
				if( arg.EndsWith( @"-projectpath" ) == false ) //unity editor의 path는 가볍게 무시~
				{
					_fileName = Path.GetFileNameWithoutExtension( arg );
					_fileDirectory = Path.GetDirectoryName( arg );
					_fileFullPath = Path.GetFullPath( arg );

					Debug.LogWarning( "DIRECT LOAD : " + _fileFullPath );

					_directlyLoading = true;
				}
			}
		}

		// Language data is set up in OnAwakeData before the subclass's OnAwakeEvent runs.
		OnAwakeData();
		OnAwakeEvent();
	}

	/// <summary>
	/// StartCoroutine runs OnLoadUIAsync up to its first yield at once, so the progress window is
	/// already open when OnStartUI runs.
	/// </summary>
	protected sealed override void OnStart()
	{
		base.OnStart();

		OnLoadUI();
		StartCoroutine( OnLoadUIAsync() );
		OnStartUI();
	}

	/// <summary>
	/// UI update runs before key handling, and CurrentKeyCombine is cleared afterwards only when no
	/// key is held or pressed this frame.
	/// </summary>
	protected sealed override void OnUpdate()
	{
		base.OnUpdate();

		OnUpdateUI();
		OnKey();

		if( Input.anyKey == false && Input.anyKeyDown == false ) //event도 귀찮은데 그냥 체크
			CurrentKeyCombine = KeyCombine.None;
	}

	/// <summary>
	/// Handles Enter and Escape from IMGUI events, which may arrive several times per frame; other
	/// keys go through OnKey instead.
	/// </summary>
	protected virtual void OnGUI()
	{
		if( IgnoredKey )
			return;

		Event e = Event.current;
		if( e == null )
			return;

		if( e.isKey == false )
			return;

		// 엔터 체크
		if( e.keyCode == KeyCode.Return )
		{
			// Only the first keyDown after a keyUp counts; repeated keyDown events from a held key
			// are ignored until keyUp clears the flag.
			if( _isReturnKeyDown == false && e.type == EventType.keyDown )
			{
				_isReturnKeyDown = true;

				OnKeyDownReturn();
			}

			if( e.type == EventType.keyUp )
				_isReturnKeyDown = false;
		}

		// esc 체크
		if( e.keyCode == KeyCode.Escape )
		{
			if( _isEscapeKeyDown == false && e.type == EventType.keyDown )
			{
				_isEscapeKeyDown = true;
				OnKeyDownEscape();
			}

			if( e.type == EventType.keyUp )
				_isEscapeKeyDown = false;
		}
	}

	/// <summary>
	/// Skipped entirely while the dim or progress window is open or an NGUI input field has focus.
	/// </summary>
	protected virtual void OnKey()
	{
		if( IgnoredKey )
			return;

		if( UICamera.inputHasFocus )
			return;

		// arrow key pressing instead of unity key overrapping when clicking the input field
		if( confirmWindow.IsOpened == false && promptWindow.IsOpened == false )
		{
			// Inactive entries are popped off keyFocusedStack until an active one is found, and
			// only that one checks arrow keys; an empty stack ends the loop.
			while( true )
			{
				RNguiIncreaseDecrease foo = RNguiIncreaseDecrease.keyFocusedStack.Current;
				if( foo == null )
					break;
				if( foo.gameObject.activeInHierarchy == false )
				{
					RNguiIncreaseDecrease.keyFocusedStack.RemoveCurrent();
					continue;
				}

				foo.CheckPressArrowKey();
				break;
			}
		}

		IsPressMouseLeft = Input.GetMouseButton( 0 );
		IsPressMouseRight = Input.GetMouseButton( 1 );

		// Rebuilt from scratch so a released modifier drops out this frame; left and right
		// variants set the same flag.
		CurrentKeyCombine = KeyCombine.None;
		if( Input.GetKey( KeyCode.LeftAlt ) || Input.GetKey( KeyCode.RightAlt ) )
			CurrentKeyCombine |= KeyCombine.Alt;
		if( Input.GetKey( KeyCode.LeftControl ) || Input.GetKey( KeyCode.RightControl ) )
			CurrentKeyCombine |= KeyCombine.Ctrl;
		if( Input.GetKey( KeyCode.LeftCommand ) || Input.GetKey( KeyCode.RightCommand ) )
			CurrentKeyCombine |= KeyCombine.Ctrl;
		if( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
			CurrentKeyCombine |= KeyCombine.Shift;

		// Each key-down state is read once here and reused by the checks below.
		var KeyCodeA = Input.GetKeyDown( KeyCode.A );
		var KeyCodeX = Input.GetKeyDown( KeyCode.X );
		var KeyCodeC = Input.GetKeyDown( KeyCode.C );
		var KeyCodeV = Input.GetKeyDown( KeyCode.V );
		var KeyCodeZ = Input.GetKeyDown( KeyCode.Z );

		// Skipped while a confirm or prompt window is open. The edit keys compare the combination
		// exactly, so Ctrl+Z is undo, Ctrl+Shift+Z is redo and Ctrl+Alt+C does nothing.
		if (confirmWindow.IsOpened == false && promptWindow.IsOpened == false)
		{
			// process arrow key with tab key
			if (Input.anyKeyDown || Input.anyKey)
			{
				ProcessArrowKey();
				ProcessTabKey();
			}

			//여기까지 어떻게 진행? >> multi picking and copy to paste
			if (KeyCodeA && CurrentKeyCombine == KeyCombine.Ctrl)
				ProcessPickAll();
			if (KeyCodeX && CurrentKeyCombine == KeyCombine.Ctrl)
				ProcessCut();
			if (KeyCodeC && CurrentKeyCombine == KeyCombine.Ctrl)
				ProcessCopy();
			if (KeyCodeV && CurrentKeyCombine == KeyCombine.Ctrl)
				ProcessPaste();
			if (KeyCodeZ && CurrentKeyCombine == KeyCombine.Ctrl)
				ProcessUndo();
			if (KeyCodeZ && CurrentKeyCombine == KeyCombine.Ctrl_Shift)
				ProcessRedo();
		}

		// user's shortcut implementation.
		Shortcut[] shortcuts = _Shortcuts;
		// Runs even while a confirm or prompt window is open. A unit fires only when its
		// combineOption equals the whole current combination and its key state matches;
		// KeyOption.None never fires.
		for (int ii = 0; ii < shortcuts.Length; ++ii)
		{
			Shortcut shortcut = shortcuts[ ii ];
			foreach (Shortcut.Unit unit in shortcut.units)
			{
				if (unit.combineOption != CurrentKeyCombine)
					continue;

				bool isPassed = false;

				switch (unit.keyOption)
				{
				case KeyOption.None:
					break;
				case KeyOption.Down:
					isPassed = Input.GetKeyDown(unit.key);
					break;
				case KeyOption.Press:
					isPassed = Input.GetKey(unit.key);
					break;
				case KeyOption.Up:
					isPassed = Input.GetKeyUp(unit.key);
					break;
				default:
					Debug.LogError("미구현되었습니다. " + shortcut.shortcutName + ":" + unit.key);
					break;
				}
				// The target must be set; a target with no method named functionName is silently
				// ignored.
				if (isPassed)
					unit.target.gameObject.SendMessage(unit.functionName, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// focuserStop blocks arrow handling but not Tab, which ProcessTabKey checks without it.
	/// </summary>
	public static void ProcessArrowKey()
	{
		UIItemsRootBase rootFocused = UIItemsRootBase.GetActiveFocused();
		if (rootFocused != null && rootFocused.useArrowKey && !UIItemsRootControl.focuserStop)
			rootFocused.CheckPressArrowKey();
	}

	public static void ProcessTabKey()
	{
		UIItemsRootBase rootFocused = UIItemsRootBase.GetActiveFocused();
		if (rootFocused != null && rootFocused.useArrowKey)
			rootFocused.CheckPressTabKey();
	}

	/// <summary>
	/// These handlers are public statics and do nothing when the focused root fails the matching Is
	/// check.
	/// </summary>
	public static void ProcessPickAll()
	{
		UIItemsRootBase rootFocused = UIItemsRootBase.GetActiveFocused();
		if (IsMultiPickable(rootFocused))
			rootFocused.PickAll();
	}

	public static void ProcessCut()
	{
		// The as cast gives null for a focused root that is not a UIItemsRootControl, which
		// IsCutable treats as not allowed.
		UIItemsRootControl rootFocused = UIItemsRootBase.GetActiveFocused() as UIItemsRootControl;
		if (IsCutable(rootFocused))
			rootFocused.OnCut();
	}

	public static void ProcessCopy()
	{
		UIItemsRootControl rootFocused = UIItemsRootBase.GetActiveFocused() as UIItemsRootControl;
		if (IsCopyable(rootFocused))
			rootFocused.OnCopy();
	}

	public static void ProcessPaste()
	{
		UIItemsRootControl rootFocused = UIItemsRootBase.GetActiveFocused() as UIItemsRootControl;
		if (IsPastable(rootFocused))
			rootFocused.OnPaste();
	}

	public static void ProcessUndo()
	{
		UIItemsRootControl rootFocused = UIItemsRootBase.GetActiveFocused() as UIItemsRootControl;
		if (IsUndoable(rootFocused))
			rootFocused.OnUndo();
	}

	public static void ProcessRedo()
	{
		UIItemsRootControl rootFocused = UIItemsRootBase.GetActiveFocused() as UIItemsRootControl;
		if (IsRedoable(rootFocused))
			rootFocused.OnRedo();
	}

	public static bool IsMultiPickable(UIItemsRootBase rootBase)
	{
		return rootBase != null && rootBase.useMultiPicker;
	}

	/// <summary>
	/// Cut needs picked items plus both useCopyPaste and useCut; copy drops the useCut requirement.
	/// </summary>
	public static bool IsCutable(UIItemsRootControl rootControl)
	{
		return rootControl != null && rootControl.PickedItems.Count > 0 && rootControl.useCopyPaste && rootControl.useCut;
	}

	public static bool IsCopyable(UIItemsRootControl rootControl)
	{
		return rootControl != null && rootControl.PickedItems.Count > 0 && rootControl.useCopyPaste;
	}

	/// <summary>
	/// Depends on the clipboard and GetCopiedFocus, which receives useAlert, rather than on
	/// rootControl, except on mobile where the copied focus must be rootControl itself.
	/// </summary>
	public static bool IsPastable(UIItemsRootControl rootControl, bool useAlert = true)
	{
		if (ClipboardHelper.IsCopied)
		{
			UIItemsRootControl copiedFocus = UIItemsRootControl.GetCopiedFocus(useAlert);
			if (PlatformPluginsManager.IsMobile)
				return copiedFocus != null && rootControl == copiedFocus;
			else
				return copiedFocus != null;
		}
		return false;
	}

	/// <summary>
	/// Undo and redo need only useCopyPaste, not any picked items.
	/// </summary>
	public static bool IsUndoable(UIItemsRootControl rootControl)
	{
		return rootControl != null && rootControl.useCopyPaste;
	}

	public static bool IsRedoable(UIItemsRootControl rootControl)
	{
		return rootControl != null && rootControl.useCopyPaste;
	}

	/// <summary>
	/// A selected NGUI input keeps Escape for itself.
	/// </summary>
	protected void OnKeyDownEscape()
	{
		//focus ESC 처리

		if( UICamera.selectedObject != null && UICamera.selectedObject.GetComponent<UIInput>() != null )
			return;

		UICommonButton button = Window.FocusedCancelButton;

		if( button != null )
		{
			// If the focused cancel button's window is closed, the method calls itself again,
			// which ends only once FocusedCancelButton gives an open window's button or null.
			if( button.window.IsOpened )
			{
				if( button.onClick != null )
					button.onClick();
			}
			else
				OnKeyDownEscape();
		}
		else
		{
			// With no focused cancel button, Escape asks to quit on mobile only.
			if( PlatformPluginsManager.IsMobile )
				OnClickQuit();
		}
	}

	protected void OnKeyDownReturn()
	{
		//multi line 체크
		Event e = Event.current;
		// Shift+Enter in a focused multiline editor is left to the editor as a line break.
		if( UITextEditor.FocusedTextEditor != null && UITextEditor.FocusedTextEditor.multiline && e != null && e.shift )
		{
			Debug.Log( "MULTI LINE" );
			return;
		}

		//focus enter 처리
		if( UICamera.selectedObject != null && UICamera.selectedObject.GetComponent<UIInput>() != null )
			return;

		UICommonButton button = Window.FocusedOkButton;
		if( button != null )
		{
			if( button.window.IsOpened )
			{
				// Unlike Escape, the OK button must also be enabled.
				if( button.onClick != null && button.IsEnabled )
					button.onClick();
			}
			else
				OnKeyDownReturn();
		}
	}

	protected virtual void OnAwakeData()
	{
		// Only quality level 0 is raised, to 1; any other level is kept.
		int ql = QualitySettings.GetQualityLevel();
		int nql = ql;
		if( ql == 0 )
		{
			QualitySettings.SetQualityLevel( 1 );
			nql = QualitySettings.GetQualityLevel();
		}

		Debug.Log( "Before Quality Level : " + ql + " => After Quality Level : " + nql );
		Debug.Log( "Screen & DPI : " + Screen.width + ", " + Screen.height + ":" + Screen.dpi );

		// A stored Language value is an ISO 639-1 code converted to a SystemLanguage name; when
		// empty the OS language name is used.
		string validLang = Configuration.GetValue( "Language" );
		string lang = string.IsNullOrEmpty( validLang ) ? Application.systemLanguage.ToString() : Localization.ConvertIso639_1ToSystemLanguage( validLang );

		Debug.Log( "SystemLanguage : " + lang );

		// Installed before ChangeLanguage so the first change already requests every localized
		// string's glyphs in every font.
		Localization.Instance.onChangeLanguage = ( lang2 ) =>
		{
			// 다국어 처리 들어가는 곳
			foreach( string ss in Localization.Instance.data )
			{
				for( int ii = 0; ii < uiFonts.Length; ++ii )
					uiFonts[ ii ].Request( ss );
			}
		};

		Localization.Instance.InitializeData();
		Localization.Instance.ChangeLanguage( lang );
	}

	/// <summary>
	/// Keeps the progress window open about 0.1 s, during which IgnoredKey makes every key ignored.
	/// </summary>
	protected virtual IEnumerator OnLoadUIAsync()
	{
		progressWindow.titleText.text = "Loading UI...";
		progressWindow.Open();

		yield return new WaitForSeconds( 0.1f );

		progressWindow.Close();
	}

	protected virtual void OnStartUI()
	{
		_ResetFileDialogPath();
	}

	/// <summary>
	/// Only Fail produces a log line; each state is cleared after one read, so one failure gives
	/// one message.
	/// </summary>
	protected virtual void OnUpdateUI()
	{
		if( _openLog != LogState.None )
		{
			switch( _openLog )
			{
			case LogState.Success:
				break;

			case LogState.Fail:
				Log( LogType.Error, "Failed to open file." );
				break;

			case LogState.Cancel:
				break;

			default:
				break;
			}

			_openLog = LogState.None;
		}

		if( _saveLog != LogState.None )
		{
			switch( _saveLog )
			{
			case LogState.Success:
				break;

			case LogState.Fail:
				Log( LogType.Error, "Failed to save file." );
				break;

			case LogState.Cancel:
				break;

			default:
				break;
			}

			_saveLog = LogState.None;
		}
	}

	/// <summary>
	/// The first quit attempt is cancelled and turned into the confirmation; once its OK sets
	/// allowQuitting, a later quit reaches the else branch and OnQuitUI.
	/// </summary>
	protected sealed override void OnApplicationQuit()
	{
		base.OnApplicationQuit();

		if( allowQuitting == false )
		{
			Application.CancelQuit();
			OnClickQuit();
		}
		else
		{
			OnQuitUI();
		}
	}

	/// <summary>
	/// Disposes each thread entry that is not null, then kills the current process, so nothing
	/// after this call runs in it.
	/// </summary>
	protected virtual void OnQuitUI()
	{
		// Mono lists the threads as empty (null) entries.
		ProcessThreadCollection threads = Process.GetCurrentProcess().Threads;
		foreach( ProcessThread thread in threads )
			if( thread != null )
				thread.Dispose();

		Process.GetCurrentProcess().Kill();
	}

	/// <summary>
	/// Empty by default; it is the first step of the quit chain in OnClickQuit, so an override is
	/// queued before OnQuitUI.
	/// </summary>
	protected virtual IEnumerator _ExitRobotAndDisconnect()
	{
		yield break;
	}

	protected virtual void OnClickQuit()
	{
		confirmWindow.textViewer.Text = string.Format( "Quit {0} ?", applicationName );

		// Cleared so a cancel handler left from an earlier use of the shared confirm window does
		// not run here.
		confirmWindow.onCancel = null;
		confirmWindow.onOK = () =>
		{
            allowQuitting = true;
            Configuration.Save();

            // Queued after Configuration.Save, in this order: _ExitRobotAndDisconnect, OnQuitUI, a
            // 0.1 s delay and Application.Quit.
            new CoroutineRunner( this ).Add( _ExitRobotAndDisconnect() ).Add( OnQuitUI ).AddDelay( 0.1f ).Add( Application.Quit ).RunCoroutine();
		};

		// On OSX the question is skipped and the OK handler runs directly.
		if( PlatformPluginsManager.IsOSX )
		{
			confirmWindow.onOK();
		}
		else
		{
			confirmWindow.Open();
		}
	}

	/// <summary>
	/// Opens the progress window, which blocks keys through IgnoredKey, then loads the level after
	/// 0.5 s; this method does not close the window.
	/// </summary>
	public virtual void LoadLevelAsync( int level )
	{
		progressWindow.titleText.text = "Loading UI...";
		progressWindow.Open();

		new CoroutineRunner( this )
			.AddDelay( 0.5f )
			.AddLoadLevel( level )
			.RunCoroutine();
	}

	public virtual void OpenURL( string url )
	{
		Application.OpenURL( url );
	}

	/// <summary>
	/// Fits the sprite into a height-by-height square keeping the outerUV aspect: outerUV 0.2 by
	/// 0.1 gives ratio 2 and scale (height, height / 2), while 0.1 by 0.2 gives (height / 2,
	/// height); z is kept and a zero UV height is replaced by 0.0001.
	/// </summary>
	public static void RescaleSquare(UISprite sprite, float height)
	{
		float ratio = sprite.outerUV.width / (sprite.outerUV.height > 0f ? sprite.outerUV.height : 0.0001f);
		if (ratio <= 1f)
			sprite.cachedTransform.localScale = new Vector3(height * ratio, height, sprite.cachedTransform.localScale.z);
		else
			sprite.cachedTransform.localScale = new Vector3(height, height / ratio, sprite.cachedTransform.localScale.z);
	}

	/// <summary>
	/// Only records the check time: when the stored value parses and lies less than one whole day
	/// away in either direction it returns, otherwise it stores the current local time. For example
	/// 10:00 yesterday against 09:00 today is 23 hours, Days 0, so nothing changes; a missing or
	/// unparsable value is overwritten.
	/// </summary>
	protected void AutoCheckForUpdates()
	{
		string lastUpdateCheckTimeString = Configuration.GetValue( "LastUpdateCheckTime" );
		DateTime lastUpdateCheckTime;
		DateTime currentTime = DateTime.Now;

		bool parsed = DateTime.TryParse( lastUpdateCheckTimeString, out lastUpdateCheckTime );

		if( parsed == true )
		{
			TimeSpan realTimeGap = currentTime - lastUpdateCheckTime;
			int gapDays = realTimeGap.Days;

			if( Mathf.Abs( gapDays ) < 1 )
				return;
		}

		Configuration.SetValue( "LastUpdateCheckTime", currentTime.ToString() );
	}

	protected void CheckForUpdates()
	{
	}

	/// <summary>
	/// The thread showing the current native dialog; _RunWinform compares it with its own thread to
	/// notice being replaced or killed.
	/// </summary>
	private System.Threading.Thread _winformThread = null;

	/// <summary>
	/// Aborts a dialog thread still running and clears the field, which tells its waiting
	/// _RunWinform to run neither callback.
	/// </summary>
	protected void _KillWinformThread()
	{
		if( _winformThread != null && _winformThread.IsAlive )
			_winformThread.Abort();
		_winformThread = null;
	}

	/// <summary>
	/// Windows native file dialog named by key; a dialog still open is closed first. It runs on its
	/// own STA thread, and the chosen file and okAction (or cancelAction) are handled back on the
	/// main thread.
	/// Elsewhere the in-app file window stands in for it.
	/// </summary>
	protected void _OpenWinform( string key, Action okAction, Action cancelAction = null )
	{
		if( !PlatformPluginsManager.IsWindows )
		{
			_OpenFileWindow( key, okAction, cancelAction );
			return;
		}
		_KillWinformThread();

		WinForms.FileDialog dialog;
		// The key picks the dialog kind and filter, in the WinForms "label|patterns" form; an
		// unknown key throws before any thread starts.
		switch( key )
		{
		case "Open":
			dialog = new WinForms.OpenFileDialog();
			dialog.Filter = "Motion project (*.mtnx;*.mtn)|*.mtnx;*.mtn";
			break;
		case "Save":
			dialog = new WinForms.SaveFileDialog();
			dialog.Filter = "Motion project (*.mtnx)|*.mtnx";
			// The save process asks itself before replacing a file.
			( (WinForms.SaveFileDialog)dialog ).OverwritePrompt = false;
			break;
		case "OpenOffset":
			dialog = new WinForms.OpenFileDialog();
			dialog.Filter = "Offset (*.ofsx;*.ofs)|*.ofsx;*.ofs";
			break;
		case "SaveOffset":
			// Unlike Save, SaveOffset keeps the dialog's own overwrite prompt.
			dialog = new WinForms.SaveFileDialog();
			dialog.Filter = "Offset (*.ofsx)|*.ofsx";
			break;
		case "OpenDesign":
			dialog = new WinForms.OpenFileDialog();
			dialog.Filter = "Design (*.dgn)|*.dgn";
			break;
		case "OpenSkeleton":
			dialog = new WinForms.OpenFileDialog();
			dialog.Filter = "Skeleton (*.skn)|*.skn";
			break;
		case "SaveSkeleton":
			dialog = new WinForms.SaveFileDialog();
			dialog.Filter = "Skeleton (*.skn)|*.skn";
			break;
		default:
			throw new ArgumentException( "Unknown file dialog : " + key );
		}

		// Opens in the last directory; save dialogs also prefill the current project name.
		dialog.InitialDirectory = _fileDirectory;
		if( dialog is WinForms.SaveFileDialog )
			dialog.FileName = _fileName;

		StartCoroutine( _RunWinform( key, dialog, okAction, cancelAction ) );
	}

	/// <summary>
	/// WinForms dialogs need a single-threaded apartment, so ShowDialog runs on a new STA thread
	/// while this coroutine polls it each frame and the main loop keeps going; result is written by
	/// that thread and read only after it ends.
	/// </summary>
	private IEnumerator _RunWinform( string key, WinForms.FileDialog dialog, Action okAction, Action cancelAction )
	{
		WinForms.DialogResult result = WinForms.DialogResult.None;
		System.Threading.Thread thread = new System.Threading.Thread( () => result = dialog.ShowDialog() );
		thread.SetApartmentState( System.Threading.ApartmentState.STA );
		_winformThread = thread;
		thread.Start();

		while( thread.IsAlive )
			yield return null;

		// A dialog killed by _KillWinformThread runs neither action.
		if( _winformThread != thread )
			yield break;
		// Cleared so a later _KillWinformThread has nothing to abort.
		_winformThread = null;

		if( result == WinForms.DialogResult.OK )
		{
			// The fields the in-app file window's branches set, and the chosen extension that the
			// save-in-place checks read; an offset file, and the skeleton of a new motion project,
			// leave the project's name and extension alone.
			_fileFullPath = Path.GetFullPath( dialog.FileName );
			_fileDirectory = Path.GetDirectoryName( _fileFullPath );
			if( key.EndsWith( "Offset" ) == false && !( key == "OpenSkeleton" && this is GUIMain ) )
			{
				_fileName = Path.GetFileNameWithoutExtension( _fileFullPath );
				_selectedExtension = Path.GetExtension( _fileFullPath ).TrimStart( '.' );
			}
			Configuration.SetValue( "dialogPathKey", _fileDirectory );
			// The dialog is disposed before either callback runs; okAction must not be null, while
			// cancelAction may be.
			dialog.Dispose();
			okAction();
		}
		else
		{
			dialog.Dispose();
			if( cancelAction != null )
				cancelAction();
		}
	}

	/// <summary>
	/// Off Windows the in-app file window takes the native dialog's place for the same key, and
	/// sets the same fields before okAction.
	/// </summary>
	private void _OpenFileWindow( string key, Action okAction, Action cancelAction )
	{
		// Extensions come from the key's ending, for example SaveOffset gives .ofsx and .ofs, and
		// a key not ending in Offset, Design or Skeleton gets .mtnx and .mtn.
		string[] ends = key.EndsWith( "Offset" ) ? new[] { ".ofsx", ".ofs" } : key.EndsWith( "Design" ) ? new[] { ".dgn" }
			: key.EndsWith( "Skeleton" ) ? new[] { ".skn" } : new[] { ".mtnx", ".mtn" };
		bool save = key.StartsWith( "Save" );
		IFileWindow fw = PlatformPluginsManager.GetFileWindow();
		// Saving filters to the first extension only, while icons are made for every extension,
		// such as Icon_ofsx and Icon_ofs.
		fw.SetFileEndsWith( save ? new[] { ends[0] } : ends );
		fw.SetFileIcons( Array.ConvertAll( ends, e => "Icon_" + e.Substring( 1 ) ) );
		fw.SetSaveOrOpen( save );
		fw.SetCancelAction( cancelAction );
		fw.SetOkAction( delegate()
		{
			// An empty save name, or an open with FileOrDirectory false, reopens the window with
			// the save name cleared instead of calling okAction.
			if( save ? string.IsNullOrEmpty( fw.CurrentSaveName ) : !fw.FileOrDirectory )
			{
				fw.CurrentSaveName = string.Empty;
				fw.Open();
				return;
			}
			_fileFullPath = Path.GetFullPath( save ? fw.CurrentSavePath : fw.CurrentOpenPath );
			_fileDirectory = Path.GetDirectoryName( _fileFullPath );
			if( key.EndsWith( "Offset" ) == false && !( key == "OpenSkeleton" && this is GUIMain ) )
			{
				_fileName = Path.GetFileNameWithoutExtension( _fileFullPath );
				_selectedExtension = Path.GetExtension( _fileFullPath ).TrimStart( '.' );
			}
			Configuration.SetValue( "dialogPathKey", _fileDirectory );
			okAction();
		} );
		fw.Open();
	}

	/// <summary>
	/// Fills the directory from the stored dialogPathKey only when empty, so a command-line path
	/// set in OnAwake wins.
	/// </summary>
	private void _ResetFileDialogPath()
	{
		if( string.IsNullOrEmpty( _fileDirectory ) )
			_fileDirectory = Configuration.GetValue( "dialogPathKey" );
	}

	/// <summary>
	/// Mobile shows a one-second toast; desktop writes to the logger panel when one is assigned and
	/// falls back to the toast. The desktop path reads the singleton Instance, so one must exist.
	/// </summary>
	public static void Log( LogType type, string message )
	{
		if( PlatformPluginsManager.IsMobile )
		{
			switch( type )
			{
			case LogType.Notice:
				UIToastWindow.MakeToast( _noticeLogColor, _noticeTag, message, 1f );
				UIAudioManager.PlaySound( UIAudioManager.SoundType.Notice );
				break;

			case LogType.Error:
				UIToastWindow.MakeToast( _errorLogColor, _errorTag, message, 1f );
				UIAudioManager.PlaySound( UIAudioManager.SoundType.Warning );
				break;
			}
		}
		else
		{
			UILogger3 logger3 = Instance.logger;
			if( logger3 == null )
			{
				switch( type )
				{
				case LogType.Notice:
					UIToastWindow.MakeToast( _noticeLogColor, _noticeTag, message, 1f );
					UIAudioManager.PlaySound( UIAudioManager.SoundType.Notice );
					break;

				case LogType.Error:
					UIToastWindow.MakeToast( _errorLogColor, _errorTag, message, 1f );
					UIAudioManager.PlaySound( UIAudioManager.SoundType.Warning );
					break;
				}
			}
			else
			{
				switch( type )
				{
				case LogType.Notice:
					logger3.Log( _noticeLogColor, _noticeTag, message );
					UIAudioManager.PlaySound( UIAudioManager.SoundType.Notice );
					break;

				case LogType.Error:
					logger3.Log( _errorLogColor, _errorTag, message );
					UIAudioManager.PlaySound( UIAudioManager.SoundType.Warning );
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns a name not in data. A name ending in (n) with an integer n counts up from n + 1, so
	/// Walk(2) gives Walk(3), or Walk(4) when Walk(3) is taken; a space before the bracket stays,
	/// so Walk (2) gives Walk (3).
	/// </summary>
	public static string NewUniqueName( string refName, string[] data )
	{
		string unique = null;

		if( refName.EndsWith( ")" ) && refName.Contains( "(" ) )
		{
			string tmprefName = refName.Remove( refName.Length - 1 );
			string[] tmprefnames = tmprefName.Split( '(' );
			if( tmprefnames != null && tmprefnames.Length >= 2 )
			{
				tmprefName = tmprefnames[ tmprefnames.Length - 2 ];

				int plusNumber = 0;
				if( int.TryParse( tmprefnames[ tmprefnames.Length - 1 ], out plusNumber ) )
				{
					unique = string.Format( "{0}({1})", tmprefName, ++plusNumber );

					while( Array.IndexOf( data, unique ) > -1 )
					{
						unique = string.Format( "{0}({1})", tmprefName, ++plusNumber );
					}
				}
			}
		}

		// Any other name, including Run(x) whose bracket text is not an integer, gets " (1)"
		// appended, then " (2)" and so on while taken, e.g. Walk gives Walk (1).
		if( string.IsNullOrEmpty( unique ) )
		{
			int plusNumber = 0;
			unique = string.Format( "{0} ({1})", refName, ++plusNumber );

			while( Array.IndexOf( data, unique ) > -1 )
			{
				unique = string.Format( "{0} ({1})", refName, ++plusNumber );
			}
		}

		return unique;
	}
}
