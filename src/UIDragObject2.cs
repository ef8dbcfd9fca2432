using UnityEngine;

/// <summary>
/// Drag handle of a window: dragging it (UICamera's OnDrag message) moves target by the pointer's
/// movement and keeps target's position inside restrictPanel's clip area (Window sets it to its
/// root's panel).
/// </summary>
public class UIDragObject2 : MonoBehaviour
{
	public Transform target;
	public UIPanel restrictPanel;

	void OnDrag(Vector2 delta)
	{
		if (target == null)
			return;

		// Screen pixels to UI units, as the lists convert their drags.
		target.localPosition += (Vector3)(delta / ScreenResolution.HeightScale);

		if (restrictPanel != null)
		{
			_Restrict();
		}
	}

	private void _Restrict()
	{
		Vector4 clip = restrictPanel.clipRange;
		if (clip.z <= 0f || clip.w <= 0f)
			return;

		Transform panelTransform = restrictPanel.transform;
		Vector3 pos = panelTransform.InverseTransformPoint(target.position);
		pos.x = Mathf.Clamp(pos.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f);
		pos.y = Mathf.Clamp(pos.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f);
		target.position = panelTransform.TransformPoint(pos);
	}
}
