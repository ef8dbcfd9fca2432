/*
 * Scales each UITexture found at Awake on this object and its children to the RelativeBase size,
 * along the axes chosen by the stretch style.
 */
using UnityEngine;

/// <summary>
/// UITexture의 Scale에 대해 Relative하게 사이즈를 조절한다. (루비 대신 쓰자)
/// </summary>
[ExecuteInEditMode]
public class RelativeTextureSize : RelativeBase {
	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	UITexture[] _uiTextures;

	//----------------------------------------------------
	// Initialize
	//----------------------------------------------------
	protected override void Awake() {
		base.Awake();

		// Gathered once in Awake, including this object's own texture, so textures added later are
		// not resized.
		_uiTextures = GetComponentsInChildren<UITexture>();
	}

	//----------------------------------------------------
	// Update / OnChangeResolution
	//----------------------------------------------------
	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;

		foreach( var texture in _uiTextures ) {
			_ForeachTexture( texture );
		}
	}

	protected void _ForeachTexture( UITexture texture ) {
		Vector3 testSize = _CalculatedSize;

		if( _style == UIStretch.Style.Horizontal ) {
			// Only the stretched axes change; the others keep their scale, and z is always reset
			// to 1.
			texture.transform.localScale = new Vector3( testSize.x, texture.transform.localScale.y, 1.0f );
		}
		else if( _style == UIStretch.Style.Vertical ) {
			texture.transform.localScale = new Vector3( texture.transform.localScale.x, testSize.y, 1.0f );
		}
		else if( _style == UIStretch.Style.Both ) {
			texture.transform.localScale = new Vector3( testSize.x, testSize.y, 1.0f );
		}
	}
}
