/*
 * Two small views used by the pet profile popup. UIPetAbility shows an ability's localized name
 * and its description, or hides itself when given no ability. UIPetCorestone fills one corestone
 * slot: an empty slot shows the slot type and "Empty" with its icons hidden, while a filled one
 * shows the name, item description and both icon sprites loaded from the asset database.
 */
using UnityEngine;
using UnityEngine.UI;

//holds custom draw functions for the petprofilepopup

public class UIPetAbility : MonoBehaviour {
    public Text m_nametext;
    public Text m_descriptiontext;

    public void PopulateAbility( Ability ability ) {
        if( ability == null ) {
            UIHelpers.ShowGameObject( gameObject, false );
        } else {
            m_nametext.text = GameCoreClient.TextDatabase.Text( ability.m_PlayerFacingName );
            // The description is shown as stored, without going through the text database.
            m_descriptiontext.text = ability.m_Description;
            UIHelpers.ShowGameObject( gameObject, true );
        }
    }

}

public class UIPetCorestone : MonoBehaviour {

    public Text m_nametext;
    public Text m_descriptiontext;
    public Image m_icon;
    public Image m_iconBackground;
    public CorestoneItem.CorestoneType m_type = CorestoneItem.CorestoneType.BattleStone;

    public void PopulateCorestone( CorestoneItem corestone ) {
        if( corestone == null ) {
            // The slot's own m_type names the empty slot, so the default BattleStone applies
            // unless it is set in the inspector.
            m_nametext.text = m_type.ToString();
            m_descriptiontext.text = "Empty";
            UIHelpers.ShowGameObject( m_icon.gameObject, false );
            UIHelpers.ShowGameObject( m_iconBackground.gameObject, false );
        } else {
            // Ids above 0 have a text-database key for the name; otherwise the item's own name
            // string is shown.
            if( corestone.id > 0 ) {
                m_nametext.text = GameCoreClient.TextDatabase.Text( corestone.playerFacingName );
            } else {
                m_nametext.text = corestone.name;
            }
            m_descriptiontext.text = UITextHelpers.GetItemDescription( corestone );

            m_icon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>( corestone.icon );
            m_iconBackground.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>( corestone.iconBackground );
            UIHelpers.ShowGameObject( m_icon.gameObject, true );
            UIHelpers.ShowGameObject( m_iconBackground.gameObject, true );
        }
    }   

    public void Show( bool bShow ) {
        UIHelpers.ShowGameObject( gameObject,bShow );
    }
}
