using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A sprite whose alpha is masked by a second texture.
/// </summary>
public class UISoftMaskSprite : MaskableGraphic
{
    [SerializeField] Sprite m_Sprite;
    [SerializeField] Texture2D m_AlphaMask;

    public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }

    public void SetAlphaMask(Texture2D mask)
    {
        m_AlphaMask = mask;
        SetMaterialDirty();
    }
}
