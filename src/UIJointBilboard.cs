/*
 * A 3D UI button that draws lines to other joint bilboards through a LineEffector on the same
 * object, reusing an existing one or adding one on awake.
 */
using UnityEngine;

public class UIJointBilboard : UI3DButton {
	public LineEffector lineEffector;
	public SkeletonResource resource;

	#region Unity API
	protected override void OnAwake() {
		base.OnAwake();
		resource = SingletonBase<SkeletonResource>.Instance;
		lineEffector = GetComponent<LineEffector>();
		if(lineEffector == null) {
			lineEffector = gameObject.AddComponent<LineEffector>();
		}
	}
	#endregion

	#region Public API
	/// <summary>
	/// 清除所有相关线段
	/// </summary>
	public void Clear() {
		lineEffector.Clear();
	}
	/// <summary>
	/// 连接至目标
	/// </summary>
	/// <param name="target">目标</param>
	public void LinkTo(UIJointBilboard target) {
		// The line sits behind the target (z 100, since drawScreenTop is false) and widens from
		// 0.005 here to 0.04 at the target; indices follow the order of LinkTo calls.
		lineEffector.Add(CachedTransform, target.CachedTransform, resource.lineMaterial, false)
					.SetColor(resource.lineColor, resource.lineColor)
					.SetWidth(0.005f, 0.04f);
	}
	public void SetColor(int idx, Color start, Color end) {
		lineEffector.SetColor(idx, start, end);
	}
	public void SetWidth(int idx, float width) {
		lineEffector.SetWidth(idx, width, width);
	}
	#endregion
}
