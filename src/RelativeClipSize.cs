/*
 * Resizes a UIPanel's clip rectangle from the size computed by the RelativeBase parent, along the
 * axes its stretch style selects. When a UITable and a UIDraggablePanel are both present, it
 * recentres the clip on half the size and resets the drag panel. Otherwise it keeps the clip's y
 * centre and places the x centre by the horizontal pivot. A pivot change seen in Update sets
 * _doUpdate, so it is handled like a size change.
 */
using UnityEngine;

/// <summary>
/// UIPanel을 Clipping Rect에 대해 Relative하게 사이즈를 조절한다. (루비 대신 쓰자)
/// </summary>
[ExecuteInEditMode]
public class RelativeClipSize : RelativeBase {
	//----------------------------------------------------
	// Enums
	//----------------------------------------------------
	public enum PivotHorizental {
		None = -1,
		Center,
		Left,
		Right
	}

	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	[SerializeField]
	protected UIPanel _panel;

	UIDraggablePanel _dragPanel;
	UITable _table;

	[SerializeField]
	protected PivotHorizental _pivotHorizental = PivotHorizental.Center;
	/// <summary>
	/// Starts at the enum default, Center, so a serialized Center raises no flag on the first
	/// Update, while Left, Right or None does.
	/// </summary>
	PivotHorizental _prevPivotHorizental;
	

	//----------------------------------------------------
	// Properties
	//----------------------------------------------------

	protected UIPanel _Panel {
		get
		{
			// Fetched from the same GameObject on first use when nothing was assigned; the table
			// and drag panel getters below cache the same way.
			if( _panel == null )
			{
				_panel = GetComponent<UIPanel>();
			}
			return _panel;
		}
	}

	protected UIDraggablePanel _DragPanel {
		get
		{
			if( _dragPanel == null )
				_dragPanel = GetComponent<UIDraggablePanel>();

			return _dragPanel;
		}
	}

	protected UITable _Table {
		get {
			if( _table == null )
				_table = GetComponent<UITable>();

			return _table;
		}
	}

	//----------------------------------------------------
	// Initialize
	//----------------------------------------------------
	protected override void Awake() {
		base.Awake();
	}


	//----------------------------------------------------
	// Update / OnChangeResolution
	//----------------------------------------------------
	protected override void Update() {
		base.Update();

		if( _pivotHorizental != _prevPivotHorizental ) {
			_prevPivotHorizental = _pivotHorizental;
			_doUpdate = true;
		}
	}

	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;

		Vector4 clipRange = _Panel.clipRange;
		Vector2 calculatedSize = _CalculatedSize;

		if( _Table != null && _DragPanel != null ) {
			// Puts the clip's top-left corner on the panel origin, so a 400 by 300 size gives a
			// centre of (200, -150). Axes outside the style keep their old centre and size.
			Vector2 offset = new Vector2( calculatedSize.x * 0.5f, calculatedSize.y * -0.5f );
			
			if( _style == UIStretch.Style.Horizontal )
				_Panel.clipRange = new Vector4( offset.x, clipRange.y, calculatedSize.x, clipRange.w);
			else if( _style == UIStretch.Style.Vertical )
				_Panel.clipRange = new Vector4( clipRange.x, offset.y, clipRange.z, calculatedSize.y );
			else if( _style == UIStretch.Style.Both )
				_Panel.clipRange = new Vector4( offset.x, offset.y, calculatedSize.x, calculatedSize.y );

			_DragPanel.ResetPosition(); // Reset하지 않으면 Clip 영역과 Draggable 영역이 일치하지 않음.
		}
		else {
			Vector4 newClipRange = clipRange;

			if( _style == UIStretch.Style.Horizontal )
				newClipRange = new Vector4( clipRange.x, clipRange.y, calculatedSize.x, clipRange.w );
			else if( _style == UIStretch.Style.Vertical )
				newClipRange = new Vector4( clipRange.x, clipRange.y, clipRange.z, calculatedSize.y );
			else if( _style == UIStretch.Style.Both )
				newClipRange = new Vector4( clipRange.x, clipRange.y, calculatedSize.x, calculatedSize.y );
			
			// The pivot only moves the x centre, by half the clip width. For a width of 400, Center
			// gives 0, Left gives 200 and Right gives -200, so that edge lands on the panel origin.
			switch( _pivotHorizental ) {
			// None matches no case, so x stays where the clip already was.
			case PivotHorizental.Center:
				newClipRange = new Vector4( 0, newClipRange.y, newClipRange.z, newClipRange.w );
				break;
			case PivotHorizental.Left:
				newClipRange = new Vector4( newClipRange.z * 0.5f, newClipRange.y, newClipRange.z, newClipRange.w );
				break;
			case PivotHorizental.Right:
				newClipRange = new Vector4( newClipRange.z * -0.5f, newClipRange.y, newClipRange.z, newClipRange.w );
				break;
			}
		
			_Panel.clipRange = newClipRange;
		}
	}
}
