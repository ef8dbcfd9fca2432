using UnityEngine;

/// <summary>
/// 비율 계산하는 Object의 Width값에 대해 비율대로의 ScaleY를 지정한다.
/// </summary>
[ExecuteInEditMode]
public class YSizeRatio : RatioBase {
	//----------------------------------------------------
	// Update
	//----------------------------------------------------
	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;
		
		// The y scale becomes ratio times the x scale. For example, 0.5 x 200 gives 100.
		transform.localScale = new Vector3( transform.localScale.x,
		                                   _ratio * transform.localScale.x,
		                                   transform.localScale.z );
	}
}
