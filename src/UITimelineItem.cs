/*
 * Makes one timeline key drive the cursor, zoom and a docked extension button. Its index is its
 * place in the owner's items list, a press moves the cursor to its position, and ctrl-scroll zooms
 * instead of scrolling. Hover and press are forwarded to extensionButton with ignoreCallback set
 * for the call.
 */
using UnityEngine;
using System;

public class UITimelineItem : UIItemBase
{
	public UILocalButton extensionButton;

	public override int ItemIndex
	{
		get
		{
			return itemsRootControl.items.IndexOf(this);
		}
	}

	protected UITimeline _Timeline
	{
		get
		{
			return (UITimeline)itemsRootControl;
		}
	}

	protected override void OnHover(bool isHover)
	{
		base.OnHover(isHover);

		// dock을 위해 무시 옵션을 넣음
		extensionButton.ignoreCallback = true;
		extensionButton.SendMessage("OnHover", isHover, SendMessageOptions.DontRequireReceiver);
		extensionButton.ignoreCallback = false;


	}

	protected override void OnScroll(float delta)
	{
		if (GUIMainBase.IsPressCtrl == true)
		{
			if (GUIMainBase.IsPressMouseLeft == false && GUIMainBase.IsPressMouseRight == false)
			{
				_Timeline.Zoom(delta);
			}

			// Returning here keeps ctrl-scroll from also scrolling the list.
			return;
		}

		base.OnScroll(delta);
	}

	protected override void OnPress(bool pressed)
	{
		base.OnPress(pressed);
		_Timeline.FollowCursor(this);

		// dock을 위해 무시 옵션을 넣음
		extensionButton.ignoreCallback = true;
		extensionButton.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
		extensionButton.ignoreCallback = false;
	}

	/// <summary>
	/// Snaps the dragged key to whole frames: pressed at x 100 and dragged 27 pixels gives
	/// round(12.7) = 13, placed at x 130.
	/// </summary>
	public override void DragPosition(Vector2 dragMount)
	{
		UITimeline root = itemsRootControl as UITimeline;

		switch (itemsRootControl.direction)
		{
		case UIItemsRootControl.Direction.Horizontal:
			int frame = root.GetFrameByPixels(_downPosition.x + dragMount.x);	
			CachedTransform.localPosition = new Vector3(frame / root.framePerPixel, transform.localPosition.y, transform.localPosition.z);
			break;

		case UIItemsRootControl.Direction.Vertical:
			frame = root.GetFrameByPixels(_downPosition.y + dragMount.y);	
			CachedTransform.localPosition = new Vector3(transform.localPosition.x, frame / root.framePerPixel, transform.localPosition.z);
			break;
		}
	}

}
