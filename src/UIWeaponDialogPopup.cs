/*
 * A popup that shows weapon text lines and an icon, opened through ShowWeaponDialog. That static
 * method forwards to the instance registered in Start and logs an error when none exists. Each
 * setter skips fields left unassigned, so a layout may leave out any of the texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWeaponDialogPopup : MonoBehaviour 
{
    static UIWeaponDialogPopup m_Dialog = null;
    public GameObject m_DialogCanvas = null;
    public Text m_WeaponText;
    public Text m_LevelText;
    public Text m_HasteText;
    public Text m_DpsText;
    public Sprite m_NoWeaponImage;
    public UISplineSprite m_WeaponSprite;

	// Use this for initialization
	void Start () 
    {
        m_Dialog = this;
	}

    void OnDestroy()
    {
        m_Dialog = null;
    }

    public void _SetWeaponIcon(Sprite weaponicon)
    {
        if (m_WeaponSprite != null)
        {
            // A null icon falls back to the placeholder. If the placeholder is also unassigned,
            // the sprite is cleared.
            if (weaponicon == null)
            {
                weaponicon = m_NoWeaponImage;
            }
            m_WeaponSprite.sprite = weaponicon;
        }
    }

    public void _SetDialogText(string weapontext, string leveltext, string hastetext, string dpstext)
    {
        if (m_WeaponText != null)
        {
            m_WeaponText.text = weapontext;
        }
        if (m_LevelText != null)
        {
            m_LevelText.text = leveltext;
        }
        if (m_HasteText != null)
        {
            m_HasteText.text = hastetext;
        }
        if (m_DpsText != null)
        {
            m_DpsText.text = dpstext;
        }
    }

    public void _Show(bool bFlag)
    {
        // activeInHierarchy is also false while a parent is inactive, and then SetActive(true) is
        // still called even if the canvas is already active itself.
        if (m_DialogCanvas != null && m_DialogCanvas.activeInHierarchy != bFlag)
        {
            m_DialogCanvas.SetActive(bFlag);
        }
    }

    public static void ShowWeaponDialog(string weapontext, string leveltext, string hastetext, string dpstext, Sprite weaponicon)
    {
        if (m_Dialog != null)
        {
            m_Dialog._SetDialogText(weapontext, leveltext, hastetext, dpstext);
            m_Dialog._SetWeaponIcon(weaponicon);
            m_Dialog._Show(true);
        }
        else
        {
            Debug.LogError("WeaponDialog not found...");
        }
    }

}
