/// <summary>
/// 비율 계산하는 Object의 Height값에 대해 비율대로의 ScaleX를 지정한다.
/// </summary>
using UnityEngine;

[ExecuteInEditMode]
public class XSizeRatio : RatioBase {
	//----------------------------------------------------
	// Update
	//----------------------------------------------------
	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;
		
		// The x scale becomes ratio times the y scale. For example, 2 x 50 gives 100.
		transform.localScale = new Vector3( _ratio * transform.localScale.y,
		                                   transform.localScale.y,
		                                   transform.localScale.z );
	}
}
