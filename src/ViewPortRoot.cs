/*
 * Singleton that owns the UI3DViewPort children under its transform. Refresh collects them in name
 * order, links each one back to this root and wires its window callbacks. Opening a viewport
 * closes every other open one, resets its camera layout and records it in _openedViewPort; closing
 * removes it. Refresh ends by opening the viewport at mainViewPortIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ViewPortRoot : SingletonBase<ViewPortRoot>
{
    private List<UI3DViewPort> _openedViewPort = new List<UI3DViewPort>();

    /// <summary>
    /// Setting this switch causes one Refresh on the next update, after which it clears itself.
    /// </summary>
    public bool refreshNow;

    /// <summary>
    /// Counts in name-sorted order: children named "B" and "A" make index 0 refer to "A". An index
    /// out of range opens nothing.
    /// </summary>
    public int mainViewPortIndex = 0;

    public List<UI3DViewPort> _viewPorts;

    #region 속성
    /// <summary>
    /// 현제 열려있는 모든 뷰포트 중 최상위 우선순위에 있는 뷰포트
    /// </summary>
    public UI3DViewPort OpenedViewPort
    {
        // Returns the first entry of the list, or null when no viewport is recorded as open.
        get
        {
            if (_openedViewPort.Count > 0)
            {
                return _openedViewPort[0];
            }
            else
            {
                return null;
            }
        }
    }
    #endregion

    #region 유니티 메시지
    protected override void OnAwake()
    {
        base.OnAwake();
        Refresh();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (refreshNow)
        {
            refreshNow = false;
            Refresh();
        }
    }

    void LateUpdate()
    {
        if (_openedViewPort.Count == 0)
        {
        }
    }

    #endregion

    /// <summary>
    /// 파라미터로 넘긴 뷰포트만 남기고 나머지 뷰포트를 닫는다. 
    /// </summary>
    public void CloseAllBut(UI3DViewPort viewPort)
    {
        foreach (var vp in _viewPorts)
        {
            if (viewPort == vp)
            {
                continue;
            }

            // 보이지 않는 시야에 있는것도 일단 닫아버림.
            // 해상도 조정 등 MainCamera의 시야에 모양이 달라지는 경우에도 ViewPort의 Reset함수는 호출되지 않으므로, 
            // 보이지 않는 뷰포트도 명시적으로 닫도록 조치한다.
            if (vp.window.IsOpened)
            {
                vp.window.Close();
            }
        }
    }

    public void Refresh()
    {
        _viewPorts = new List<UI3DViewPort>();
        for (int i = 0; i < this.transform.childCount; ++i)
        {
            var viewPort = transform.GetChild(i).GetComponent<UI3DViewPort>();
            if (viewPort != null)
            {
                _viewPorts.Add(viewPort);
                viewPort.viewPortRoot = this;
            }
        }

        _viewPorts.Sort((UI3DViewPort vp1, UI3DViewPort vp2) => { return vp1.name.CompareTo(vp2.name); });

        for (int i = 0; i < _viewPorts.Count; ++i)
        {
            // vp is declared inside the loop, so each callback captures its own viewport. The
            // callbacks are assigned rather than added, so repeated Refresh calls replace them
            // instead of stacking them.
            var vp = _viewPorts[i];
            vp.window.onOpen = () =>
            {
                CloseAllBut(vp);

                vp.Reset();

                // The check stops a viewport that is opened again from being recorded twice.
                if (!_openedViewPort.Contains(vp))
                {
                    _openedViewPort.Add(vp);
                }
            };

            vp.window.onClose = () =>
            {
                if (_openedViewPort.Contains(vp))
                {
                    _openedViewPort.Remove(vp);
                }
            };
        }

        OpenMain3D();
    }

    public void OpenMain3D()
    {
        if (mainViewPortIndex < 0 || mainViewPortIndex >= _viewPorts.Count)
        {
            return;
        }
        _viewPorts[mainViewPortIndex].window.Open();
    }
}
