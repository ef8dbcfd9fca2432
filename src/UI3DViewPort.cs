/*
 * Fits a set of 3D cameras to the screen area covered by a UI background. While the window is
 * open, OnLateUpdate watches the background's world position and scale and calls Reset on any
 * change. Reset turns the background's corners into a normalized camera rect and orthographic size
 * for every camera, then broadcasts Refresh to the billboard root.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UI3DViewPort : UIControlBase 
{
    public Camera[] cameras;

    public ViewPortRoot viewPortRoot;

    private Vector3 _prevScale;
    private Vector3 _prevPosition;
    private float _prevFullSize;

    protected override void OnAwake()
    {
    }

    protected override void OnStart()
    {
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnLateUpdate()
    {
        if (!this.window.IsOpened)
        {
            return;
        }

        if (cameras != null && background != null)
        {
            if (background.transform.lossyScale != _prevScale)
            {
                _prevScale = background.transform.lossyScale;
                Reset();
            }
            if (background.transform.position != _prevPosition)
            {
                _prevPosition = background.transform.position;
                Reset();
            }
        }
    }

    public void Reset()
    {
        if (!this.window.IsOpened)
        {
            return;
        }

        if (Application.isPlaying)
        {
            // In play mode the background becomes fully transparent but still serves as the layout
            // reference.
            background.color = new Color(background.color.r, background.color.g, background.color.b, 0.0f);
        }
        else
        {
        }

        var centerPos = background.transform.position;
        // The background's world scale is taken as its world size, so half of it reaches from the
        // centre to each edge.
        var halfScale = (Vector2)(background.transform.lossyScale * 0.5f);
        var startPos = new Vector3(centerPos.x - halfScale.x, centerPos.y + halfScale.y, centerPos.z);        // LeftTop
        var endPos = new Vector3(centerPos.x + halfScale.x, centerPos.y - halfScale.y, centerPos.z);        // RightBottom

        var camUI = ScreenResolution.Instance.cameraUI.camera;
        var startPosOnUI = camUI.WorldToScreenPoint(startPos);
        var endPosOnUI = camUI.WorldToScreenPoint(endPos);

        // 4. rect 및 fullsize 설정
        var rect = new Rect(startPosOnUI.x / Screen.width,
                            endPosOnUI.y / Screen.height,
                            (endPosOnUI.x - startPosOnUI.x) / Screen.width,
                            (startPosOnUI.y - endPosOnUI.y) / Screen.height);
        // Example: on a 1000 by 500 screen, corners at screen (100, 400) and (500, 150) give rect
        // (0.1, 0.3, 0.4, 0.5), and the orthographic size becomes the rect height, 0.5.
        var fullSize = rect.height;
        foreach (var cam in cameras)
        {
            // Each camera value is written only when it differs from the current one.
            if (rect != cam.rect)
            {
                cam.rect = rect;
            }

            if (cam.orthographicSize != fullSize)
            {
                cam.orthographicSize = fullSize;
            }
        }

        // 빌보드 객체들은 레이아웃이 정해질때까지 기다렸다가 갱신해준다.
        Root3D.Instance.bilboardWindowRoot.BroadcastMessage("Refresh");
    }
}
