using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// 관절 링크를 설정하기 위한 윈도우 (Joint Link setup window)
/// </summary>
public class JointLinkWindow : SkeletonBilboardWindowBase
{
    public UITree linkTree;

    public Color forward;
    public Color reverse;

    #region VIRTUQAL FUNCTIONS
    public override void LoadUI()
    {
        base.LoadUI();

        // 데이터는 NTree.Data가 항상 DataListItem을 가리킵니다. 즉, 데이터용 노드 오브젝트
        // The data is NTree.Data always points to DataListItem. That is INode Object for data.
        List<NTree<DataListItem>> trees = new List<NTree<DataListItem>>();
        SkeletonNode node = SkeletonGUI.robot;
        DataListItem nodeData = new DataListItem(4);
        nodeData.attributes[(int)UI_JointLinkTreeView.Column.NAME] = "Root";
        // ID 255 marks the root node in the tree and in tree item matching.
        nodeData.attributes[(int)UI_JointLinkTreeView.Column.ID] = 255;
        nodeData.attributes[(int)UI_JointLinkTreeView.Column.TYPE] = forward;
        nodeData.attributes[(int)UI_JointLinkTreeView.Column.NODE] = SkeletonGUI.robot;

        trees.Add(new NTree<DataListItem>(nodeData));

        for (int i = 0; i < SkeletonGUI.robot.joints.Count; i++)
        {
            node = SkeletonGUI.robot.joints[i];
            nodeData = new DataListItem(4);
            nodeData.attributes[(int)UI_JointLinkTreeView.Column.NAME] = "Joint";
            nodeData.attributes[(int)UI_JointLinkTreeView.Column.ID] = node.ID;
            nodeData.attributes[(int)UI_JointLinkTreeView.Column.TYPE] = ((SkeletonJoint)node).FixedBody ? forward : reverse;
            nodeData.attributes[(int)UI_JointLinkTreeView.Column.NODE] = node;

            trees.Add(new NTree<DataListItem>(nodeData));
        }

        // Tree nodes are linked by each node's ParentNode, starting from the root at index 0.
        _RefreshHierarchyRecursively(trees[0], trees);

        linkTree.Clear();
        linkTree.Load(trees[0], EqualsNode);
        _LoadLineEffector();
    }

    protected override void _RegisterUIEvent()
    {

    }

    public override void RefreshUI()
    {
        _RefreshHierarchyRecursively(linkTree.RootNode, linkTree.RootNode.GetTree());
        _RefreshData();
        linkTree.Redraw();
        _LoadLineEffector();
    }
    #endregion

    #region BILBOARD FUNCTIONS
    // 버튼의 InitializeBilboardList 에서 단 한번 호출 됩니다.
    // Called only once at the Initialize Bilboard List of button
    protected override void _RegisterBillboardEvent()
    {
        // DO NOT USE
    }
    #endregion

    // 윈도우창이 열릴 때 호출됩니다. (Called when the window is open)
    public override void Open()
    {
        base.Open();
        
        SkeletonGUI.subTitle.text = "Joint Link";
    }

    // 갱신된 관절 링크 정보를 현재 로봇에 동기화시킵니다.
    // Syncing the latest joint link information with the current robot.
    private void _RefreshData()
    {
        List<NTree<DataListItem>> trees = linkTree.RootNode.GetTree();
        foreach(NTree<DataListItem> tree in trees)
        {
            DataListItem data = tree.Data;
            SkeletonNode node = (SkeletonNode)data.attributes[(int)UI_JointLinkTreeView.Column.NODE];

            data.attributes[(int)UI_JointLinkTreeView.Column.NAME] = node is SkeletonRobot ? "Root" : "Joint";
            data.attributes[(int)UI_JointLinkTreeView.Column.ID] = node.ID;
            data.attributes[(int)UI_JointLinkTreeView.Column.TYPE] = node is SkeletonJoint ? (((SkeletonJoint)node).FixedBody ? forward : reverse) : forward;
            data.attributes[(int)UI_JointLinkTreeView.Column.NODE] = node;
        }
    }

    private void _RefreshHierarchyRecursively(NTree<DataListItem> start, List<NTree<DataListItem>> trees)
    {
        start.Clear();
        SkeletonNode startNode = start.Data.attributes[(int)UI_JointLinkTreeView.Column.NODE] as SkeletonNode;
        foreach (NTree<DataListItem> tree in trees)
        {
            SkeletonNode node = tree.Data.attributes[(int)UI_JointLinkTreeView.Column.NODE] as SkeletonNode;
            // The start node is skipped so a node is never added as its own child.
            if ((startNode == node) == false && node.ParentNode == startNode)
            {
                start.AddChildTree(tree);
                _RefreshHierarchyRecursively(tree, trees);
            }
        }
    }

