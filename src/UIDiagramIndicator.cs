/*
 * Keeps an on-screen indicator, made of a head and a body transform, pointing at one item of a
 * UIFlowDiagram. A coroutine started in OnEnable polls the target item's local x every frame; when
 * the x changes or tracking is forced, it rescales the body, moves the head and reports the
 * target's ItemID through onChangePoint. OnPressPoint starts a second coroutine that drags the
 * head with the touch and picks the item under it. While that drag runs, the polling loop only
 * waits. On OnReleasePoint the last item found becomes the target, or the indicator resets if none
 * was found.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class UIDiagramIndicator : CachedComponentBase {
	public float resetLength = 0.0001f;
	public Vector3 position;
	public float lengthOffset;
	public float pointOffset;
	public float resetPoint;
	[SerializeField] private GameObject _head;
	[SerializeField] private GameObject _body;
	[SerializeField] private UIFlowDiagram _flowDiagram;
	[SerializeField] private UIItemBase _targetItem;
	private float _prevTargetPosition;
	/// <summary>
	/// Starts at -2 so that the first call to _ChangePoint, even with -1, counts as a change and
	/// fires the callback.
	/// </summary>
	private int _targetIndex = -2;
	private bool _isCheckingTouchPoint;
	private bool _isForcedTracking;
	public bool ignoreCallback;
	public System.Action<int> onChangePoint;

	void OnEnable() {
		StartCoroutine(_TrackItem());
	}
	
	IEnumerator _TrackItem() {
		while(true) {
			if (_isCheckingTouchPoint) {
				yield return null;
				continue;
			}

			if (_targetItem == null) {
				_Reset();
				_ChangePoint(-1);
				yield return null;
				continue;
			}

			float currentTargetPosition = _targetItem.transform.localPosition.x;

			// The forced flag redraws even when the item has not moved, for example after a new
			// target that sits at the same x as the old one.
			if (currentTargetPosition != _prevTargetPosition || _isForcedTracking) {
				_UpdateIndicator(currentTargetPosition, lengthOffset, pointOffset);
				_prevTargetPosition = currentTargetPosition;
				_isForcedTracking = false;
				_ChangePoint(_targetItem == null ? -1 : _targetItem.ItemID);
			}
			yield return null;
		}
	}

	IEnumerator _CheckTouchPoint() {
		_isCheckingTouchPoint = true;
		UIItemBase item = null;
		var startTouch = ScreenResolution.LastTouchPosition;
		var startHead = _head.transform.localPosition;
		var startRoot = _flowDiagram.itemsRoot.localPosition;

		while (_isCheckingTouchPoint) {
			// The head follows the touch delta since the press, minus how far itemsRoot has
			// scrolled since then. With startHead.x 10, the touch moved by +30 and the root
			// scrolled by +5, x is 35.
			Vector3 mouse = new Vector3(
				startHead.x + (ScreenResolution.LastTouchPosition.x - startTouch.x) - (_flowDiagram.itemsRoot.localPosition.x - startRoot.x), 
				startHead.y, startHead.z
			);

			float directionPosition = (CachedTransform.localPosition.x + mouse.x);                
			item = _flowDiagram.FindItemByDirectionPosition(directionPosition);

			// While dragging, the body length uses lengthOffset minus pointOffset and the head
			// gets no extra offset.
			_UpdateIndicator(directionPosition, lengthOffset - pointOffset, 0);

			if (item != null) {
				// Picks again only when several items are picked or the item under the head
				// changed, so an unchanged pick is not redone every frame.
				if (_flowDiagram.PickedItems.Count > 1 || item != _flowDiagram.PickedItem) {
					_flowDiagram.ResetPickedItems();
					_flowDiagram.Pick(item);
				}
			}
			yield return null;
		}

		// item holds the result of the last frame before release.
		if (item != null) {
			_SetTrackingItem(item);
		}
		else {
			_Reset();
		}
	}

	public void OnPressPoint() {
		StartCoroutine(_CheckTouchPoint());
	}

	public void OnReleasePoint() {
		_isCheckingTouchPoint = false;
	}

	public void ResetLastItem() {
		var lastItem = _flowDiagram.ItemCount > 0 ? _flowDiagram.items[_flowDiagram.ItemCount - 1] : null;
		_SetLastItem(lastItem);
		// The forced flag makes the next poll redraw the indicator against the current target.
		_isForcedTracking = true;
	}

	protected void _SetLastItem(UIItemBase item) {
		if (item == null) {
			CachedTransform.localPosition = position;
			CachedTransform.localScale = UIControlBase.hideSizeVector;
		}
		else {
			CachedTransform.localPosition = item.transform.localPosition + position;
			CachedTransform.localScale = Vector3.one;
		}
	}

	public void SetTrackingItem(int itemIndex) {
		// A negative index clears the target, so the next poll resets the indicator and reports
		// -1.
		_SetTrackingItem(itemIndex >= 0 ? _flowDiagram.items[itemIndex] : null);
	}

	private void _SetTrackingItem(UIItemBase item) {
		_targetItem = item;
		_isForcedTracking = true;
	}

	/// <summary>
	/// Returns -1 when there is no target or it is no longer in the list.
	/// </summary>
	public int GetTargetIndex() {
		return _flowDiagram.items.IndexOf(_targetItem);
	}

	private void _UpdateIndicator(float directionPosition, float lengthOffset, float positionOffset) {
		// With the indicator at x 100, the target at 40, lengthOffset 5 and positionOffset 2, the
		// body x scale becomes 65 and the head x becomes -62. When lengthDistance is not above
		// zero, nothing is updated.
		var parentDistance = CachedTransform.localPosition.x - directionPosition;
		var lengthDistance = lengthOffset + parentDistance;
		var pointDistance = positionOffset + parentDistance;
		if (lengthDistance > 0) {
			_SetBody(lengthDistance);
			_SetHead(pointDistance);
		}
	}

	private void _Reset() {
		_targetItem = null;
		_SetBody(resetLength);
		_SetHead(resetPoint);
	}

	private void _ChangePoint(int idx) {
		if (_targetIndex != idx) {
			_targetIndex = idx;
			if (!ignoreCallback && onChangePoint != null) {
				onChangePoint(_targetIndex);
			}
		}
		// Cleared on every call, so setting ignoreCallback suppresses at most the next
		// notification.
		ignoreCallback = false;
	}

	private void _SetHead(float headPos) {
		_head.transform.localPosition = new Vector3(-headPos, _head.transform.localPosition.y, _head.transform.localPosition.z);
	}

	private void _SetBody(float bodyScale) {
		_body.transform.localScale = new Vector3(bodyScale, _body.transform.localScale.y, _body.transform.localScale.z);
	}
}
