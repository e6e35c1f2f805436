/*
 * Every frame, sets which HUD weapon buttons are visible. In dev mode, meaning no object named
 * "System" was found at Start, the swap and jetpack buttons show and the wielded button hides.
 * Otherwise, the wielded button shows only while the player holds a weapon in either hand, with
 * its level text and icon updated. The level is cached so the text is rewritten only when it
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWeaponWielded : MonoBehaviour
{
    public GameObject m_WeaponWieldedButton = null;
    public GameObject m_WeaponSwapButton = null;
    public GameObject m_JetpackButton = null;
    public Sprite m_NoWeaponImage;

    public UISplineSprite m_WeaponSprite = null;

    public Text m_WeaponLevelText = null;

    void Start ()
    {
        // GameObject.Find only sees active objects. The check runs once, so later scene changes do
        // not switch the mode.
        if (GameObject.Find("System") == null)
        {
            m_thisisdevmode = true;
        }
    }
    /// <summary>
    /// -1 differs from the level GetWeaponLevel returns, so the first frame with a weapon always
    /// writes the text.
    /// </summary>
    int m_weaponlevel = -1;
    bool m_thisisdevmode = false;

    void Update () 
    {
        if (IsDevMode())
        {
            UIHelpers.ShowGameObject(m_WeaponWieldedButton, false);
            UIHelpers.ShowGameObject(m_WeaponSwapButton, true);
            UIHelpers.ShowGameObject(m_JetpackButton, true);
        }
        else
        {
            UIHelpers.ShowGameObject(m_WeaponSwapButton, false);
            UIHelpers.ShowGameObject(m_JetpackButton, false);

            AttachedItem AttachedWeapon = GetWeaponInventoryItem();
            if (AttachedWeapon == null)
            {
                UIHelpers.ShowGameObject(m_WeaponWieldedButton, false);
            }
            else
            {
                UIHelpers.ShowGameObject(m_WeaponWieldedButton, true);

                // The icon is always set to the placeholder sprite. The comparison below avoids
                // assigning it again every frame.
                Sprite weaponIconSprite = m_NoWeaponImage;
                int weaponlevel = GetWeaponLevel(AttachedWeapon);
                if (m_weaponlevel != weaponlevel)
                {
                    m_WeaponLevelText.text = weaponlevel.ToString();
                    m_weaponlevel = weaponlevel;
                }

                if (m_WeaponSprite.sprite != weaponIconSprite)
                {
                    m_WeaponSprite.sprite = weaponIconSprite;
                }
            }
        }
    }

    int GetWeaponLevel(AttachedItem AttachedWeapon)
    {
        int nWeaponLevel = 1;
        return nWeaponLevel;
    }

    /// <summary>
    /// The left hand is checked first, so when both hands hold weapons the left one is reported. An
    /// ItemID of 0 means an empty slot. Returns null when there is no player, no attachment
    /// handler, or no weapon in either hand.
    /// </summary>
    AttachedItem GetWeaponInventoryItem()
    {
        ControllableCharacterBase Controlcharacter = PlayerBase.Player;
        // A Unity object's implicit bool is false for both null and destroyed objects.
        if (Controlcharacter)
        {
            CharacterAttachmentHandler characterAttachment = Controlcharacter.CharacterAttachmentHandler();
            if (characterAttachment != null)
            {
                AttachedItem leftItem = characterAttachment.AttachedItem(AttachSlot.LeftHand);
                AttachedItem rightItem = characterAttachment.AttachedItem(AttachSlot.RightHand);
                if (leftItem.ItemID != 0 && leftItem.Item(GameCoreClient.UserInventoryClient).IsWeapon())
                {
                    return leftItem;
                }
                else if (rightItem.ItemID != 0 && rightItem.Item(GameCoreClient.UserInventoryClient).IsWeapon())
                {
                    return rightItem;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Returns true only when Start found no "System" object in the scene.
    /// </summary>
    bool IsDevMode()
    {
        if (m_thisisdevmode)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
