/*
 * Singleton hub for the 3D view, holding the cameras, billboard window, observer and camera
 * controller that other components reach through SingletonBase<Root3D>.Instance. On awake, and
 * whenever Refresh is called, it applies layerMask to the perspective camera and wires an Object3D
 * on every collider under object3D to the observer. Each update it rebroadcasts Reposite to the
 * billboards when the perspective camera has moved. It also reorders and toggles the cameras and
 * switches to flat textures and labels for low-end mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Root3D : SingletonBase<Root3D>
{
	public Camera camera3D;
	public Camera caemra3DOrthographic;
	public Camera cameraUI;
	public Transform object3D;
	public GameObject offsetBackground;
	public WindowRoot bilboardWindowRoot;
	public Object3DObserver object3DObserver;
	public UI3DCameraController camera3DController;
	public UITexture[] lowEndModeTextures;
	public UILabel[] lowEndModeLabels;
	public Texture defaultTexture;
	public LayerMask layerMask = -1;
	public enum CameraDepthMode
	{
		Perspective_Orthographic,
		Orthographic_Perspective
	}
	/// <summary>
	/// Reports false rather than throwing when the singleton or its observer is missing.
	/// </summary>
	public static bool IsMultiTouching	
	{
		get
		{		
			try
			{
				return SingletonBase<Root3D>.Instance.object3DObserver.IsMultiTouching;
			}
			catch(System.Exception )
			{
				return false;
			}
		}
	}
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		Refresh();
	}
	
	
	private Vector3 _prevCamera3DPos;
	private Vector3 _prevObject3DPos;
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
		
		// Billboards are repositioned only on frames where the perspective camera moved;
		// DontRequireReceiver lets children without Reposite be skipped.
		if(camera3D != null && _prevCamera3DPos != camera3D.transform.position)
		{
			_prevCamera3DPos = camera3D.transform.position;
			bilboardWindowRoot.BroadcastMessage("Reposite", SendMessageOptions.DontRequireReceiver);
			
		}
		
		
		if(object3D != null && _prevObject3DPos != object3D.position)
		{
			_prevObject3DPos = object3D.position;
		}
	}


	
	/// <summary>
	/// Returns early without a perspective camera, so nothing is wired in that case. Existing
	/// Object3D components are reused, so repeated calls add no duplicates. Colliders added later
	/// are picked up only on the next call.
	/// </summary>
	public void Refresh()
	{
		if(camera3D == null) return;
			
		camera3D.cullingMask = layerMask;
		
		// Object3DObserver;
		if(object3DObserver == null)
		{
			object3DObserver = GetComponent<Object3DObserver>();
			if(object3DObserver == null)
				Debug.LogError("Object3DObserver가 해당 오브젝트에 존재하지 않습니다. " + name);
		}
		
		// Object3D 생성 밑 업뎃
		foreach(Collider c in object3D.GetComponentsInChildren<Collider>())
		{
			Object3D o3d = c.GetComponent<Object3D>();
			if(o3d == null) 
				o3d = c.gameObject.AddComponent<Object3D>();
			
			o3d.observer = object3DObserver;
		}
		
	}
	
	public void OpenBackground()
	{
		
		offsetBackground.renderer.enabled = true;
	}
	
	public void CloseBackground()
	{
		offsetBackground.renderer.enabled = false;
	}

	/// <summary>
	/// Cameras with higher depth draw later, on top. Orthographic_Perspective puts the orthographic
	/// camera at -2 over the perspective one at -3; the other mode reverses them.
	/// </summary>
	public void Switch3DDepth(CameraDepthMode depthMode)
	{
		switch(depthMode)
		{
		case CameraDepthMode.Orthographic_Perspective:
			caemra3DOrthographic.depth = -2;
			camera3D.depth = -3;
			break;
		case CameraDepthMode.Perspective_Orthographic:
			caemra3DOrthographic.depth = -3;
			camera3D.depth = -2;
			break;
		}
	}
	
	public void CameraOn()
	{
		_SetCameraActive(true);
	}
	
	public void CameraOff()
	{
		_SetCameraActive(false);
	}
	
	private void _SetCameraActive(bool active)
	{
		if(camera3D != null)
			camera3D.enabled = active;
		
		if(caemra3DOrthographic != null)
			caemra3DOrthographic.enabled = active;
	}

	/// <summary>
	/// Deactivates both 3D camera objects when active is true and enables the flat substitutes. The
	/// billboards are then repositioned, and those whose camera is inactive hide themselves.
	/// </summary>
	public void SetLowEndMode(bool active)
	{
		camera3D.gameObject.SetActive(!active);
		caemra3DOrthographic.gameObject.SetActive(!active);
		
		foreach(UITexture lowEndModeTexture in lowEndModeTextures)
		{
			lowEndModeTexture.enabled = active;
		}
		foreach(UILabel lowEndModeLabel in lowEndModeLabels)
		{
			lowEndModeLabel.enabled = active;
		}

		bilboardWindowRoot.BroadcastMessage("Reposite", SendMessageOptions.DontRequireReceiver);
	}

	public void SetLowEndTexture(Texture2D texture)
	{
		// A null texture falls back to defaultTexture.
		if(texture == null)
		{
			foreach(UITexture lowEndModeTexture in lowEndModeTextures)
			{
				lowEndModeTexture.mainTexture = defaultTexture;
			}
		}
		else
		{
			foreach(UITexture lowEndModeTexture in lowEndModeTextures)
			{
				lowEndModeTexture.mainTexture = texture;
			}
		}
	}
}
