#region

using System;
using System.Collections.Generic;

using UnityEngine;

#endregion

/// <summary>
///     UITabButton을 제어할 수 있는 그룹.
/// </summary>
[ExecuteInEditMode]
public class UITabButtonGroup : MonoBehaviour
{
    public Window window;
    public List<UITabButton2> tabList;

    [HideInInspector]
    [SerializeField]
    private UITabButton2 _currentTab;

    /// <summary>
    ///     Window가 탭이 바꼈을 때 호출된다.
    /// </summary>
    public Action<int> onTab;

    /// <summary>
    ///     UITabGroup의 탭 인덱스를 -1로 두면 아무것도 탭이 안눌린,
    ///     0으로되면 0번째 배열탭을 때린 UITabGroup 형태가됨.
    /// </summary>
    public int defaultTabIndex = -1;

    #region Override

    /// <summary>
    ///     UITabButtonGroup이 활성화되었을 때 호출.
    /// </summary>
    protected void Awake()
    {
        if (Application.isPlaying)
        {
            Refresh();
        }
    }

    #endregion

    public void Refresh()
    {
        if (window == null)
        {
            window = GetComponent<Window>();
        }

        // Every tab is closed first, so at most one target window is open afterwards.
        foreach (var tab in tabList)
        {
            tab.tabGroup = this;
            Untab(tab);
        }

        // 디폴트 탭 인덱스가 유효하다면 해당 탭을 연다.
        if (defaultTabIndex > -1 && defaultTabIndex < tabList.Count)
        {
            if (_currentTab == null)
            {
                Tab(defaultTabIndex);
            }
            else if (tabList[defaultTabIndex] != _currentTab)
            {
                Tab(defaultTabIndex);
            }
            else
            {
                Tab(_currentTab);
            }
        }
        else
        {
            defaultTabIndex = -1;
            _currentTab = null;
        }
    }

    /// <summary>
    ///     현재 탭을 다시 탭하여 리프레시.
    /// </summary>
    public void RefreshTab()
    {
        if (_currentTab == null)
        {
            return;
        }

        Tab(_currentTab);
    }

    /// <summary>
    ///     인덱스 번째의 UITabButton을 클릭한 것과 같이 작동하도록 합니다.
    ///     targetWindow에 지정된 윈도우가 있다면 해당 윈도우를 Open합니다.
    /// </summary>
    public void Tab(int idx)
    {
        Tab(tabList[idx]);
    }

    public void Tab(UITabButton2 tab)
    {
        // Tapping the current, selected tab does nothing unless its window has been closed; in
        // that case the window is reopened.
        if (tab == _currentTab && tab.SelectedState == SelectedState.Selected1)
        {
            if (_currentTab.targetWindow == null || _currentTab.targetWindow.IsOpened)
            {
                return;
            }
        }

        if (_currentTab != null)
        {
            Untab(_currentTab);
        }

        tab.SelectedState = SelectedState.Selected1;
        _currentTab = tab;

        if (onTab != null)
        {
            // onTab is called with -1 if the tab is not in tabList.
            onTab(tabList.IndexOf(tab));
        }

        // 탭의 결과에 맞게, 윈도우 객체를 열고 닫고.
        if (tab.targetWindow != null)
        {
            // The window's GameObject is activated before Open so the window can run its open
            // logic.
            if (!tab.targetWindow.gameObject.activeSelf)
            {
                tab.targetWindow.gameObject.SetActive(true);
            }

            tab.targetWindow.Open();
        }
    }

    /// <summary>
    ///     tabList[idx]의 탭되어있는 상태를 해제합니다.
    ///     targetWindow 변수에 지정된 윈도우가 있다면 해당 윈도우를 Close합니다.
    /// </summary>
    public void Untab(int idx)
    {
        Untab(tabList[idx]);
    }

    /// <summary>
    ///     tab의 탭되어있는 상태를 해제합니다.
    ///     targetWindow 변수에 지정된 윈도우가 있다면 해당 윈도우를 Close합니다.
    /// </summary>
    public void Untab(UITabButton2 tab)
    {
        tab.SelectedState = SelectedState.Deselected;
        if (tab.targetWindow != null)
        {
            tab.targetWindow.Close();
        }
    }

    /// <summary>
    ///     현재 탭 인덱스를 출력합니다.
    /// </summary>
    public int GetCurrentTabIndex()
    {
        return tabList.IndexOf(_currentTab);
    }

    /// <summary>
    ///     현재 탭을 출력합니다.
    /// </summary>
    public UITabButton2 GetCurrentTab()
    {
        return _currentTab;
    }
}
