/*
 * Sets a UIPanel's clip width to _ratio times its clip height, keeping the centre and height, when
 * RatioBase sees the ratio or the resolution time change. With a ratio of 1.5 and a height of 200,
 * the width becomes 300.
 */
using UnityEngine;

/// <summary>
/// Ratio Clipping을 X(Width) 기준으로 계산한다.
/// </summary>
[ExecuteInEditMode]
public class XClipSizeRatio : RatioBase {
	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	UIPanel _panel;

	//----------------------------------------------------
	// Properties
	//----------------------------------------------------
	protected UIPanel _Panel {
		get
		{
			if( _panel == null ) {
				_panel = GetComponent<UIPanel>();
			}
			return _panel;
		}
	}

	//----------------------------------------------------
	// Update
	//----------------------------------------------------
	public override void OnChangeResolution() {
		base.OnChangeResolution();
		
		if( enabled == false )
			return;
		
		_Panel.clipRange = new Vector4( _Panel.clipRange.x, _Panel.clipRange.y,
		                               _ratio * _Panel.clipRange.w, _Panel.clipRange.w );
	}
}
