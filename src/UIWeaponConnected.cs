/*
 * Shows a full-screen presentation when a weapon is attached to a character: a 3D character view,
 * names, level, order icons, and weapon-specific lighting and colours. ShowWeaponAttachedDialog
 * forwards to the instance registered in Start. That instance saves the light's state, fills the
 * view, hides the HUD, and turns off the game camera, which pauses the game and fades the music
 * out. EnableGameCamera(true) reverses the pause, restores the HUD and the saved light, so the two
 * calls come in pairs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIWeaponConnected : MonoBehaviour
{
    /// <summary>
    /// Set in Start and cleared in OnDestroy. While it is null, the static entry point does
    /// nothing.
    /// </summary>
    static UIWeaponConnected m_instance = null;
    
    public GameObject m_HudUI = null;
    public GameObject m_WeaponConnectedUI = null;
    public Text[] m_WeaponNameText;
    public Text[] m_WeaponLevelText;
    public Text[] m_CharacterNameText;
    public Text[] m_RaceNameText;
    public UI3DCharacter m_3dCharacter;
    public Image m_OrderIcon;
    public Image m_OrderIconleft;
    public Image m_OrderIconright;
    public Light m_Light;

    public UISplineSprite[] m_WeaponLevelColours;

    Camera m_GameCamera = null;

    public Color[] m_LevelColours = null;

    void Start()
    {
        m_instance = this;
    }

    void OnDestroy()
    {
        m_instance = null;
    }

    void OnEnable()
    {
        // Caches the main camera on each enable. ShowWeaponAttachedUI fetches it again if it is
        // still null.
        m_GameCamera = Camera.main;
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// Needs m_GameCamera to be set. Turning the camera on restores the lighting and HUD, unpauses,
    /// and fades the music back in over 0.25. Turning it off only pauses the game and music. Hiding
    /// the HUD is left to the caller.
    /// </summary>
    public void EnableGameCamera(bool bFlag)
    {
        m_GameCamera.enabled = bFlag;
        if (bFlag)
        {
            RestoreLightingInfo();
            UIHelpers.ShowGameObject(m_HudUI, true);
            GameCoreClient.PauseGame(false);
            GameCoreClient.AudioManager.UnpauseMusic(0.25f, -1f);
        }
        else
        {
            GameCoreClient.PauseGame(true);
            GameCoreClient.AudioManager.PauseMusic(0.25f);
        }
    }

    /// <summary>
    /// bSaved limits each saved snapshot to one restore. A restore without a prior save leaves the
    /// light unchanged.
    /// </summary>
    bool bSaved = false;
    Quaternion m_lightrot;
    Color m_lightCol;
    float m_lightIntensity;
    /// <summary>
    /// Each call overwrites the snapshot, so the values restored are those present at the latest
    /// save.
    /// </summary>
    public void SaveLightingInfo()
    {
        bSaved = true;
        m_lightCol = m_Light.color;
        m_lightIntensity = m_Light.intensity;
        m_lightrot = m_Light.transform.rotation;
    }

    public void RestoreLightingInfo()
    {
        if (bSaved)
        {
            m_Light.color = m_lightCol;
            m_Light.intensity = m_lightIntensity;
            m_Light.transform.rotation = m_lightrot;
            bSaved = false;
        }
    }

    void ShowWeaponAttachedUI(int CharacterDatabaseID, string PlayerName, string WeaponName, int WeaponLevel, int WeaponID)
    {
        // Saved before the weapon's colour, intensity and rotation overwrite the light below.
        SaveLightingInfo();
        if(m_GameCamera == null)
        {
            m_GameCamera = Camera.main;
        }

        //Recalcuate anyway
        m_3dCharacter.CharacterDatabaseID = CharacterDatabaseID;
        m_3dCharacter.cam = UI3DCharacter.UICamera.UseCameraBone;
        // Cleared so that extra objects from a previous weapon are not shown when this weapon has
        // none.
        m_3dCharacter.m_ExtraObjects = null;

        // Red is the fallback for text and level colours when WeaponID does not resolve to an
        // AttachableItem.
        Color ColourNameColour = Color.red;
        AttachableItem attachableItem = GameCoreClient.UserInventoryClient.GetItem(WeaponID) as AttachableItem;
        bool bHasOrder = false;
        Vector3 euleranagles = Vector3.zero;
        bool bJetpack = false;
        
        if (attachableItem != null)
        {
            AttachableItem attachableWeapon = attachableItem as AttachableItem;
            if (attachableWeapon != null)
            {
                bJetpack = attachableWeapon.IsJetpack();

                Element weaponElement = attachableWeapon.m_Element;
                Order order = CombatData.GetOrderFromElement(weaponElement);

                ColourNameColour = attachableWeapon.m_UITextColour;
                m_OrderIconleft.sprite = UIHelpers.GetOrderIcon(order);
                m_OrderIconright.sprite = UIHelpers.GetOrderIcon(order);


                Color cSkyBox = attachableWeapon.m_UISkyboxColour;
                // The skybox colour's alpha is forced to 0, whatever the weapon data holds.
                cSkyBox.a = 0;// set alpha to transparent
                m_3dCharacter.m_SkyboxColour = cSkyBox;
                m_Light.color = attachableWeapon.m_UILightColour;
                m_Light.intensity = attachableWeapon.m_UILightIntensity;

                bHasOrder = true;
                euleranagles = attachableWeapon.m_UILightRotation;
                List<int> prefabs = new List<int>();
                // Zero ids mean no object. If both ids are zero, m_ExtraObjects stays null.
                if (attachableWeapon.m_UIVFX != 0)
                {
                    prefabs.Add(attachableWeapon.m_UIVFX);
                }
                if (attachableWeapon.m_UIFloorObject != 0)
                {
                    prefabs.Add(attachableWeapon.m_UIFloorObject);
                }
                if (prefabs.Count != 0)
                {
                    m_3dCharacter.m_ExtraObjects = prefabs.ToArray();
                }
            }
        }

        

        // Called after all character properties are set, so the view rebuilds with the new
        // character and extra objects.
        m_3dCharacter.Refresh();
        Order characterorder = UIHelpers.GetCharacterOrder(CharacterDatabaseID);
        m_OrderIcon.sprite = UIHelpers.GetOrderIcon(characterorder);
        CharacterRace characterRace = UIHelpers.GetCharacterRace(CharacterDatabaseID);
        string sRaceString = UITextHelpers.GetRaceString(characterRace);

        string sPlayersNameText = PlayerName;
        // A player name of "PLAYER" becomes "PLAYER'S".
        sPlayersNameText += "'S";

        for (int i = 0; i < m_RaceNameText.Length; i++)
        {
            m_RaceNameText[i].text = sRaceString;
        }
        for (int i = 0; i < m_CharacterNameText.Length; i++)
        {
            m_CharacterNameText[i].text = sPlayersNameText;

        }
        
        for (int i = 0; i < m_WeaponNameText.Length; i++)
        {
            m_WeaponNameText[i].text = WeaponName;
            m_WeaponNameText[i].color = ColourNameColour;
            
        }
        for (int i = 0; i < m_WeaponLevelText.Length; i++)
        {
            // Jetpacks show a single space instead of a level, but still take the weapon colour.
            if (!bJetpack)
            {
                m_WeaponLevelText[i].text = "Level " + WeaponLevel.ToString();
                m_WeaponLevelText[i].color = ColourNameColour;
            }
            else
            {
                m_WeaponLevelText[i].text = " ";
                m_WeaponLevelText[i].color = ColourNameColour;
            }

        }

        for (int i = 0; i < m_WeaponLevelColours.Length; i++)
        {
            m_WeaponLevelColours[i].color = ColourNameColour;
        }
        
        UIHelpers.ShowGameObject(m_HudUI, false);
        UIHelpers.ShowGameObject(m_WeaponConnectedUI, true);
        GameCoreClient.AudioManager.PlaySFX2D("Flourish");
        EnableGameCamera(false);

        // The light rotation is set only when the weapon was found. Otherwise the light keeps its
        // current rotation.
        if (bHasOrder)
        {
            Quaternion rotation = Quaternion.identity;
            
            var anims = m_3dCharacter.GetUIController();
            // When the character's animations are mirrored, the yaw is negated, so (30, 45, 0)
            // becomes (30, -45, 0).
            if (anims.AreAnimsMirrored())
            {
                euleranagles.y = -euleranagles.y;
            }

            rotation.eulerAngles = euleranagles;
            m_Light.transform.rotation = rotation;
        }
    }

    public static void ShowWeaponAttachedDialog(int CharacterDatabaseID, string PlayerName, string WeaponName, int WeaponLevel, int WeaponID)
    {
        if (m_instance != null)
        {
            // The main menu is hidden without a fade before the presentation is built.
            UIProxy.HideMainMenuNoFade();
            m_instance.ShowWeaponAttachedUI(CharacterDatabaseID, PlayerName, WeaponName, WeaponLevel, WeaponID);
        }
    }

}
