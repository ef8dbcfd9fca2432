/*
 * Scales each UISprite found at Awake on this object and its children to the RelativeBase size,
 * along the stretch style's axes. It can also add a widget collider afterwards. Toggling
 * _updateCollider sets _doUpdate, so the change is handled like a size change.
 */
using UnityEngine;

/// <summary>
/// UISprite의 Scale에 대해 Relative하게 사이즈를 조절한다. (루비 대신 쓰자)
/// </summary>
[ExecuteInEditMode]
public class RelativeSpriteSize : RelativeBase {
	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	[SerializeField]
	protected bool _updateCollider;
	protected bool _prevUpdateCollider;

	protected UISprite[] _sprites;
	
	//----------------------------------------------------
	// Initialize
	//----------------------------------------------------
	protected override void Awake() {
		base.Awake();

		// Collected once, so sprites added later are not resized; this also returns the object's
		// own sprite and skips inactive ones.
		_sprites = GetComponentsInChildren<UISprite>();
	}

	//----------------------------------------------------
	// Update / OnChangeResolution
	//----------------------------------------------------
	protected override void Update() {
		base.Update();

		if( _updateCollider != _prevUpdateCollider ) {
			_prevUpdateCollider = _updateCollider;
			_doUpdate = true;
		}
	}

	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;

		foreach( var sprite in _sprites ) {
			_ForeachSprite( sprite );
		}
		if( _updateCollider )
			NGUITools.AddWidgetCollider( this.gameObject );
	}
	
	private void _ForeachSprite( UISprite sprite ) {
		Vector3 testSize = _CalculatedSize;

		if( _style == UIStretch.Style.Horizontal ) {
			// The axis outside the style keeps its scale, and z is always set to 1.
			sprite.transform.localScale = new Vector3( testSize.x, sprite.transform.localScale.y, 1.0f );
		}
		else if( _style == UIStretch.Style.Vertical ) {
			sprite.transform.localScale = new Vector3( sprite.transform.localScale.x, testSize.y, 1.0f );
		}
		else if( _style == UIStretch.Style.Both ) {
			sprite.transform.localScale = new Vector3( testSize.x, testSize.y, 1.0f );
		}
	}
}
