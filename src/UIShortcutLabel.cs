/*
 * Hides or shows every shortcut label in the scene by shrinking its scale or restoring it, not by
 * deactivating it. The original scale is captured the first time the label is accessed.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIShortcutLabel : MonoBehaviour
{
    private Vector3 _cachedSize;
    private UILabel _cachedLabel;
    /// <summary>
    /// The first access stores the label's current scale, and SetActive later restores that scale.
    /// The label must be at its normal size on that first access.
    /// </summary>
    public UILabel CachedLabel
    {
        get
        {
            if (this._cachedLabel == null)
            {
                this._cachedLabel = GetComponent<UILabel>();
                // _cachedLabel is already set, so this inner access returns it without recursing
                // further.
                this._cachedSize = this.CachedLabel.transform.localScale;
            }

            return this._cachedLabel;
        }
    }

    public static void SetActive(bool active)
    {
        List<UIShortcutLabel> shortcuts = RPlus.Helper.FindObjectsInScene<UIShortcutLabel>();

        if (active)
        {
            foreach (var shortcut in shortcuts)
                shortcut.CachedLabel.transform.localScale = shortcut._cachedSize;
        }
        else
        {
            // SetActive(false) reads CachedLabel before assigning the tiny scale, so the normal
            // size is captured first.
            foreach (var shortcut in shortcuts)
                shortcut.CachedLabel.transform.localScale = UIControlBase.hideSizeVector;
        }
    }
}
