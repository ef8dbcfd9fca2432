/*
 * Orders the windows under one UIPanel by depth. Windows register themselves, selecting one moves
 * it to the end of the list, and Refresh sets each window's local z to its index times zStep, so
 * with -10 the list [A, B, C] gets z 0, -10 and -20. In edit mode Refresh also clips the panel to
 * the full scene size and records the root's local position. In play mode, Start first centers the
 * root on x and y.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(UIPanel))]
[ExecuteInEditMode]
public class WindowRoot : MonoBehaviour
{
    public bool fullScreenClipMode = true;
    public bool refreshNow;

    public float zStep = -10f;

    [SerializeField]
    public Vector3 cachePosition;

    protected List<Window> _windowList = new List<Window>();

    [SerializeField]
    protected UIPanel _panel;
    protected Window _selectedWindow;

    public UIPanel Panel
    {
        get
        {
            if (_panel == null)
            {
                _panel = GetComponent<UIPanel>();
            }

            return _panel;
        }
    }

    public Window SelectedWindow
    {
        get { return _selectedWindow; }
    }

    #region MonoBehaviour functions
    protected void Awake()
    {

    }

    protected void Start()
    {
        if (Application.isPlaying)
        {
            // Keeps z and resets x and y to 0, only at runtime.
            _SetCenterPosition(0f, 0f);
        }

        Refresh();
    }

    protected void Update()
    {

    }
    #endregion

    private void _FullScreenClipMode()
    {
        Panel.clipRange = new Vector4(0f, 0f, ScreenResolution.SceneSize.x, ScreenResolution.SceneSize.y);
    }

    public void Refresh()
    {
        for (int i = 0; i < _windowList.Count; i++)
        {
            Transform trans = _windowList[i].transform;
            // Only z changes; x and y stay where the window placed them.
            trans.localPosition = new Vector3(trans.localPosition.x, trans.localPosition.y, i * zStep);
        }

        if (!Application.isPlaying)
        {
            if (fullScreenClipMode)
            {
                _FullScreenClipMode();
            }

            if (cachePosition != transform.localPosition)
            {
                // Written only in edit mode and not read in this class.
                cachePosition = transform.localPosition;
            }
        }
    }

    public void Register(Window window)
    {
        // Removing first keeps each window in the list once and moves a window that registers
        // again to the end.
        if (_windowList.Contains(window))
        {
            _windowList.Remove(window);
        }

        _windowList.Add(window);
    }

    public void OnSelect(Window window)
    {
        Register(window);
        // Refreshing after the reorder gives the selected window the largest multiple of zStep.
        Refresh();

        _selectedWindow = window;
    }

    private void _SetCenterPosition(float x, float y)
    {
        this.transform.localPosition = new Vector3(x, y, this.transform.localPosition.z);
    }
}
