/*
 * Singleton that compares the screen size each frame and runs onScreenResize on a change. The
 * handler from OnAwake keeps the design aspect: on Android and iOS a screen narrower than the
 * design ratio gets a taller design height, elsewhere a too narrow window is widened, then every
 * 3D viewport and the focused text editor are reset. Static properties convert screen pixels to
 * design units, and OnGUI can show the frame rate and a short log.
 */
using UnityEngine;
using System;
using System.Text;

public class ScreenResolution : SingletonBase< ScreenResolution >
{
	/// <summary>
	/// Both directions do nothing unless isLogging, copied from logger in OnAwake. Setting prepends
	/// a timestamped line; past max characters the text is cut to exactly max, keeping the first
	/// max - 1 characters and the old last one, e.g. 520 characters lose the 20 starting at index
	/// 499.
	/// </summary>
	public static string Log
	{
		get
		{
			if( isLogging == true )
				return logBuilder.ToString();
			else
				return String.Empty;
		}

		set
		{
			if( isLogging == true )
			{
				value = string.Format( "{0} : {1}\n", DateTime.Now.ToString(), value );
				logBuilder.Insert( 0, value );

				if( logBuilder.Length > max )
					logBuilder = logBuilder.Remove( max - 1, logBuilder.Length - max );
			}
		}
	}

	public bool fpsView = true;
	public bool logger = false;
	public UIRoot rootUI;
	public UICamera cameraUI;

	[SerializeField] private Vector2 _resolutionSize = new Vector2( 1024f, 768f );

	/// <summary>
	/// Design width over height, for example 1024 / 768 ≈ 1.333.
	/// </summary>
	private float _miniumRatio;
	private Rect _framePerSecondRect = new Rect( 0f, 0f, 100f, 30f );

	private float _framePerSeconds;
	private static bool isLogging;

	/// <summary>
	/// Starting at 0 makes the first OnUpdate see a change and run onScreenResize once.
	/// </summary>
	private int lastScreenWidth = 0;
	private int lastScreenHeight = 0;

	public Action onScreenResize;

	#region Public Properties
	private static StringBuilder logBuilder = new StringBuilder();
	protected static int max = 500;

	protected Rect _LoggerRect
	{
		get
		{
			return new Rect( 0f, lastScreenHeight - 100f, lastScreenWidth, 100f );
		}
	}

	public static Vector2 SceneSize
	{
		get
		{
			return Instance._resolutionSize;
		}
	}

	public static Vector2 ScreenSize
	{
		get
		{
			return new Vector2( UnityEngine.Screen.width, UnityEngine.Screen.height );
		}
	}

	/// <summary>
	/// Position relative to the screen center in design units: on a 1536 by 1152 screen with design
	/// height 768, HeightScale is 1.5 and a touch at (1000, 600) gives about (154.7, 16).
	/// </summary>
	public static Vector2 LastTouchPosition
	{
		get
		{
			return ( UICamera.lastTouchPosition - ScreenSize * 0.5f ) / HeightScale;
		}
	}

	/// <summary>
	/// 좌표 기준 (해상도비 x, 0)
	/// </summary>
	public static float SceneRatio
	{
		get
		{
			if( SceneSize.y > 0 )
				return SceneSize.x / SceneSize.y;

			Debug.LogError( "Resolution Size가 설정되지 않았습니다. " + SceneSize );
			return 1;
		}
	}

	public static float HeightScale
	{
		get
		{
			return ScreenSize.y / SceneSize.y;
		}
	}
	#endregion

	protected override void OnAwake()
	{
		isLogging = logger;

		base.OnAwake();

		//창 크기를 강제로 맞춤. 

		_miniumRatio = _resolutionSize.x / _resolutionSize.y;

		//화면 크기 변경 이벤트 워크어라운드
		Vector2 resolutionSize = _resolutionSize;
		// The handler computes from the saved original size, so repeated resizes never build on an
		// already adjusted _resolutionSize.
		onScreenResize +=
			() =>
			{
				// Narrow means below the design ratio: design 1024 by 768 on a 1080 by 2160 screen
				// gives ratio 0.5, adjustheight 1024 / 1080 ≈ 0.948 and design height 2048.
				if( Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer )
				{
					float tmpratio = ( float )Screen.width / ( float )Screen.height;
					bool isNarrowScreen = _miniumRatio > tmpratio;

					if( isNarrowScreen )
					{
						float adjustheight = resolutionSize.x / Screen.width;

						_resolutionSize.x = resolutionSize.x;
						_resolutionSize.y = Screen.height * adjustheight;
						rootUI.manualHeight = ( int )_resolutionSize.y;

						Debug.LogWarning( "isNarrowScreen _resolutionSize : " + resolutionSize + " : " + _resolutionSize + ":" + adjustheight );
					}
					else
					{
						_resolutionSize.x = resolutionSize.x;
						_resolutionSize.y = resolutionSize.y;
						rootUI.manualHeight = ( int )resolutionSize.y;
					}
				}
				else
				{
					// Needed width is height times the ratio, e.g. 900 high at 1.333 needs 1200,
					// so a 1000-wide window becomes 1200 by 900 windowed.
					int adjustScreenHeight = Mathf.RoundToInt( Screen.height * _miniumRatio );
					if( Screen.width < adjustScreenHeight )
					{
						Debug.Log( "Resize Screen true" );
						Screen.SetResolution( adjustScreenHeight, Screen.height, false ); //윈도우 사이즈 강제 조절
					}
					else
					{
						Debug.Log( "Resize Screen false" );
					}
				}

				//8월 5일, 이슈 참조
				foreach( UI3DViewPort viewPort in ViewPortRoot.Instance._viewPorts )
					viewPort.Reset();

				//텍스트 에디트 초기화
				if( UITextEditor.FocusedTextEditor != null )
					UITextEditor.FocusedTextEditor.UpdateSize();
			};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		if( fpsView == true )
			_framePerSeconds = 1f / Time.deltaTime;

		_UpdateScreenSize();
	}

	protected void OnGUI()
	{
		if( fpsView == true )
		{
			GUI.color = Color.red;
			GUI.Label( _framePerSecondRect, _framePerSeconds.ToString() );
		}

		if( logger == true )
		{
			GUI.color = Color.white;
			GUI.TextArea( _LoggerRect, Log );
		}
	}

	private void _UpdateScreenSize()
	{
		if( lastScreenWidth != Screen.width || lastScreenHeight != Screen.height )
		{
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;

			if( onScreenResize != null )
				onScreenResize();
		}
	}
}
