/*
 * Copies the RelativeBase size into a UIGrid's cell width, cell height or both, according to the
 * stretch style. It then marks the grid to lay out its children again.
 */
using UnityEngine;

/// <summary>
/// cellWidth, cellHeight를 Relative하게 수정한다.
/// </summary>
[RequireComponent(typeof(UIGrid))]
public class RelativeGridSize : RelativeBase {
	private UIGrid _grid;

	protected UIGrid _Grid {
		get
		{
			if( _grid == null )
			{
				_grid = GetComponent<UIGrid>();
				// Logs an error but still returns null, so the caller's next use of the grid
				// throws.
				if( _grid == null )
					Debug.LogError("UIGrid가 필요합니다.");
			}
			return _grid;
		}
	}

	public override void OnChangeResolution() {
		base.OnChangeResolution();

		if( enabled == false )
			return;

		Vector3 testSize = _CalculatedSize;

		switch( _style )
		{
		case UIStretch.Style.Horizontal:
			_Grid.cellWidth = testSize.x;
			break;
		case UIStretch.Style.Vertical:
			_Grid.cellHeight = testSize.y;
			break;
		case UIStretch.Style.Both:
			_Grid.cellWidth = testSize.x;
			_Grid.cellHeight = testSize.y;
			break;
		}

		_Grid.repositionNow = true;
	}
}
