/*
 * Implements one list-row button that forwards its pointer, scroll and hover events to its owning
 * items root, which runs scrolling, drag-and-drop and picking. A press records the down time on
 * the root. While the press is held, OnUpdate starts a grab once dragThreshold seconds pass in
 * drag-drop mode. On release the row either ends the grab or, in non-drag mode, picks itself and
 * plays its sound. Row data is kept as a private DataListItem, and every setter raises the root's
 * IsUpdateFrame flag. During a drag the root calls UpdateDownPosition first, then DragPosition
 * moves the row along the root's direction relative to that saved position.
 */
using System;
using UnityEngine;

public abstract class UIItemBase : UIStateButton
{
	public UIItemsRootBase itemsRootControl;

	[SerializeField]
	protected UIWidget[] _attributes;

	/// <summary>
	/// True between press and release; drives the hold-to-grab and scroll-drag checks in OnUpdate.
	/// </summary>
	protected bool _isDown;

	/// <summary>
	/// Set by OnDrag and cleared on release; a release that follows a drag skips the pick in
	/// non-drag mode.
	/// </summary>
	protected bool _isDragged;

	public string defaultText = "-";

	public int testID;

	protected DataListItem _data;

	protected UIWidget[] _widgets;

	protected Vector3 _downPosition;

	public virtual int ItemID { get; set; }

	public virtual int ItemIndex
	{
		get
		{
			return this.ItemID;
		}
	}

	public bool Active
	{
		get
		{
			return base.gameObject.activeInHierarchy;
		}
	}

	public int AttributeCount
	{
		get
		{
			return this._attributes.Length;
		}
	}

	protected UIItemBase()
	{
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		this.onDoubleClick += delegate
		{
			if (this.itemsRootControl.onDoublePick != null)
			{
				this.itemsRootControl.onDoublePick(this);
			}
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (this._isDown)
		{
			// The grab starts once per press because IsGrabbing blocks repeats until release
			// clears it. E.g. with downTime 1.0 and threshold 0.2, the grab begins on the first
			// frame after 1.2s.
			if (this.itemsRootControl.useDragdropOrScroll && !this.itemsRootControl.IsGrabbing && Time.time - this.itemsRootControl.downTime > this.itemsRootControl.dragThreshold)
			{
				this.itemsRootControl.IsGrabbing = true;
				this.itemsRootControl.Drag();
			}
			if (this.itemsRootControl.IsScrolling)
			{
				this.itemsRootControl.Drag();
			}
		}
		this.testID = this.ItemID;
	}

	protected override void OnScroll(float delta)
	{
		base.OnScroll(delta);
		this.itemsRootControl.Scroll(delta);
	}

	protected override void OnDrag(Vector2 delta)
	{
		base.OnDrag(delta);
		this._isDragged = true;
		this.itemsRootControl.Drag();
	}

	protected override void OnHover(bool isHover)
	{
		base.OnHover(isHover);
		if (isHover)
		{
			this.itemsRootControl.HoverFocus();
		}
	}

	protected override void OnPress(bool pressed)
	{
		base.OnPress(pressed);
		// Both press and release overwrite downTime, so the hold timer in OnUpdate always counts
		// from the latest press.
		this.itemsRootControl.downTime = Time.time;
		this._isDown = pressed;
		if (pressed)
		{
			this.itemsRootControl.HoverFocus();
			this.itemsRootControl.StopScrolling();
			UIItemsRootBase.KeyFocus(this.itemsRootControl);
			// In drag-drop mode picking happens on press, before PressDownItem, which turns the
			// currently picked rows into drag items.
			if (this.itemsRootControl.useDragdropOrScroll)
			{
				this.itemsRootControl.PickProcess(this);
			}
			this.itemsRootControl.PressDownItem(this);
		}
		else
		{
			this.itemsRootControl.PressUpItem();
			if (!this.itemsRootControl.useDragdropOrScroll)
			{
				if (!this._isDragged)
				{
					this.itemsRootControl.PickProcess(this);
					if (this.audioIndex < 0)
					{
						UIAudioManager.PlaySound(this);
					}
					else
					{
						UIAudioManager.PlaySound(this.audioIndex);
					}
				}
			}
			this._isDragged = false;
			this.itemsRootControl.IsGrabbing = false;
		}
	}

	protected override void AudioEffect()
	{
	}

	protected override void TooltipProcess(string text, Vector2 mousePos)
	{
	}

	public void SetActive(bool active)
	{
		base.gameObject.SetActive(active);
	}

	protected virtual void _InitData(DataListItem data)
	{
		if (this._data == null)
		{
			// Allocates only on first use; the list is then cleared and refilled, so the attribute
			// count follows the incoming data.
			this._data = new DataListItem(data.attributes.Count);
		}
		this._data.attributes.Clear();
		foreach (object obj in data.attributes)
		{
			this._data.attributes.Add(obj);
		}
	}

	public virtual void SetData(DataListItem data)
	{
		this.itemsRootControl.IsUpdateFrame = true;
		this._InitData(data);
	}

	public virtual void SetData(int attributeIndex, object attributeData)
	{
		this.itemsRootControl.IsUpdateFrame = true;
		// _data stays null until SetData(DataListItem) has run, and attributeIndex must fall
		// within the current count.
		this._data.attributes[attributeIndex] = attributeData;
	}

	public virtual DataListItem GetData()
	{
		// Returns a new list so callers cannot change the stored one, though the attribute objects
		// themselves are shared.
		return new DataListItem(this._data);
	}

	public virtual object GetData(int attributeIndex)
	{
		return this._data.attributes[attributeIndex];
	}

	public virtual T GetData<T>(int attributeIndex)
	{
		// The unboxing cast throws if the stored value is not a T.
		return (T)this._data.attributes[attributeIndex];
	}

	public void CacheWidgets()
	{
		this._widgets = base.GetComponentsInChildren<UIWidget>();
	}

	public void AddWidgetDepth(int mount)
	{
		// Caches lazily; if the cache is empty, the children are searched again on every call.
		if (this._widgets == null || this._widgets.Length == 0)
		{
			this.CacheWidgets();
		}
		foreach (UIWidget uiwidget in this._widgets)
		{
			uiwidget.depth += mount;
		}
	}

	public void UpdateDownPosition()
	{
		this._downPosition = base.transform.localPosition;
	}

	public virtual void DragPosition(Vector2 dragMount)
	{
		UIItemsRootBase.Direction direction = this.itemsRootControl.direction;
		// Only the axis matching the root's direction follows the drag; the other coordinates keep
		// their current values.
		if (direction != UIItemsRootBase.Direction.Horizontal)
		{
			if (direction == UIItemsRootBase.Direction.Vertical)
			{
				base.transform.localPosition = new Vector3(base.transform.localPosition.x, this._downPosition.y + dragMount.y, base.transform.localPosition.z);
			}
		}
		else
		{
			base.transform.localPosition = new Vector3(this._downPosition.x + dragMount.x, base.transform.localPosition.y, base.transform.localPosition.z);
		}
	}

	public Vector3 GetDeltaPosition()
	{
		return base.transform.localPosition - this._downPosition;
	}

	public virtual void Paste(DataListItem data)
	{
		this.SetData(data);
	}

	public UIWidget GetRowWidget(int idx)
	{
		return this._attributes[idx];
	}
}
