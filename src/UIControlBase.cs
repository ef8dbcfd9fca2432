/*
 * Base for UI controls that forwards Unity's Awake, Start, Update and LateUpdate to abstract
 * hooks. It works out focus, open state and size from an optional background widget and an
 * optional owning window. ExecuteInEditMode makes these hooks run in the editor as well. Setting
 * refreshNow asks for a single OnRefresh on the next enabled Update. Refresh looks up the owning
 * window, but only outside play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class UIControlBase : CachedComponentBase
{
    /// <summary>
    /// A one-shot flag: Update clears it before calling OnRefresh, so each time it is set yields
    /// exactly one refresh.
    /// </summary>
    public bool refreshNow;

    public Window window;
    public UIWidget background;

    private Transform _parent;

    /// <summary>
    /// A tiny scale used to hide a widget without deactivating it. The Vector2 becomes a Vector3
    /// with z = 0.
    /// </summary>
    public static readonly Vector3 hideSizeVector = Vector2.one * 0.00001f;

	/// <summary>
	/// A control counts as focused when the camera's selected object is its background, or the
	/// control itself when there is no background.
	/// </summary>
	public virtual bool IsFocused
	{
        get
        {
            if (this.background == null)
                return UICamera.selectedObject == this.gameObject;
            else
                return UICamera.selectedObject == this.background.gameObject;
        }
	}

    public virtual bool IsFocusedWindow
    {
        get
        {
            if (this.window == null)
                return this.IsFocused;
            else
                return this.window.IsFocused;
        }
    }

    public virtual bool IsOpened
    {
        get
        {
            if (this.window == null)
                return this.gameObject.activeInHierarchy;
            else
                return this.window.IsOpened && this.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// The scale of the background (or of the control) is the size; the z component is dropped.
    /// </summary>
    public virtual Vector2 Size
    {
        get
        {
            if (this.background == null)
                return this.transform.localScale;
            else
                return this.background.transform.localScale;
        }
    }

    protected void Awake()
    {
        this.OnAwake();
    }

    protected void Start()
    {
        this.OnStart();
    }

    /// <summary>
    /// A disabled control neither refreshes nor updates, and refreshNow stays set until it is
    /// enabled again.
    /// </summary>
    protected void Update()
    {
        if (this.enabled == false)
            return;

        if (refreshNow)
        {
            refreshNow = false;
            this.OnRefresh();
        }

        this.OnUpdate();
    }

    protected void LateUpdate()
    {
        this.OnLateUpdate();
    }
    
    protected abstract void OnAwake();
    protected abstract void OnStart();
    
    protected abstract void OnUpdate();
    protected abstract void OnLateUpdate();

    protected virtual void OnRefresh()
    {
        this.Refresh();
    }

    protected virtual void OnEnable()
    {

    }

    protected virtual void OnDisable()
    {

    }

    protected virtual void OnDrawGizmos()
    {

    }

    /// <summary>
    /// Called in editor when certain values changes, and in appilcation start, 
    /// to update and refresh control.
    /// </summary>
    public virtual void Refresh()
    {
        // In play mode the window reference is left as assigned.
        if (!Application.isPlaying)
        {
            this.window = Window.FindWindow(this.transform);
        }
    }
}
