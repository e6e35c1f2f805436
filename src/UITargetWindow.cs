/*
 * Draws health-bar panels for the local player, for the player's current target and for up to
 * m_MaxTargets NPCs in combat, and refreshes them every frame. Start clones one template panel per
 * enabled flag. Update then calls ShowPlayer, ShowPlayerTarget and ShowAggroMobs, and each of
 * these feeds UpdateTarget. UpdateTarget rebuilds the name, icon and element visuals only when a
 * panel's character changes, but it refreshes the health and resource fractions on every call. A
 * click on a panel raises OnTargetSelected with the character that panel shows, chosen by the
 * button index the panel was given at creation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework;

public class UITargetWindow : MonoBehaviour
{
    /// <summary>
    /// Sets the number of aggro slots. It is also the button index of the player panel, so
    /// ClickedFunc treats any index at or above this value as the player.
    /// </summary>
    public int m_MaxTargets = 4;
    public int m_AggroPaddingSize = 24;

    public GameObject m_HealthBarObject;
    public GameObject m_FindTargetButton;

    public UISplineSprite m_ElementIcon;
    public Sprite m_ElementFallbackSprite;

    /// <summary>
    /// The gem's colour comes from one of the three gradients below, picked by the element modifier
    /// between the shown NPC and the player.
    /// </summary>
    public UnityEngine.UI.Image m_ConsiderGem;
    public UIGradient m_ConsiderGemGradient;
    public Gradient GemGradient_Neutral;
    public Gradient GemGradient_Negative;
    public Gradient GemGradient_Positive;

    public GameObject m_xpbar;
    public UISplineSprite m_charactericon;
    public UnityEngine.UI.Text m_LevelText;

    /// <summary>
    /// These flags are read in both Start and Update. An entry exists only if its flag was set when
    /// Start ran.
    /// </summary>
    public bool m_ShowPlayerTarget;
    public bool m_ShowAggroMobs;
    public bool m_ShowPlayer;

    private TargetEntry m_CurrentTarget;
    private TargetEntry m_Player;
    /// <summary>
    /// Holds the aggro slots, filled in the order of the combat manager's in-combat list.
    /// </summary>
    private TargetEntry[] m_UIElements;

    /// <summary>
    /// Pairs a panel with the character it currently shows. m_bNoTarget records that the empty
    /// state has already been applied, so hiding or writing "NO TARGET" happens once per emptying
    /// and not every frame.
    /// </summary>
    public class TargetEntry
    {
        public UITarget m_UITarget;
        public ControllableCharacterBase m_npc;
        public bool m_bNoTarget;
    }

    delegate void ClickedDelegate(int num);

    void Start()
    {
        if (m_ShowPlayer)
        {
            m_Player = CreateTargetEntry(-1);
            // Replaces the -1 given at creation, so that ClickedFunc can tell the player panel
            // apart from aggro slots 0..m_MaxTargets-1.
            m_Player.m_UITarget.SetButtonIndex(m_MaxTargets);
        }

        if (m_ShowPlayerTarget)
        {
            // With index -1, ClickedFunc falls through both checks, so a click on this panel
            // raises no event.
            m_CurrentTarget = CreateTargetEntry(-1);
        }

        if (m_ShowAggroMobs)
        {
            m_UIElements = new TargetEntry[m_MaxTargets];

            for (int i = 0; i < m_MaxTargets; i++)
            {
                m_UIElements[i] = CreateTargetEntry(i);
            }
        }
    }

    /// <summary>
    /// Every entry wraps its own copy of m_HealthBarObject, made beside it, so each panel keeps its
    /// own button index and delegate.
    /// </summary>
    TargetEntry CreateTargetEntry(int buttonIndex)
    {
        GameObject node = null;

        if (m_HealthBarObject != null)
        {
            node = Instantiate(m_HealthBarObject, m_HealthBarObject.transform.parent);
        }
        TargetEntry TE = new TargetEntry();
        TE.m_UITarget = node.GetComponent<UITarget>();
        TE.m_npc = null;
        TE.m_bNoTarget = false;

        // Every entry shares ClickedFunc. Only the index set on the next line tells them apart.
        TE.m_UITarget.SetClickedDelegate(ClickedFunc);
        TE.m_UITarget.SetButtonIndex(buttonIndex);

        return TE;
    }

    /// <summary>
    /// Example with m_MaxTargets = 4: num 4 selects the player, num 2 selects
    /// m_UIElements[2].m_npc, and num -1 does nothing. An emptied slot passes its null m_npc.
    /// </summary>
    void ClickedFunc(int num)
    {
        if (num >= m_MaxTargets)
        {
            GameEventManager.OnTargetSelected.Invoke(m_Player.m_npc);
            return;
        }

        if (num >= 0)
        {
            GameEventManager.OnTargetSelected.Invoke(m_UIElements[num].m_npc);
        }
    }

    void Update()
    {
        

        // While no player exists, every panel keeps whatever it last showed.
        if (PlayerBase.Player == null)
        {
            return;
        }


        // ShowPlayerTarget runs before ShowAggroMobs, so the aggro highlight compares against the
        // m_CurrentTarget.m_npc stored earlier in this same frame.
        if (m_ShowPlayer)
        {
            ShowPlayer();
        }
        if (m_ShowPlayerTarget)
        {
            ShowPlayerTarget();
        }

        if (m_ShowAggroMobs)
        {
            ShowAggroMobs();
        }
    }

    void ShowAggroMobs()
    {
        List<ControllableCharacterBase> AllInCombat = GameCoreClient.CombatManager.GetInCombatList();
        int n = AllInCombat.Count;
        int aggrocount = 0;

        // Only NPCs take slots, in list order, and NPCs beyond m_MaxTargets are not shown. Example
        // with a limit of 4: a list of six characters holding five NPCs fills slots 0-3 with the
        // first four NPCs and drops the fifth.
        for (int i = 0; i < n; i++)
        {
            if (AllInCombat[i].IsNPC() == true)
            {
                if (aggrocount <= (m_MaxTargets - 1))
                {
                    bool bShowAsTarget = false;
                    // m_CurrentTarget exists only when m_ShowPlayerTarget is set.
                    if (m_CurrentTarget != null && AllInCombat[i] == m_CurrentTarget.m_npc)
                    {
                        bShowAsTarget = true;
                    }

                    UpdateTarget(m_UIElements[aggrocount], AllInCombat[i], bShowAsTarget,false,false);
                    aggrocount++;
                }
            }
        }


        // Empties the unused slots. For example, one NPC with m_MaxTargets = 4 passes null to
        // slots 1-3, which hides them because bAlwaysShow is false.
        if (aggrocount != m_MaxTargets)
        {
            for (int i = aggrocount; i < m_MaxTargets; i++)
            {
                UpdateTarget(m_UIElements[i], null, false,false,false);
            }
        }
    }

    /// <summary>
    /// The panel flashes only while the target is in combat. bAlwaysShow is true, so with no target
    /// the panel stays up and shows "NO TARGET" instead of hiding.
    /// </summary>
    void ShowPlayerTarget()
    {
        ControllableCharacterBase targ = PlayerBase.Player.CombatHandler().CurrentTarget();
        bool bShowAsTarget = false;
        if ((targ != null) && (targ.CombatHandler().IsInCombat()))
        {
            bShowAsTarget = true;
        }
        UpdateTarget(m_CurrentTarget, targ, bShowAsTarget, true,false);
    }

    void ShowPlayer()
    {
        ControllableCharacterBase targ = PlayerBase.Player;
        bool bShowAsTarget = false;
        if ((targ != null) && (targ.CombatHandler().IsInCombat()))
        {
            bShowAsTarget = true;
        }
        // isPlayer true sends UpdateTarget down the branch that shows the player's own name and
        // icon.
        UpdateTarget(m_Player, targ, bShowAsTarget, true,true);

        if (targ != null)
        {
           UIHelpers.ShowGameObject(m_xpbar, true);
           UIHelpers.ShowGameObject(m_LevelText.gameObject, true);
        }
    }
    
    /// <summary>
    /// bFlash drives SetIsCurrentTarget, bAlwaysShow decides between "NO TARGET" and hiding when
    /// npc is null, and isPlayer selects the name and icon source.
    /// </summary>
    void UpdateTarget(TargetEntry target, ControllableCharacterBase npc, bool bFlash, bool bAlwaysShow,bool isPlayer)
    {
        if ((npc != null))
        {

            // The setup below runs only when the character changes. A panel that keeps its
            // character skips it and only has its bars refreshed.
            if (target.m_npc != npc)
            {
                target.m_UITarget.gameObject.SetActive(true);
                target.m_bNoTarget = false;
                target.m_npc = npc;

                target.m_UITarget.ShowTargetHealthBar(true);
                if (isPlayer)
                {
                    CharacterClient thisplayer = PlayerBase.Player.GetCharacterClient();
                    if (thisplayer != null)
                        target.m_UITarget.SetTargetName(thisplayer.BaseCharacterName);

                    m_charactericon.sprite = RuntimeCharacterIcons.GetSprite(PlayerBase.Player.m_CharacterConfig.id);
                }
                else
                {
                    target.m_UITarget.SetTargetName(npc.gameObject.name);

                    // m_charactericon, m_LevelText, m_ElementIcon and the gem are single widgets
                    // shared by all panels. They show whichever character most recently changed on
                    // any panel. The null check on m_LevelText also skips the icon and gem
                    // updates.
                    if (m_LevelText != null)
                    {
                        m_LevelText.text = npc.CharacterLevel().ToString();
                        m_charactericon.sprite = RuntimeCharacterIcons.GetSprite(npc.m_CharacterConfig.id);

                        Element SenseElement = npc.m_CharacterConfig.baseElement;
                        Sprite SelectedSprite = m_ElementFallbackSprite;

                        // When the base element is Element.None, m_ElementFallbackSprite is shown.
                        if (SenseElement != Element.None)
                        {
                            SelectedSprite = UIHelpers.GetElementIcon(npc.m_CharacterConfig.baseElement);
                        }
                        m_ElementIcon.sprite = SelectedSprite;

                        if (m_ConsiderGem != null)
                        {
                            float modifier = 0.0f;
                            if (SenseElement != Element.None )
                            {
                                modifier = CombatData.ElementMod(SenseElement, PlayerBase.Player.BaseElement());
                            }

                            // A positive modifier selects GemGradient_Negative and a negative one
                            // selects GemGradient_Positive. Zero, including any NPC whose base
                            // element is Element.None, selects GemGradient_Neutral.
                            if (modifier > 0)
                            {
                                m_ConsiderGemGradient.m_ColourGradient = GemGradient_Negative;
                            }
                            else if (modifier < 0)
                            {
                                m_ConsiderGemGradient.m_ColourGradient = GemGradient_Positive;
                            }
                            else
                            {
                                m_ConsiderGemGradient.m_ColourGradient = GemGradient_Neutral;
                            }

                            // Marks the gem's mesh for rebuild so that the swapped gradient shows.
                            m_ConsiderGem.SetVerticesDirty();
                        }
                    }
                }




            }
            
            // The bars take fractions. For example, 30 current health out of 120 maximum gives
            // 0.25.
            float curhealth = npc.GetStatsComponent().m_CurrentHealth / npc.GetStatsComponent().MaxHealth();
            target.m_UITarget.SetTargetHealth(curhealth);

            curhealth = npc.GetStatsComponent().m_CurrentResource / npc.GetStatsComponent().MaxResource();
            target.m_UITarget.SetTargetResource(curhealth);



        }
        else
        {
            target.m_npc = null;
            // The empty state is applied only on the first call after the panel loses its
            // character, and the reset to false happens only when a new character arrives.
            if (target.m_bNoTarget == false)
            {
                target.m_bNoTarget = true;
                
                if (bAlwaysShow == true)
                {
                    target.m_UITarget.SetTargetName("NO TARGET");
                    target.m_UITarget.ShowTargetHealthBar(false);
                    if (m_FindTargetButton != null)
                        m_FindTargetButton.SetActive(true);

                }
                else
                {
                    target.m_UITarget.gameObject.SetActive(false);
                    if (m_FindTargetButton != null)
                        m_FindTargetButton.SetActive(true);

                }
            }
        
        }

        // The flash state is written on every call, including calls for empty panels.
        target.m_UITarget.SetIsCurrentTarget(bFlash);

        // Any call whose panel object is active hides the button again, so the button stays up
        // only across calls on hidden panels.
        if ((m_FindTargetButton != null) && (m_FindTargetButton.activeSelf == true)  &&
            (target.m_UITarget != null) && (target.m_UITarget.gameObject.activeSelf == true))
        {
            m_FindTargetButton.SetActive(false);
        }

    }
    
}
