/*
 * Fills a stats panel for the local player each time it is enabled. Level, mastery and XP come
 * from the player state and health, mana and combat values from the stats component, and each
 * number is written into the Text in m_statText at the position of its StatIndex. It also shows
 * gathering skills for six orders, the first configured passive, and the player's element and
 * order with their icons. If the player, its stats component or its state is missing, nothing is
 * written and the panel keeps its previous text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInventoryStats : MonoBehaviour
{
    /// <summary>
    /// Each member's value is the index into m_statText of the Text that shows it, so the array
    /// must follow the same order and hold at least 16 entries. Reordering this enum without
    /// reordering the array puts values under the wrong labels.
    /// </summary>
    public enum StatIndex
    {
        Level = 0,
        Mastery,
        XP,
        Health,
        Mana,
        Damage,
        Defence,
        Recovery,
        PassiveName,
        PassiveDescription,
        Gathering1,
        Gathering2,
        Gathering3,
        Gathering4,
        Gathering5,
        Gathering6
    }

    public Text[]				m_statText;
    public GameObject			m_masteryRoot;
    public Image				m_orderImage;
    public Image				m_elementImage;
    public Text					m_orderText;
    public Text					m_elementText;

    public void OnEnable()
	{
        UpdateStatDetails();
    }
	
	public void UpdateStatDetails()
    {
        PlayerBase playerBase = PlayerBase.Player;
		if (playerBase != null)
        {
            StatsComponent statsComponent = playerBase.GetStatsComponent();
            PlayerStateClient playerState = playerBase.GetPlayerState();
            if (statsComponent != null && playerState != null)
            {
                int level = playerState.PlayerLevel;
                int mastery = (int)playerState.MasteryLevel();
                int experience = (int)playerState.PlayerXP();
                // The casts to int drop any fractional part before display.
                int experienceMax = (int )playerState.PlayerLevelMaxXP();
                
                int health = (int)statsComponent.MaxHealth();
                int mana = (int)statsComponent.MaxResource();
                
                int damage = (int)statsComponent.m_CurrentStats.Value(StatsComponent.Stat.Damage);
                int defence = (int)statsComponent.m_CurrentStats.Value(StatsComponent.Stat.Defence);
                int recovery = (int)statsComponent.m_CurrentStats.Value(StatsComponent.Stat.Recovery);
                
                SetStatText(StatIndex.Level, level);
                SetStatText(StatIndex.Mastery, mastery);
                // XP is shown as current over the maximum for this level; for example, 350 and
                // 1000 give "350/1000".
                SetStatOfStatText(StatIndex.XP, experience, experienceMax);
                
                SetStatText(StatIndex.Health, health);
                SetStatText(StatIndex.Mana, mana);
                
                SetStatText(StatIndex.Damage, damage);
                SetStatText(StatIndex.Defence, defence);
                SetStatText(StatIndex.Recovery, recovery);
                
                // Gathering stats
                GatheringSpawnPointHandlerClient gatheringStats = playerState.m_GatheringSpawnPointHandler;
                SetStatText(StatIndex.Gathering1, gatheringStats.GetGatheringSkill(Order.Astral));
                SetStatText(StatIndex.Gathering2, gatheringStats.GetGatheringSkill(Order.Dread));
                SetStatText(StatIndex.Gathering3, gatheringStats.GetGatheringSkill(Order.Mountain));
                SetStatText(StatIndex.Gathering4, gatheringStats.GetGatheringSkill(Order.Nature));
                SetStatText(StatIndex.Gathering5, gatheringStats.GetGatheringSkill(Order.Storm));
                SetStatText(StatIndex.Gathering6, gatheringStats.GetGatheringSkill(Order.Tech));
                
                // Hide mastery row unless the player is max level.
                UIHelpers.ShowGameObject(m_masteryRoot, level == 50);
                
                // Passive
                int id = PlayerBase.Player.m_CharacterConfig.passives[0];
                // Only the first entry of passives is read, so the character config needs at least
                // one passive.
                Module module = GameCoreClient.AbilityManager.GetModule(id);
                if (module == null)
                {
                    // Indices 8 and 9 are PassiveName and PassiveDescription in StatIndex; when no
                    // module is found the name reads "None" and the description is blank.
                    m_statText[8].text = "None";
                    m_statText[9].text = string.Empty;
                }
                else
                {
                    // The name is looked up in the text database, while the description is shown
                    // exactly as stored on the module.
                    m_statText[8].text = GameCoreClient.TextDatabase.Text(module.m_PlayerFacingName);
                    m_statText[9].text = module.m_Description;
                }
                
                // element and order
                Element element = playerBase.BaseElement();
                Order order = playerBase.Order();
                m_elementText.text = UITextHelpers.GetElementString(element);
                m_orderText.text = UITextHelpers.GetOrderString(order);
                m_elementImage.sprite = UIHelpers.GetElementIcon(element);
                m_orderImage.sprite = UIHelpers.GetPlainOrderIcon(order);
            }
        }
    }
   
    /// <summary>
    /// Writes val as plain decimal text into the slot for statindex, with no grouping or other
    /// formatting.
    /// </summary>
    private void SetStatText( StatIndex statindex, int val )
	{
		m_statText[(int)statindex].text = val.ToString();
	}
	
	private void SetStatOfStatText(StatIndex statindex, int val1, int val2)
    {
        m_statText[(int)statindex].text = val1.ToString() + "/" + val2.ToString();
    }
}
