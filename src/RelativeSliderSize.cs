/*
 * Resizes a UISlider and its sprites from the RelativeBase size. The slider's full size and the
 * background take the size, the foreground is thinned across the slide axis, and the thumb gets a
 * fraction of the length. At the end of the frame a coroutine fits the box collider to the
 * background and forces the slider to refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UISlider))]
[ExecuteInEditMode]
public class RelativeSliderSize : RelativeBase {
	//----------------------------------------------------
	// Serialize Fields
	//----------------------------------------------------
	public UISprite background;
	public UISprite foreground;
	public UISprite thumb;
	UISlider _slider;

	public int backgroundPerThumbSize = 10;
	public float foregroundOffset = 0.98f;
	
	//----------------------------------------------------
	// Initialize
	//----------------------------------------------------
	protected override void Awake() {
		base.Awake();
		
		_slider = GetComponent<UISlider>();
	}
	
	//----------------------------------------------------
	// Update / OnChangeResolution
	//----------------------------------------------------
	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;

		Vector2 testSize = Vector2.one;

		// Horizontal and Vertical styles keep the other axis from the slider's current full size;
		// any other style leaves the size at (1, 1).
		if( _style == UIStretch.Style.Horizontal )
			testSize = new Vector2( _CalculatedSize.x, _slider.fullSize.y );
		else if( _style == UIStretch.Style.Vertical )
			testSize = new Vector2( _slider.fullSize.x, _CalculatedSize.y );
		else if( _style == UIStretch.Style.Both )
			testSize = _CalculatedSize;
		
		_slider.fullSize = testSize;

		if( background != null )
			background.transform.localScale = testSize;
		
		if( foreground != null ) {
			switch( _slider.direction ) {
			case UISlider.Direction.Horizontal:
				// With a 300 by 20 size and a factor of 0.98, the foreground becomes 300 by 19.6.
				foreground.transform.localScale = new Vector3( testSize.x, testSize.y * foregroundOffset, 1.0f );
				break;
			case UISlider.Direction.Vertical:
				foreground.transform.localScale = new Vector3( testSize.x * foregroundOffset, testSize.y, 1.0f );
				break;
			}
		}

		// The thumb length is the slider length divided by backgroundPerThumbSize, so 300 over 10
		// gives 30; a value of zero or less leaves the thumb unchanged.
		if( thumb != null && backgroundPerThumbSize > 0 ) {
			switch( _slider.direction ) {
			case UISlider.Direction.Horizontal:
				thumb.transform.localScale = new Vector3( testSize.x / (float)backgroundPerThumbSize, testSize.y, 1.0f );
				break;
			case UISlider.Direction.Vertical:
				thumb.transform.localScale = new Vector3( testSize.x, testSize.y / (float)backgroundPerThumbSize, 1.0f );
				break;
			}
		}

		StartCoroutine( _LateUpdateSlider() );
	}

	IEnumerator _LateUpdateSlider() {
		// BoxCollider크기를 background에 맞게 변경.
		yield return new WaitForEndOfFrame();
		BoxCollider collider = NGUITools.AddWidgetCollider( gameObject );
		if( background != null )
			collider.size = background.transform.localScale;
		switch( _slider.direction ) {
		case UISlider.Direction.Horizontal:
			// Shifting the centre by half the size puts the collider's edge at the object origin,
			// so a width of 300 gives a centre x of 150.
			collider.center = new Vector3( collider.size.x * 0.5f, 0.0f, 0.0f );
			break;
		case UISlider.Direction.Vertical:
			collider.center = new Vector3( 0.0f, collider.size.y * 0.5f, 0.0f );
			break;
		}
		
		// Update
		_slider.ForceUpdate();
	}
}