    // Line Effector 구성
    // Create Line Effector
    private void _LoadLineEffector()
    {
        for (int i = 0; i < _bilboardButtons.Count; i++)
        {
            SkeletonNode node, parent;
            // Button 0 is the root billboard, so button i maps to joint i - 1.
            int index = i - 1;

            if (index < 0)
                node = SkeletonGUI.robot;
            else
                node = SkeletonGUI.robot.joints[index];

            
            int parentIndex = i;
            parent = node.ParentNode;

            if (parent is SkeletonJoint)
                parentIndex = SkeletonGUI.robot.joints.IndexOf(parent as SkeletonJoint) + 1;
            else
                parentIndex = 0;

            bool fixedBody = node is SkeletonJoint ? (node as SkeletonJoint).FixedBody : true;

            UIJointBilboard child, parentControl;
            child = _bilboardButtons[i] as UIJointBilboard;
            parentControl = _bilboardButtons[parentIndex] as UIJointBilboard;

            child.Clear();
            child.LinkTo(parentControl);
            (child.button as UIJointButton).FixedBody = fixedBody;
        }
    }

    /// <summary>
    /// 포커싱되는 관절을 재설정합니다. / Reset focusing joint
    /// </summary>
    /// <param name="jointButton">포커싱할 버튼 / Button to focus</param>
    public void RefreshLink(UIJointButton jointButton)
    {
        // 하나의 두 노드 링크맺기 (#삭제 혹은 생성)
        // 선택된 노드와 선택되지 않은 노드

        int size = 2;
        SkeletonNode[] nodes = new SkeletonNode[size];
        // Minus one for the root billboard; -1 selects the robot itself.
        int focusIndex = _bilboardButtons.IndexOf(jointButton.bilboard) - 1;
        nodes[0] = focusIndex > -1 ? SkeletonGUI.robot.joints[focusIndex] : (SkeletonNode)SkeletonGUI.robot; // 포커싱타겟

        bool isFixedBody = jointButton.FixedBody;

        if(nodes[0] is SkeletonJoint)
            (nodes[0] as SkeletonJoint).FixedBody = isFixedBody;
        
        foreach (SkeletonNode node in nodes[0].ChildNodes)
        {
            nodes[1] = node;
            int parentIndex = 0, childIndex = 1;
            if(nodes[parentIndex] is SkeletonJoint)
                nodes[childIndex].transform.parent = (isFixedBody ? (CachedComponentBase)(nodes[parentIndex] as SkeletonJoint).horn : (nodes[parentIndex] as SkeletonJoint).body).transform;
            else
                nodes[childIndex].transform.parent = nodes[parentIndex].transform;
        }

        RefreshUI();
    }

    /// <summary>
    /// 재설정된 링크를 저장합니다. (Save joint links reset)
    /// </summary>
    /// <param name="button1">첫번째 버튼 (First button)</param>
    /// <param name="button2">두번째 버튼 (Second button)</param>
    public void ConfirmLink(UIJointButton button1, UIJointButton button2)
    {
        UIJointButton[] buttons = new UIJointButton[] { button1, button2 };

        SkeletonNode[] nodes = new SkeletonNode[buttons.Length];
        bool[] fixedBodies = new bool[buttons.Length];

        // 조정할 관절의 정보를 가져옵니다. (Get infors of joint to be reset)
        for (int i = 0; i < buttons.Length; i++)
        {
            int index = _bilboardButtons.IndexOf(buttons[i].bilboard) - 1;
            nodes[i] = index > -1 ? SkeletonGUI.robot.joints[index] : (SkeletonNode)SkeletonGUI.robot;
            fixedBodies[i] = buttons[i].FixedBody;
        }

        int child = 0, slave = 1;
        // 부모-자식 결정
        if ((nodes[slave] is SkeletonJoint) == false)
        {
            child = 1;
            slave = 0;
        }

        if (nodes[child] is SkeletonJoint)
        {
            nodes[slave].transform.parent = (fixedBodies[child] ? (CachedComponentBase)(nodes[child] as SkeletonJoint).horn : (nodes[child] as SkeletonJoint).body).transform;
            (nodes[child] as SkeletonJoint).FixedBody = fixedBodies[child];
        }
        else
            nodes[slave].transform.parent = nodes[child].transform;

        (nodes[slave] as SkeletonJoint).FixedBody = fixedBodies[slave];

        RefreshUI();
    }

    /// <summary>
    /// 트리의 디이터(관절)가 서로 같은지 체크합니다. (Checking whether the data (joints) of tree is the same to each other)
    /// </summary>
    /// <param name="node">NTree Data list item</param>
    /// <param name="item">UITree Item</param>
    /// <returns>일치? (True)</returns>
    public bool EqualsNode(NTree<DataListItem> node, UITreeItem item)
    {
        // Nodes match by ID alone, so duplicate joint IDs would make them match one another.
        int nodeID = (int)node.Data.attributes[(int)UI_JointLinkTreeView.Column.ID];
        int itemID = (int)item.Node.Data.attributes[(int)UI_JointLinkTreeView.Column.ID];

        return nodeID == itemID;
    }
}
