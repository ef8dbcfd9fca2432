/*
 * Assigns a given texture to the UITexture that is wired up in the Inspector.
 */
using UnityEngine;

public class UITexturePoller : MonoBehaviour
{
    [SerializeField] private UITexture _textureControl;

    void OnEnable()
    {
        
    }

    public void SetTexture(Texture2D texture)
    {
        this._textureControl.mainTexture = texture;
    }
}
