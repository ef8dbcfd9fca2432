/*
 * Sizes a UIPanel's clip from the RelativeBase size so the clip's top-left corner sits at the
 * panel origin. At the end of the frame it then moves this object to transformPoint's local x and
 * y. With autoUpdate on it repeats every frame, but only in play mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class RelativeDeltaClipSize : RelativeBase {
	public Transform transformPoint;
	
	public bool autoUpdate;

	private UIPanel _panel;


	protected UIPanel _Panel {
		get
		{
			if( _panel == null )
				_panel = GetComponent<UIPanel>();
			
			return _panel;
		}
	}

	protected override void Awake() {
		base.Awake();
	}

	protected override void Update() {
		base.Update();

		if( autoUpdate == false )
			return;

		if( enabled == true &&
		    Application.isPlaying == true ) {
			OnChangeResolution();
		}
	}

	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;

		// Captured before the coroutine starts and keeps this object's own z; transformPoint must
		// be set, or this line throws.
		Vector3 position = new Vector3( transformPoint.localPosition.x, transformPoint.localPosition.y, this.transform.localPosition.z );
		Vector4 clipRange = _Panel.clipRange;
		Vector2 calculatedSize = _CalculatedSize;

		// Negating (w * -0.5, h * 0.5) gives (w/2, -h/2), so 400 by 300 yields (200, -150); the
		// Vector3 is narrowed to a Vector2.
		Vector2 offset = -new Vector3( calculatedSize.x * -0.5f, calculatedSize.y * 0.5f );
		
		if( _style == UIStretch.Style.Horizontal )
			_Panel.clipRange = new Vector4( offset.x, clipRange.y, calculatedSize.x, clipRange.w );
		else if( _style == UIStretch.Style.Vertical )
			_Panel.clipRange = new Vector4( clipRange.x, offset.y, clipRange.z, calculatedSize.y );
		else if( _style == UIStretch.Style.Both )
			_Panel.clipRange = new Vector4( offset.x, offset.y, calculatedSize.x, calculatedSize.y );

		StartCoroutine( _LateUpdatePosition( position ) );
	}

	IEnumerator _LateUpdatePosition( Vector3 position ) {
		yield return new WaitForEndOfFrame();
		
		gameObject.transform.localPosition = position;
	}
}
