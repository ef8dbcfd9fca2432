/*
 * Each frame while ViewPortRoot has an open viewport, sets the panel's clip rectangle from the
 * viewport's local position and its background's scale, so content is clipped to that viewport.
 * UI3DBilboardRoot uses the window field to close and reopen this clip's window.
 */
using UnityEngine;

public class UI3DBilboardClip : MonoBehaviour 
{
	public UIPanel panel;
	public UI3DWindow window;

	private void Awake()
	{
		if(window == null)
			window = GetComponent<UI3DWindow>();
	}

	void Update () 
	{
		UI3DViewPort viewPort = SingletonBase<ViewPortRoot>.Instance.OpenedViewPort;
		if(viewPort != null)
		{
			Vector2 viewportPos = (Vector2)viewPort.transform.localPosition;
			Vector2 viewportScale = (Vector2)viewPort.background.transform.localScale;
			panel.clipRange = new Vector4(viewportPos.x, viewportPos.y, viewportScale.x, viewportScale.y);
		}
	}
}
