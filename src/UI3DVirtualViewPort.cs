/*
 * Stands in for a UI3DViewPort. When this object's local position or scale changes, Refresh copies
 * its scale to the viewport background and its x and y to the viewport, then broadcasts Refresh.
 * It also receives pointer messages and feeds them into Root3D's observer and camera controller.
 * Presses are forwarded by raycast to 3D objects and start or end drags and multi-touch. The
 * billboard window is held at bilboardActiveDepth on z every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UI3DVirtualViewPort : MonoBehaviour
{
	public UI3DViewPort viewPort;
	public Window bilboardWindow;

	public Root3D Root
	{
		get { return SingletonBase<Root3D>.Instance; }
	}

	private Vector3 _prevPosition;
	private Vector3 _prevScale;


	private void Update()
	{
		if(viewPort == null)
			return;
		
		// Position and scale are checked separately, so a frame that changes both refreshes twice.
		if(_prevPosition != transform.localPosition)
		{
			Refresh();
			_prevPosition = transform.localPosition;

		}

		if(_prevScale != transform.localScale)
		{
			Refresh ();
			_prevScale = transform.localScale;
		}
		
		if(bilboardWindow != null)
		{
			if(bilboardWindow.transform.localPosition.z != bilboardActiveDepth)
			{
				bilboardWindow.transform.localPosition = new Vector3(bilboardWindow.transform.localPosition.x, bilboardWindow.transform.localPosition.y, bilboardActiveDepth);
			}
		}
	}

	int buttonIndex = PlatformPluginsManager.IsMobile ? 0 : 1;
	
	private void OnScroll(float mount)
	{
		Root.camera3DController.OnScroll(mount);
	}

	private void OnDrag(Vector2 dragMount)
	{
		if(!gameObject.activeInHierarchy) return;
		
		if(Input.touchCount >= 2)
		{
			// Unlike the observer's own LateUpdate, two touches here start multi-touch without
			// checking the hovered layer.
			Root.object3DObserver.IsMultiTouching = true;
			
			if(Root.object3DObserver.IsMultiTouching)
			{
				Root.object3DObserver.MultiTouchProcess();
			}
		}
		else
		{
			bool isDragging = Input.GetMouseButton(buttonIndex);
			if(PlatformPluginsManager.IsMobileEmulation)
			{
				if(Input.touchCount == 0)
				{
					if(Root.object3DObserver.IsDragging)
					{
						Root.object3DObserver.IsDragging = false;
						Root.object3DObserver.IsMultiTouching = false;
					}
					
					return;
				}
			}
			else
			{
				
				float mouseWheel = Input.GetAxis("Mouse ScrollWheel");
				if(mouseWheel != 0)
				{
					Root.camera3DController.OnScroll(mouseWheel);
				}
			}
			
			Root.object3DObserver.IsMultiTouching = false;

			if(Root.object3DObserver.IsDragging && isDragging)
			{
				Root.object3DObserver.DragProcess();
			}
		}
	}

	public float bilboardActiveDepth = -400;

	private void OnPress(bool pressed)
	{
		// Forwarding happens only while buttonIndex is not held; the object hit under the mouse
		// receives the same OnPress message and flag.
		if(!Input.GetMouseButton(buttonIndex))
		{
			Ray ray = Root.camera3D.ScreenPointToRay(Input.mousePosition);
		
			RaycastHit hitInfo;
			if(Physics.Raycast(ray, out hitInfo))
			{
				hitInfo.transform.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// Pressing with two or more touches starts multi-touch, otherwise a drag; releasing ends
		// both.
		if(pressed)
		{
			if(Input.touchCount >= 2)
			{
				Root.object3DObserver.IsMultiTouching = true;
			}
			else
			{
				Root.object3DObserver.IsDragging = true;
			}
		}
		else 
		{
			Root.object3DObserver.IsMultiTouching = false;
			Root.object3DObserver.IsDragging = false;
		}
	}

	private void OnDisable()
	{
		if(bilboardWindow != null)
		{
			bilboardWindow.Root.Refresh();
		}
	}
	
	/// <summary>
	/// The viewport keeps its own z; only x and y follow this object.
	/// </summary>
	public void Refresh()
	{
		viewPort.background.transform.localScale = transform.localScale;
		viewPort.transform.position = new Vector3(transform.position.x, transform.position.y, viewPort.transform.position.z);
		viewPort.BroadcastMessage ("Refresh", SendMessageOptions.DontRequireReceiver);
	}
}
