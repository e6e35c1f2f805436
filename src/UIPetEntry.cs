/*
 * Shows one pet in a list. SetPetInfo fills the name, element icon, portrait, level and XP bar
 * from a pet profile and its character config, and tints the three backgrounds and the XP bar with
 * the element colour. The character id is remembered so GetPetProfile can fetch the current
 * profile back from the player's user profile.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPetEntry : MonoBehaviour {

    public Toggle m_toggle;
    public Text m_petnametext;
    public Image m_petelementimage;
    public UISplineSprite m_PetImage;
    public Text m_LevelText;
    public UISplineSprite m_XPBar;

    public Image m_BGTint1;
    public Image m_BGTint2;
    public Image m_BGTint3;

    private int m_petID;

    public Toggle GetToggle() {
        return m_toggle;
    }

    /// <summary>
    /// A missing toggle is skipped rather than causing an error.
    /// </summary>
    public void SetToggleGroup(ToggleGroup group) {
        if(m_toggle != null) {
            m_toggle.group = group;

        }
    }

    /// <summary>
    /// m_petID is 0 until SetPetInfo runs, so this lookup is only meaningful afterwards.
    /// </summary>
    public SyncablePetProfile GetPetProfile() {
        return PlayerBase.Player.GetUserProfile().GetPetProfile( m_petID );
    }

    public void SetPetInfo( SyncablePetProfile petprofile ) {

        int characterid = petprofile.m_CharacterID;
        m_petID = characterid;

        CharacterConfig character = GameCore.CharacterDatabase.GetCharacter( characterid );

        m_petnametext.text = GameCoreClient.TextDatabase.Text( character.playerFacingName );
        m_petelementimage.sprite = UIHelpers.GetElementIcon( character.baseElement );
        m_PetImage.sprite = RuntimeCharacterIcons.GetSprite(characterid);

        m_LevelText.text = petprofile.m_Level.ToString();
        m_XPBar.windowX = petprofile.GetNormalisedXP();

        m_BGTint1.color = UIHelpers.GetElementColor( character.baseElement );
        m_BGTint2.color = UIHelpers.GetElementColor( character.baseElement );
        m_BGTint3.color = UIHelpers.GetElementColor( character.baseElement );
        m_XPBar.color = UIHelpers.GetElementColor( character.baseElement );
    }

}
