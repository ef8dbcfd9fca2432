/*
 * Turns presses and scrolls on the empty timeline area into cursor moves, picks and zoom. While
 * pressed, TrackMouse runs every update until release; a plain release picks the key under the
 * cursor, a shift-press selects a range, and ctrl-scroll with no mouse button held zooms.
 */
using UnityEngine;

public class UITimelineBackground : UIItemsRootBackground
{
	bool _isPressing = false;

	protected UITimeline _Timeline
	{
		get
		{
			return (UITimeline)itemsRootControl;
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		if (_isPressing == true)
		{
			_Timeline.TrackMouse(Vector2.zero);
		}
	}

	protected override void OnPress(bool pressed)
	{
		base.OnPress(pressed);

		// Tracking runs before the pick logic, so CursorFrame already holds the pressed frame.
		_Timeline.TrackMouse(Vector2.zero);

		_isPressing = pressed;

		bool key_ctrl = GUIMainBase.IsPressCtrl;
		bool key_shift = GUIMainBase.IsPressShift;

		// If the key has been released.
		int frame = _Timeline.CursorFrame;
		if (key_ctrl == false && key_shift == false && pressed == false)
		{
			itemsRootControl.ResetPickedItems();

			UIItemBase item = _Timeline.FindItemByID(frame);
			if (item != null)
			{
				itemsRootControl.PickProcess(item);
			}
		}

		if (key_shift == true && pressed == true)
		{
			_Timeline.ShiftPickBackground(frame);
		}
	}

	protected override void OnScroll(float delta)
	{
		base.OnScroll(delta);

		if (GUIMainBase.IsPressCtrl == true)
		{
			if (GUIMainBase.IsPressMouseLeft == false && GUIMainBase.IsPressMouseRight == false)
			{
				_Timeline.Zoom(delta);
			}
		}
	}

}
