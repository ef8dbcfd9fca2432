/*
 * Keeps a UI element pinned over a 3D transform. Reposite projects transform3D through the Root3D
 * camera on the same layer, maps that screen point into the UI camera's world space, and places
 * the element there, with a depth taken from the camera distance. It runs in LateUpdate when the
 * target moves or after ForceReposite, and also when Root3D broadcasts Reposite. When the target
 * is behind the camera, or the camera is off, the collider and child widgets are disabled.
 */
using UnityEngine;


[ExecuteInEditMode]
public abstract class UI3DBilboardBase : UIControlBase 
{
	public int depth;
	public Camera camera3D;
	public Camera cameraUI;
	public Transform transform3D;
	
	private Vector3 _prev3DObjectPos;
	private UIWidget[] widgets;
	private bool _forcedReposite = false;
	
	protected override void OnAwake()
	{
		Refresh();
	}

	protected override void OnStart ()
	{ }
	
	protected override void OnLateUpdate()
	{
		if(_forcedReposite)
		{
			_forcedReposite = false;
			Reposite();
		}
		
		if(transform3D == null) return;
		
		if(transform3D.position != _prev3DObjectPos)
		{
			Reposite();
		}
	}
	
	protected override void OnUpdate()
	{}

	public void ForceReposite()
	{
		_forcedReposite = true;
	}

	private bool _prevIsVisible = true;

	public void Reposite()
	{
		// Transform
		if(transform3D == null) return;
			
		// Recorded before the camera and visibility checks, so LateUpdate stops retrying until the
		// target moves again.
		_prev3DObjectPos = transform3D.position;
		
		// Camera
		_InitCamera();
		if(camera3D == null) return;
		
		// Set reposite
		Vector3 screenPointTestPosition = camera3D.WorldToScreenPoint(transform3D.position);
		// A positive z means the point lies in front of the camera.
		bool isVisible = camera3D.gameObject.activeInHierarchy && camera3D.enabled && screenPointTestPosition.z > 0;
		// Two hidden results in a row return early, so widgets are disabled once when visibility
		// is lost, not every call.
		if(_prevIsVisible == false && isVisible == false)
		{
			return;
		}
		_prevIsVisible = isVisible;

		float cameraDistance = Vector3.Distance(camera3D.transform.position, transform3D.position);
		// E.g. a target 12.4 units away gives depth 12, used as the local z and in widget depth.
		depth = Mathf.RoundToInt(cameraDistance);
		
		Vector3 bilboardPos = cameraUI.ScreenToWorldPoint(screenPointTestPosition);

		Vector3 localPos = CachedTransform.parent.InverseTransformPoint(bilboardPos);
		
		CachedTransform.localPosition = new Vector3(localPos.x, localPos.y, depth);
		
		
		Collider o = collider;
		if(o != null)
		{
			o.enabled = _prevIsVisible;
		}
		
		if(widgets == null || widgets.Length == 0)
			widgets = GetComponentsInChildren<UIWidget>();
		
		if(widgets == null) return;
		
		for(int i = 0; i < widgets.Length; i++)
		{
			UIWidget w = widgets[i];
					
			if(w) w.enabled = _prevIsVisible;
			
			if(o == null && w != null)
			{	
				Collider c = w.collider;
				if(c != null)
				{
					c.enabled = _prevIsVisible;
				}
			}

			//depth
			if(w != null)
			{
				// Negated sum of camera distance and the widget's own local z. For example,
				// distance 12 and z 3 give -15, while a nearer billboard at distance 5 gives -8,
				// so nearer billboards draw on top.
				w.depth = -(depth + (int)w.transform.localPosition.z);
			}
		}
	}
	
	/// <summary>
	/// Checks the perspective camera before the orthographic one; with no layer match, camera3D
	/// becomes null and Reposite stops.
	/// </summary>
	private void _InitCamera()
	{
		int objLayer = transform3D.gameObject.layer;
		if(SingletonBase<Root3D>.Instance.camera3D.gameObject.layer == objLayer)
		{
			camera3D = SingletonBase<Root3D>.Instance.camera3D;
		}
		else if(SingletonBase<Root3D>.Instance.caemra3DOrthographic.gameObject.layer == objLayer)
		{
			camera3D = SingletonBase<Root3D>.Instance.caemra3DOrthographic;
		}
		else
		{
			camera3D = null;
		}

		cameraUI = SingletonBase<Root3D>.Instance.cameraUI;
	}
}
