/*
 * Fits a UILabel to the RelativeBase size by setting its line width and line count. Whenever the
 * drawn text differs in length from the full text, it shows a separate "..." label beside it. That
 * ellipsis label is created on demand as the label's sibling and copies its font, colours and
 * effect. It is destroyed when the text fits again or this component is destroyed.
 */
using UnityEngine;

/// <summary>
/// UILabel을 Panel Area에 대해 Relative하게 사이즈를 조절한다. (루비 대신 쓰자)
/// </summary>
[RequireComponent(typeof(UILabel))]
[ExecuteInEditMode]
public class RelativeLabelSize : RelativeBase {
	//--------------------------------------------------
	// Fields
	//--------------------------------------------------
	const string mark = "...";
	public bool autoUpdateEllipsis = false;
	[SerializeField] UILabel _ellipsis;

	UILabel _label;
	/// <summary>
	/// Holds the text length seen by the last UpdateEllipsis, so Update skips the check while the
	/// length is unchanged.
	/// </summary>
	int _prevRealLength = 0;

	//----------------------------------------------------
	// Initialize
	//----------------------------------------------------
	protected override void Awake() {
		base.Awake();
		_label = GetComponent<UILabel>();
	}

	//----------------------------------------------------
	// Update / OnChangeResolution
	//----------------------------------------------------
	protected override void Update() {
		base.Update();

		if( autoUpdateEllipsis ) {
			if( _prevRealLength != _label.text.Length ) {
				UpdateEllipsis();
			}
		}
	}

	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;

		Vector2 calculatedSize = _CalculatedSize;

		if( _style == UIStretch.Style.Horizontal ) {
			_label.lineWidth = (int)calculatedSize.x;
		}
		else if( _style == UIStretch.Style.Vertical ) {
			// The height is divided by the x scale to count lines, so a height of 120 at scale 24
			// allows 5 lines.
			_label.maxLineCount = (int)(calculatedSize.y / _label.transform.localScale.x);
		}
		else if( _style == UIStretch.Style.Both ) {
			_label.lineWidth = (int)calculatedSize.x;
			_label.maxLineCount = (int)(calculatedSize.y / _label.transform.localScale.x);
		}

		UpdateEllipsis();
	}

	void OnDestroy() {
		if( _ellipsis != null ) {
			// Destroy cannot be used outside play mode in the editor, so a SelfDestruction
			// component is attached to the ellipsis object instead.
			if( Application.isEditor && !Application.isPlaying ) {
				_ellipsis.gameObject.AddComponent<SelfDestruction>();
			}
			else {
				Destroy( _ellipsis.gameObject );
			}
		}
	}

	public void UpdateEllipsis() {
		int realLength = _label.text.Length;
		int realRenderLength = _label.processedText.Length;

		_prevRealLength = realLength;

		// A processedText length different from the source text length is taken as a sign that the
		// text was cut.
		if( realLength != realRenderLength ) {
			if( _ellipsis == null ) {
				_ellipsis = NGUITools.AddWidget<UILabel>( transform.parent.gameObject );
				_ellipsis.font = _label.font;
				_ellipsis.name = "ellipsis";
			}

			_ellipsis.text = string.Empty;
			// Puts the mark on the last allowed line: three lines give two newlines and then the
			// mark.
			for( int i=0; i<_label.maxLineCount-1; ++i ) {
				_ellipsis.text += "\n";
			}
			_ellipsis.text += mark;

			_ellipsis.color = _label.color;
			_ellipsis.effectColor = _label.effectColor;
			_ellipsis.effectDistance = _label.effectDistance;
			_ellipsis.effectStyle = _label.effectStyle;

			Transform thisTransform = _ellipsis.transform;
			Transform parentTransform = transform;

			thisTransform.parent = parentTransform.parent;
			thisTransform.localScale = parentTransform.localScale;

			// Places the ellipsis at the label's right edge: a full line width to the right for a
			// left pivot, half of it for a centre pivot, and at the label's own position for a
			// right pivot.
			switch( _label.pivot ) {
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.BottomLeft:
				thisTransform.localPosition = parentTransform.localPosition + Vector3.right * _label.lineWidth;
				break;
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Bottom:
				thisTransform.localPosition = parentTransform.localPosition + Vector3.right * _label.lineWidth * 0.5f;
				break;
			case UIWidget.Pivot.TopRight:
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.BottomRight:
				thisTransform.localPosition = parentTransform.localPosition;
				break;
			}

			// The ellipsis keeps the label's top, middle or bottom row but is always anchored on
			// its left.
			switch( _label.pivot ) {
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.TopRight:
				_ellipsis.pivot = UIWidget.Pivot.TopLeft;
				break;
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Right:
				_ellipsis.pivot = UIWidget.Pivot.Left;
				break;
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Bottom:
			case UIWidget.Pivot.BottomRight:
				_ellipsis.pivot = UIWidget.Pivot.BottomLeft;
				break;
			}
		}
		else {
			if( _ellipsis != null ) {
				DestroyImmediate( _ellipsis.gameObject );
				_ellipsis = null;
			}
		}
	}
}
