/*
 * Shows one tree node as a list row. Each attribute of the node's data is pushed into the widget
 * in the matching slot, and the folding toggle reflects and controls the node's fold state. UITree
 * creates rows through Initialize; a double-click flips the toggle, which runs the fold callback
 * given there.
 */
using UnityEngine;

public class UITreeItem : UIItemBase
{
    public UIToggleButton foldingButton;

    public virtual int Depth { get; protected set; }
    public NTree<DataListItem> Node { get; protected set; }

    /// <summary>
    /// A double-click inverts the folding toggle, and its onCheck handler then folds or unfolds the
    /// node.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        this.onDoubleClick += () =>
        {
            this.foldingButton.IsChecked = !this.foldingButton.IsChecked;
        };
    }

    /// <summary>
    /// The widget type picks the output. A label gets the text or defaultText when the value is
    /// null, a texture gets the value as a Texture, and a sprite gets it as a tint that falls back
    /// to white. Slots beyond the widget count are ignored.
    /// </summary>
    protected virtual void _UpdateUI(int attributeIndex)
    {
        if (this._attributes.Length <= attributeIndex)
            return;

        var data = this.Node.Data;
        bool nullType = data.attributes[attributeIndex] == null;
        if (this._attributes[attributeIndex] is UILabel)
        {
            ((UILabel)this._attributes[attributeIndex]).text = nullType ? this.defaultText
                                                                        : data.attributes[attributeIndex].ToString();
        }
        else if (this._attributes[attributeIndex] is UITexture)
        {
            // A texture is assigned only while the row has a parent in the hierarchy.
            if (this.transform.parent != null)
                ((UITexture)this._attributes[attributeIndex]).mainTexture = nullType ? null
                                                                                    : (Texture)data.attributes[attributeIndex];
        }
        else if (this._attributes[attributeIndex] is UISprite)
        {
            ((UISprite)this._attributes[attributeIndex]).color = nullType ? Color.white
                                                                        : (Color)data.attributes[attributeIndex];
        }
    }

    /// <summary>
    /// Fills the row from the node, then records its depth and ItemID before the fold state is
    /// synced.
    /// </summary>
    public void Initialize(NTree<DataListItem> node, int depth, int id, System.Action<bool> onFold)
    {
        this.SetData(node);

        this.Depth = depth;
        this.ItemID = id;

        // onCheck is cleared while IsChecked is set, so a callback raised by that setter cannot
        // start a Redraw while rows are being built.
        this.foldingButton.onCheck = null;
        this.foldingButton.IsChecked = node.IsFolding;
        this.foldingButton.onCheck = onFold;
    }

    /// <summary>
    /// Refreshes every attribute widget from the new node's data.
    /// </summary>
    public void SetData(NTree<DataListItem> node)
    {
        Node = node;

        for (int i = 0; i < this._attributes.Length; i++)
            this._UpdateUI(i);
    }

    /// <summary>
    /// Reads straight from the node's data, and the cast fails if the stored value is not of type
    /// T.
    /// </summary>
    public override T GetData<T>(int attributeIndex)
    {
        return (T)this.Node.Data.attributes[attributeIndex];
    }

    public override object GetData(int attributeIndex)
    {
        return this.Node.Data.attributes[attributeIndex];
    }
}
