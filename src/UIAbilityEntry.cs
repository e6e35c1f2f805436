/*
 * One row in an ability list: icon, element, name, description and cooldown for the ability in
 * handler slot m_abilityindex. Locked abilities get a non-interactive toggle and the animator's
 * "Disabled" state. Locked talent abilities are hidden altogether. OnEnable caches the Toggle and
 * Animator before SetupAbility, because setup uses both.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAbilityEntry : MonoBehaviour
{
    public UISplineSprite m_Image;
    public Text m_AbilityName;
    public Text m_AbilityDescription;
    public Text m_AbilityCooldown;
    public Image m_AbilityElement;

    private Sprite m_Sprite;
    private string m_TextName;
    private string m_TextDesc;
    private Toggle m_toggle;
    private Animator m_animator;

    public int m_abilityindex = -1;

    public void OnEnable()
    {
        m_toggle = GetComponent<Toggle>();
        m_animator = GetComponent<Animator>();
        
        SetupAbility(m_abilityindex);
    }

	public Toggle GetToggle()
	{
		return m_toggle;
	}

	public void SetToggleGroup(ToggleGroup group)
	{
		if (m_toggle != null)
		{
			m_toggle.group = group;
		}
	}


    /// <summary>
    /// Hides the row only when the ability is locked and its lock type is one of the three talent
    /// types; an unlocked ability is shown. A locked non-talent ability, or one with no list entry,
    /// keeps its current visibility.
    /// </summary>
    public void HideIfLockedTalentAbility()
    {
        PlayerCombatHandler pch = (PlayerBase.Player.CombatHandler() as PlayerCombatHandler);

        AbilityHandler ah = pch.GetAbilityHandlerByIndex(m_abilityindex);
        int abilityNumber = ah.m_Ability.m_ID;
             
        Ability ability = GameCoreClient.AbilityManager.GetAbility(abilityNumber);

        if (!PlayerBase.Player.GetPlayerState().IsAbilityUnLocked(abilityNumber))
        {
            AbilityListEntry ale = PlayerBase.Player.PlayerConfig().GetAbilityListEntry(ability.m_ID);
            if (ale != null)
            {
                if ( (ale.m_LockType == AbilityListEntry.LockType.PrimaryTalent) ||
                     (ale.m_LockType == AbilityListEntry.LockType.SecondaryTalent1) ||
                     (ale.m_LockType == AbilityListEntry.LockType.SecondaryTalent2))
                {
                    UIHelpers.ShowGameObject(this.gameObject, false);
                }
            }
        }
        else
        {
            UIHelpers.ShowGameObject(this.gameObject, true);
        }
    }

    /// <summary>
    /// A -1 index means no slot is assigned; the index is still stored, and nothing is shown.
    /// </summary>
    public void SetupAbility(int abilityindex)
    {
        m_abilityindex = abilityindex;

        if (m_abilityindex == -1)
        {
            return;
        }

        PlayerCombatHandler pch = (PlayerBase.Player.CombatHandler() as PlayerCombatHandler);

        AbilityHandler ah = pch.GetAbilityHandlerByIndex(m_abilityindex);
        int abilityNumber = ah.m_Ability.m_ID;

        Ability ability = GameCoreClient.AbilityManager.GetAbility(abilityNumber);

        m_Sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(ability.m_HudIcon);
        m_Image.sprite = m_Sprite;

        m_AbilityElement.sprite = UIHelpers.GetElementIcon(ability.m_Element);

        // Turn the toggle off if the ability is locked
        m_toggle.interactable = PlayerBase.Player.GetPlayerState().IsAbilityUnLocked(abilityNumber);

        if (!m_toggle.interactable)
        {
            m_animator.Play("Disabled");
        }

        // A non-zero player-facing text ID takes priority over the ability's internal name.
        if (ability.m_PlayerFacingName != 0)
        {
            m_TextName = GameCoreClient.TextDatabase.Text(ability.m_PlayerFacingName);
        }
        else
        {
            m_TextName = ability.m_Name;
        }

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

        float cooldown = ability.m_CoolDown;
        m_AbilityCooldown.text = cooldown.ToString();

        HideIfLockedTalentAbility();
    }

}
