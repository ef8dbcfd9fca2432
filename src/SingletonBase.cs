using UnityEngine;

/// <summary>
/// Base of the components the scene holds once. Instance is the one live object of T (a derived
/// class counts, so SingletonBase&lt;GUIMainBase&gt;.Instance is the GUIMain or SkeletonEditorGUI
/// of the scene); a T the scene lacks is made on its own object. Subclasses hook the Unity
/// messages through OnAwake, OnStart, OnUpdate and OnApplicationQuit.
/// </summary>
public class SingletonBase<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			if( _instance == null )
			{
				_instance = FindObjectOfType( typeof( T ) ) as T;

				// An abstract T (GUIMainBase) cannot be made; it is the scene's to provide.
				if( _instance == null && typeof( T ).IsAbstract == false )
					_instance = new GameObject( typeof( T ).Name ).AddComponent< T >();
			}

			return _instance;
		}
	}

	protected void Awake()
	{
		// The first live object stays the instance.
		if( _instance == null )
			_instance = this as T;

		OnInitialize();
	}

	private bool _isInitialized = false;

	/// <summary>
	/// The one-time awake, run early for an instance first reached through a static lookup
	/// (GUIMain.Main) before the scene woke it; the later Awake skips it.
	/// </summary>
	protected void OnInitialize()
	{
		if( _isInitialized )
			return;
		_isInitialized = true;
		OnAwake();
	}

	protected void Start()
	{
		OnStart();
	}

	protected void Update()
	{
		OnUpdate();
	}

	protected void OnDestroy()
	{
		if( _instance == this )
			_instance = null;
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnUpdate()
	{
	}

	protected virtual void OnApplicationQuit()
	{
	}
}
