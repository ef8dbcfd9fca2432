/*
 * Shows one DataListItem on a row: each attribute index maps to the widget at the same index in
 * _attributes. The data is sized to the widget count on awake. Both SetData overloads store
 * through the base class and then redraw the affected widgets.
 */
#region

using UnityEngine;

#endregion

/// <summary>
///     UIList.에 들어갈 UIListItem 입니다.
///     UI템플릿으로 사용하시려면 UIListItemBase 를 상속받으시면 됩니다.
/// </summary>
public class UIListItem3 : UIItemBase
{
    #region Inherited

    /// <summary>
    ///     생성될때 데이터를 초기화 한다.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        // data 초기화
        _InitData(new DataListItem(_attributes.Length));
    }

    #endregion

    protected virtual void _UpdateUI(int attributeIndex)
    {
        // Attributes without a matching widget are stored but not drawn.
        if (_attributes.Length <= attributeIndex)
        {
            return;
        }

        // A label shows defaultText for null, otherwise the value's ToString.
        var isnull = _data.attributes[attributeIndex] == null;
        if (_attributes[attributeIndex] is UILabel)
        {
            ((UILabel)_attributes[attributeIndex]).text = isnull ? defaultText : _data.attributes[attributeIndex].ToString();
        }
        else if (_attributes[attributeIndex] is UITexture)
        {
            // A texture is assigned only while the item has a parent transform.
            if (transform.parent != null)
            {
                ((UITexture)_attributes[attributeIndex]).mainTexture = isnull ? null : (Texture)_data.attributes[attributeIndex];
            }
        }
        else if (_attributes[attributeIndex] is UISprite)
        {
            // For a sprite, a string value is a sprite name, and the sprite is rescaled square to
            // its current y scale. A non-string value is unboxed as a Color, white when null, so
            // any other type throws.
            var spriteName = _data.attributes[attributeIndex] as string;
            if (spriteName == null)
            {
                ((UISprite)_attributes[attributeIndex]).color = isnull ? Color.white : (Color)_data.attributes[attributeIndex];
            }
            else
            {
                var sprite = (UISprite)_attributes[attributeIndex];
                sprite.SetSprite(isnull ? string.Empty : spriteName);
                GUIMainBase.RescaleSquare(sprite, sprite.cachedTransform.localScale.y);
            }
        }
    }

    /// <summary>
    ///     Data를 기반으로 UI Map을 업데이트한다.
    /// </summary>
    public override void SetData(DataListItem data)
    {
        base.SetData(data);

        for (var index = 0; index < _attributes.Length; ++index)
        {
            _UpdateUI(index);
        }
    }

    /// <summary>
    ///     Data의 특정 UI 에 대응하는 UIElement를 업데이트 한다.
    /// </summary>
    public override void SetData(int attributeIndex, object attributeData)
    {
        base.SetData(attributeIndex, attributeData);
        _UpdateUI(attributeIndex);
    }
}
