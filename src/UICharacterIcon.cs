/*
 * On enable or Refresh, fills the required Image with a character icon. ID 0 builds a sprite from
 * a 2047×1023 region of the shared runtime icon texture, with a centred pivot and 100 pixels per
 * unit; other IDs take their sprite from RuntimeCharacterIcons.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasRenderer))]
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(UnityEngine.UI.Image))]
public class UICharacterIcon : MonoBehaviour
{
    [Character]
    public int m_CharacterID;

    public void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        UnityEngine.UI.Image img = GetComponent<UnityEngine.UI.Image>();

        if (m_CharacterID == 0)
        {
            Texture2D texture = RuntimeCharacterIcons.GetTexture2D();
            Rect rect = new Rect(0, 0, 2047f, 1023f);
            // A new Sprite is created on each Refresh for ID 0.
            img.sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100);
        }
        else
        {
            img.sprite = RuntimeCharacterIcons.GetSprite(m_CharacterID);
        }
    }
}
