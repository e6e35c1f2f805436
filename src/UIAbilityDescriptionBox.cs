/*
 * Fills an ability tooltip with icon, name and description. On Start, the box's sibling index
 * under its parent picks the ability slot from the player's ability handlers. Boxes beyond the
 * character's ability count, or created with no player, deactivate themselves.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIAbilityDescriptionBox : MonoBehaviour
{
    public int m_AbilityNumber;
    public UISplineSprite m_Image;
    public Text m_AbilityName;
    public Text m_AbilityDescription;
    private Sprite m_Sprite;
    private string m_TextName;
    private string m_TextDesc;


    // Use this for initialization
    void Start()
    {
		GetAbilityNumber ();

        UpdateToolTipData(m_AbilityNumber);
    }

    // Update is called once per frame
    void Update()
    {
    }

    void GetAbilityNumber()
    {
        if (PlayerBase.Player != null)
        {
            int siblingIndex = this.gameObject.transform.GetSiblingIndex();

			// The number of sibling boxes can exceed the number of abilities; the extra boxes are
			// switched off instead of indexing past the end.
			if (siblingIndex >= PlayerBase.Player.m_CharacterConfig.abilities.Length)
			{
				this.gameObject.SetActive(false);
			}
			else
			{
				PlayerCombatHandler pch = (PlayerBase.Player.CombatHandler() as PlayerCombatHandler);

				AbilityHandler ah = pch.GetAbilityHandlerByIndex(siblingIndex);

				m_AbilityNumber = ah.m_Ability.m_ID;
			}
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Empty or null name and description strings are replaced with fixed fallback text, so the
    /// labels never render blank.
    /// </summary>
    public void UpdateToolTipData(int abilityNumber)
    {
        Ability ability = GameCoreClient.AbilityManager.GetAbility(abilityNumber);
        m_Sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(ability.m_HudIcon);
        m_Image.sprite = m_Sprite;
        m_TextName = ability.m_Name;
        if (string.IsNullOrEmpty(m_TextName))
        {
            m_TextName = "Name missing";
        }
        m_AbilityName.text = m_TextName;
        m_TextDesc = ability.m_Description;
        if (string.IsNullOrEmpty(m_TextDesc))
        {
            m_TextDesc = "Description missing";
        }
        m_AbilityDescription.text = m_TextDesc;
    }
}
