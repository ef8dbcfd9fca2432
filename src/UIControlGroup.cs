using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIControlGroup : MonoBehaviour {
    public bool refreshNow;
    [SerializeField] List<Transform> _itemsRootTransformList = new List<Transform>();

    void Update()
    {
    }

    /// <summary>
    /// 자식 윈도우를 부모 윈도우와 동일하게 출력
    /// </summary>
    public void Open()
    {
        // Every child is activated, but only registered item roots also receive Open; the list is
        // filled by Refresh, not on its own.
        for(int i = 0 ; i < transform.childCount ; i++)
        {
            Transform child = transform.GetChild(i);
            if(_itemsRootTransformList.Contains(child))
            {
                child.gameObject.SetActive(true);
                // DontRequireReceiver keeps a child without an Open method from logging an error.
                child.SendMessage("Open", SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                child.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 자식 윈도우를 다시 읽어 들인다.
    /// </summary>
    public void Refresh()
    {
        // Cleared first so an inspector toggle triggers a single rebuild.
        refreshNow = false;

        _WatchChildWindow();
    }

    /// <summary>
    /// 자식들 중에 UIItemsRootControl를 감시한다.
    /// </summary>
    private void _WatchChildWindow()
    {
        // 리스트에 등록되어 있지 않은 자식들이 알고보니 등록되어 있었을 시
        // 그동안 잘 동작하고 있었다고 해도 언젠간 꼬일수 있다.
        _itemsRootTransformList.Clear();

        // 자식 윈도우 순회
        for(int i = 0 ; i < transform.childCount ; i++)
        {
            Transform childTransform = transform.GetChild(i);

            // A child holding its own Window only logs an error and is still scanned for a root
            // control.
            if(childTransform.GetComponent<Window>() != null)
            {
                // 모든 윈도우는 부모 윈도우를 타고 출력된다.
                Debug.LogError("해당 자식은 독립적인 Window로 동작할 수 없습니다.");
            }

            // 자식 오브젝트 중에서 UIItemsRootControl를 발견하면, 관리목록에 등록
            UIItemsRootControl rootControl = childTransform.GetComponent<UIItemsRootControl>();
            if(rootControl != null)
            {
                _itemsRootTransformList.Add(rootControl.transform);
            }
        }
    }
}
