using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// 스켈레톤 에디터에서 빌보드 가이드를 가지고 관절을 조작하는 윈도우를 서브 메뉴별로 동작시키기 위해서 Window Base를 상속받아 만든 스켈레톤 기능성 윈도우입니다..
/// This functional window of skeleton editor is made by inheritance of Window Base to move windows depending on sub menu.
/// Joint Link, Skinning, Support Point 3개의 기능성 윈도우가 Window Base를 상속받았습니다.
/// Joint Link, Skinning, and Support Point inherited Window Base.
/// </summary>
public abstract class SkeletonBilboardWindowBase : SkeletonWindowBase
{
    public UI3DWindow billboardWindow;

    protected List<UI3DButton> _bilboardButtons = new List<UI3DButton>();

    public GameObject jointBillboard;

    #region UI ACTIVITY FUNCTIONS
    public override void Open()
    {
        base.Open();

        if(Application.isPlaying)
        {
            _RefreshBillboard();
            RefreshUI();
        }
    }

    // 등록된 UI Event를 지우고 다시 세팅 합니다.
    // The registered UI EVENT is cleaned and set again.
    public virtual void LoadUI()
    {
        _RegisterUIEvent();
    }

    protected abstract void _RegisterUIEvent();

    // UI 리프레시
    // Refresh the UI
    public abstract void RefreshUI();
    #endregion
    #region BILBOARD LOAD, UPDATE, REGISTER

    // 로봇에 맞게 빌보드 리스트를 초기화 합니다.
    // The bilboard list is initialized according to the robot.
    public void InitializeBillboard(bool includeRoot)
    {
        // The window is opened temporarily so billboard children can be built, and is closed again
        // afterwards if it was closed before.
        bool hasTobeOpen = billboardWindow.IsOpened;
        billboardWindow.Open();

        // UI Item 초기화
        // Initialize UI item
        billboardWindow.Clear();

        _bilboardButtons.Clear();
        
        if (includeRoot)
        {
            // The root billboard, when present, sits at index 0, so joint i then maps to button i
            // + 1; subclasses depend on this offset.
            GameObject createdButtonFrame = NGUITools.AddChild(billboardWindow.gameObject, jointBillboard);
            UI3DButton prefabButton = createdButtonFrame.GetComponent<UI3DButton>();
            prefabButton.button.label.text = "255";
            prefabButton.transform3D = SkeletonGUI.robot.GetCenterOnChildren();
            _bilboardButtons.Add(prefabButton);
        }

        // 본들마다 순회하며 Attach Point 읽어 Joint Button 생성.
        // SkinePart has rotated each bones to read attack point creating joint button.
        for (int i = 0; i < SkeletonGUI.robot.joints.Count; i++)
        {
            // UI Item을 생성 후 Button 컨트롤러를 리턴 받음.
            // Create UI Item and return button control
            GameObject createdButtonFrame = NGUITools.AddChild(billboardWindow.gameObject, jointBillboard);
            UI3DButton prefabButton = createdButtonFrame.GetComponent<UI3DButton>();
            prefabButton.button.label.text = SkeletonGUI.robot.joints[i].ID.ToString();
            prefabButton.transform3D = SkeletonGUI.robot.joints[i].bilboardPoint;
            _bilboardButtons.Add(prefabButton);
        }

        _RegisterBillboardEvent();
        
        if (hasTobeOpen == false)
            billboardWindow.Close();
    }

    // 빌보드 리스트를 갱신합니다.
    // Update the bilboard list.
    protected void _RefreshBillboard()
    {
        int jointIndex = 0;
        // Buttons are matched to joints by order, so this assumes the joint count and order have
        // not changed since InitializeBillboard.
        foreach(UI3DButton button in _bilboardButtons)
        {
            // Any label containing "255" is treated as the root and skipped, so a joint whose ID
            // text contains 255 would also be skipped.
            if(button.button.label.text.Contains("255"))
                continue;

            button.button.label.text = SkeletonGUI.robot.joints[jointIndex].ID.ToString();
            button.transform3D = SkeletonGUI.robot.joints[jointIndex].bilboardPoint.transform;
            jointIndex++;
        }
    }

    // 빌보드 리스트의 이벤트리스너를 등록합니다.
    // Register the event listener in the bilboard list.
    protected abstract void _RegisterBillboardEvent();
    #endregion
}
