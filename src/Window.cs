/*
 * Controls a UI window. Open marks it open, activates and opens inactive children by type, runs
 * onOpen, pushes its OK and cancel buttons onto shared static stacks and selects itself in its
 * parent WindowRoot. After 0.1 s it refreshes child checkboxes and runs onOpenAndDelay. Close
 * deactivates active children after sending them Close, runs onClose only if the window was open,
 * and cascades to linked windows and cameras. OK and Cancel close first and then call their
 * callbacks. Awake wires the buttons and registers the window with the WindowRoot on its parent.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class Window : CachedComponentBase
{
    public bool fullScreen;
    public UISprite background;
    public UILabel titleText;
    public UICommonButton okButton;
    public UICommonButton cancelButton;
    public UIDragObject2[] uiDragObjects;
    public bool cancelListFocuser;
    public Window[] openWithWindows;
    public Window[] closeWithWindows;
    public Camera[] openWithCameras;
    public Camera[] closeWithCameras;

    // collback
    public Action onOK;
    public Action onCancel;
    public Action onOpen;
    public Action onOpenAndDelay;
    public Action onClose;

    private WindowRoot _root;

    [SerializeField]
    private bool _isOpened;

    [HideInInspector]
    [SerializeField]
    private bool _prevIsOpened;

    #region property
    public bool IsOpened { get { return _isOpened; } }

    public bool IsFocused
    {
        get { return _FocusedWindow == this; }
    }

    /// <summary>
    /// Shared by every window; the button of the most recently opened window is on top.
    /// </summary>
    private static Stack<UICommonButton> _okButtonStack = new Stack<UICommonButton>();
    private static Stack<UICommonButton> _cancelButtonStack = new Stack<UICommonButton>();

    protected static Window _FocusedWindow
    {
        get;
        set;
    }

    public static UICommonButton FocusedOkButton
    {
        get
        {
            if (_okButtonStack.Count > 0)
            {
                // Reading pops the button, so each read consumes it: two reads in a row give
                // different buttons, or null once the stack is empty.
                return _okButtonStack.Pop();
            }
            else
            {
                return null;
            }
        }

        protected set
        {
            // A button already in the stack is moved to the top instead of appearing twice.
            if (_okButtonStack.Contains(value))
            {
                _RemoveFromStack(_okButtonStack, value);
            }

            _okButtonStack.Push(value);
        }
    }

    public static UICommonButton FocusedCancelButton
    {
        get
        {
            if (_cancelButtonStack.Count > 0)
            {
                return _cancelButtonStack.Pop();
            }
            else
            {
                return null;
            }
        }

        protected set
        {
            if (_cancelButtonStack.Contains(value))
            {
                _RemoveFromStack(_cancelButtonStack, value);
            }

            _cancelButtonStack.Push(value);
        }

    }

    private static void _RemoveFromStack(Stack<UICommonButton> stack, UICommonButton value)
    {
        // The list copy enumerates from the top, so items[0] is the top, and pushing from the end
        // back to index 0 restores the order without the removed button; top A, B, C minus B gives
        // [A, C], pushes C then A, and A is on top again.
        List<UICommonButton> items = new List<UICommonButton>(stack);
        items.Remove(value);
        stack.Clear();

        for (int i = items.Count - 1; i >= 0; i--)
        {
            stack.Push(items[i]);
        }
    }

    public WindowRoot Root
    {
        get
        {
            if (_root == null)
            {
                // The root must be the direct parent; a WindowRoot further up is not found, and a
                // missing parent only logs a warning.
                if (transform.parent == null)
                {
                    Debug.LogWarning(" Parent is null");
                }
                else
                {
                    _root = transform.parent.GetComponent<WindowRoot>();
                }
            }

            return _root;
        }
    }
    #endregion

    #region MonoBehaviour functions
    protected virtual void Awake()
    {
        if (okButton != null)
        {
            okButton.onClick += OK;
        }

        if (cancelButton != null)
        {
            cancelButton.onClick += Cancel;
        }

        if (Root != null)
        {
            Root.Register(this);

            if (uiDragObjects != null)
            {
                foreach (UIDragObject2 uiDragObject in uiDragObjects)
                {
                    // Each drag object gets the root's panel as its restrictPanel.
                    uiDragObject.restrictPanel = Root.Panel;
                }
            }
        }
    }

    protected virtual void Start()
    {

    }

    protected virtual void Update()
    {

    }
    #endregion

    #region public method
    public void Select()
    {
        if (Root != null)
        {
            Root.OnSelect(this);
        }

        // Set even without a root, so IsFocused also works for unparented windows.
        _FocusedWindow = this;
    }

    protected virtual void OK()
    {
        // Close runs before the callback, so onOK sees the window already closed.
        Close();

        if (onOK != null)
        {
            onOK();
        }
    }

    protected virtual void Cancel()
    {
        Close();

        if (onCancel != null)
        {
            onCancel();
        }
    }

    public void OpenAtCenter()
    {
        OpenAt(Vector2.zero);
    }

    public virtual void OpenAt(Vector2 screenPosition)
    {
        transform.localPosition = screenPosition;

        Open();
    }

    public virtual void Open()
    {
        // Set first, so code run while children open already sees IsOpened as true.
        _isOpened = true;

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);

            // Children that are already active are skipped entirely; only inactive children are
            // activated and opened.
            if (child.gameObject.activeSelf)
            {
                continue;
            }
            else
            {
                child.gameObject.SetActive(true);
            }

            Window childWindow = child.GetComponent<Window>();

            // A child window is opened only when it also has a UITabButtonGroup, which is
            // refreshed afterwards; other child windows are only activated.
            if (childWindow != null)
            {
                UITabButtonGroup t = child.GetComponent<UITabButtonGroup>();

                if (t != null)
                {
                    childWindow.Open();

                    t.Refresh();
                }
            }
            else
            {
                // For children that are not windows, the first of UIItemsRootControl, UITree and
                // UIControlGroup found is opened.
                UIItemsRootControl uiItemsRootControl = child.GetComponent<UIItemsRootControl>();

                if (uiItemsRootControl != null)
                {
                    uiItemsRootControl.Open();
                }
                else
                {
                    UITree uiTree = child.GetComponent<UITree>();

                    if (uiTree != null)
                    {
                        uiTree.Open();
                    }
                    else
                    {
                        UIControlGroup uiControlGroup = child.GetComponent<UIControlGroup>();

                        if (uiControlGroup != null)
                        {
                            uiControlGroup.Open();
                        }
                    }
                }
            }
        }

        if (onOpen != null)
        {
            onOpen();
        }

        // These pushes put this window's buttons on top of the shared stacks.
        if (cancelButton != null)
        {
            FocusedCancelButton = cancelButton;
        }

        if (okButton != null)
        {
            FocusedOkButton = okButton;
        }

        Select();

        // Coroutines cannot start on an inactive object, so the delayed refresh is skipped then.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(_DelayAndForceUpdate());
        }

        // Linked windows open after this one selects itself, so the last linked window ends up
        // last in its root's order and focused.
        foreach (Window window in openWithWindows)
        {
            window.Open();
        }

        foreach (Camera targetCamera in openWithCameras)
        {
            targetCamera.enabled = true;
        }

        if (cancelListFocuser)
        {
            // Stays true until a window with cancelListFocuser closes.
            UIItemsRootControl.focuserStop = true;
        }
    }

    public virtual void Close()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);

            if (!child.gameObject.activeSelf)
            {
                continue;
            }

            // Both branches do the same thing: send Close to the child's own components, then
            // deactivate it.
            if (child.GetComponent<UIItemsRootControl>() == null)
            {
                // SendMessage reaches only components on the child itself, and DontRequireReceiver
                // allows children without a Close method.
                child.SendMessage("Close", SendMessageOptions.DontRequireReceiver);

                child.gameObject.SetActive(false);
            }
            else
            {
                child.SendMessage("Close", SendMessageOptions.DontRequireReceiver);

                child.gameObject.SetActive(false);
            }
        }

        // Closing a window that is already closed, for example through closeWithWindows, does not
        // run onClose again.
        if (IsOpened && onClose != null)
        {
            onClose();
        }

        foreach (Window window in closeWithWindows)
        {
            window.Close();
        }

        foreach (Camera targetCamera in closeWithCameras)
        {
            targetCamera.enabled = false;
        }

        if (cancelListFocuser)
        {
            UIItemsRootControl.focuserStop = false;
        }

        // Cleared last, so onClose and the cascaded closes still see this window as open.
        _isOpened = false;
    }

    public virtual void Toggle()
    {
        if (IsOpened)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    private IEnumerator _DelayAndForceUpdate()
    {
        // WaitForSeconds uses scaled time, so while Time.timeScale is 0 the checkbox refresh and
        // onOpenAndDelay do not run.
        yield return new WaitForSeconds(0.1f);
        UICheckbox[] uiCheckboxes = GetComponentsInChildren<UICheckbox>();

        foreach (UICheckbox checkbox in uiCheckboxes)
        {
            checkbox.ForceUpdateColor();
        }

        if (onOpenAndDelay != null)
        {
            onOpenAndDelay();
        }
    }
    #endregion

    #region static
    public static Window FindWindow(Transform target)
    {
        // Walks up from target until a Window is found, and returns null after passing the scene
        // root.
        Window window = target.GetComponent<Window>();

        if (window == null && target.parent != null)
        {
            window = FindWindow(target.parent);
        }

        return window;
    }
    #endregion

    #region Editor
    public void Refresh()
    {
        // Acts only in the editor, where it stretches the background of a full-screen window to
        // the scene size.
        if (!Application.isEditor)
        {
            return;
        }

        if (fullScreen && background != null)
        {
            background.transform.localScale = new Vector3(ScreenResolution.SceneSize.x, ScreenResolution.SceneSize.y, 1f);
        }
    }
    #endregion
}
