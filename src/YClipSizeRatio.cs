/*
 * Sets a UIPanel's clip height to _ratio times its clip width, keeping the centre and width, when
 * RatioBase sees the ratio or the resolution time change. With a ratio of 0.5 and a width of 400,
 * the height becomes 200.
 */
using UnityEngine;

/// <summary>
/// Ratio Clipping 을 Y(Height) 기준으로 계산한다
/// </summary>
[ExecuteInEditMode]
public class YClipSizeRatio : RatioBase {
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
		                               _Panel.clipRange.z, _ratio * _Panel.clipRange.z );
	}
}
