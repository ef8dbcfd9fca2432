/*
 * Sets the colour of the UIWidget on the same object from a ColorLibrary entry named by a string
 * key. _prevColorKey remembers the last key applied. In play mode ForceUpdate skips the work when
 * the key is unchanged, and in edit mode Update polls for key edits.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorController : MonoBehaviour
{
    private UIWidget _widget;
    private ColorLibrary _library;
    [SerializeField]
    protected string _colorKey = string.Empty;

    [SerializeField, HideInInspector]
    protected string _prevColorKey = string.Empty;

    protected UIWidget _Widget
    {
        get
        {
            if (_widget == null)
                _widget = GetComponent<UIWidget>();

            return _widget;
        }
    }

    protected ColorLibrary _Library
    {
        get
        {
            if (_library == null)
                _library = ColorLibrary.Instance;

            return _library;
        }
    }

    /// <summary>
    /// A Refresh message, such as the one UI3DViewPort.Reset broadcasts, reaches this private
    /// method by name.
    /// </summary>
    void Refresh()
    {
        ForceUpdate();
    }

    void Update()
    {
        if (Application.isPlaying)
        {
            return;
        }

        if (!_colorKey.Equals(_prevColorKey))
        {
            ForceUpdate();
        }
    }

    public void SetColorKey(string key)
    {
        _colorKey = key;
        ForceUpdate();
    }
    /// <summary>
    /// Looks up a key in the library by name and index. UIStateButton uses index 0 for disabled and
    /// 1 to 5 for idle, hovered, pressed and the two selected states.
    /// </summary>
    public void SetSkinColor(string key, int idx)
    {
        SetColorKey(this._Library.FindKey(key, idx));
    }

    public virtual void ForceUpdate()
    {
        var widget = _Widget;

        if (Application.isPlaying && _colorKey.Equals(_prevColorKey))
        {
            return;
        }

        widget.color = _Library.Find(_colorKey);
        var sprite = widget as UISprite;
        if (sprite != null)
        {
            sprite.cachedTransform.hasChanged = true;
        }

        _prevColorKey = _colorKey;
    }

    public string GetColorKey()
    {
        return _colorKey;
    }

    /// <summary>
    /// Clearing the remembered key makes the next ForceUpdate apply the colour even in play mode
    /// with an unchanged key.
    /// </summary>
    public void ResetColorKey()
    {
        _prevColorKey = string.Empty;
    }
}
