/*
 * Holds the local player's state: it reacts to synced values and turns local actions into named
 * RPC requests. OnEnable fetches sibling components, subscribes to game and figure events and
 * publishes the instance, and NetworkInitialise builds the synced containers and hooks their
 * change handlers. Most public methods only forward an RPC, some with a reply callback. Methods
 * marked [NetworkRPC] run when called over the network: they spawn loot bags, summon or cancel the
 * pet, show flourishes and apply card buffs. Level loading runs OnLevelPreLoad, then
 * OnLevelInitialise, then the LevelReady coroutine, which unpauses the game once the player and
 * spawn handlers are ready.
 */
using Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The sync id ties this component to the "Player" network entity; synced fields such as playerXP
/// and m_Talents come from PlayerState and are built in NetworkInitialise.
/// </summary>
[NetworkSyncId("Player")]
public class PlayerStateClient : PlayerState
{
    /// <summary>
    /// Fetched from the same GameObject in OnEnable; figure, zone entry point and audio calls all
    /// go through it, so it must exist before RegisterForFigureEvents runs.
    /// </summary>
    private CharacterClient                 m_CharacterClient;
    private PlayerInventoryClient           m_PlayerInventory;
    private NPCSpawnPointHandlerClient      m_NPCSpawnPointHandler;
    public GatheringSpawnPointHandlerClient m_GatheringSpawnPointHandler;
    public ImportantItemStateClient         importantItemState;
    /// <summary>
    /// Set in FigureAvailable and cleared in FigureUnavailable, so accessory handlers are attached
    /// to at most one figure at a time.
    /// </summary>
    private Figure m_Figure;
    /// <summary>
    /// Local pet instance created by SummonPet; a non-null value blocks a second summon until
    /// CancelCurrentPet or KillPet clears it.
    /// </summary>
    private PetControl      m_CurrentActivePet;

    public PlayerStateClient()
    {
    }

    public static PlayerStateClient Instance { get; private set; }

    /// <summary>
    /// Subscribed to OnPlayerDestroyed in OnEnable; it drops the pause listener so no further pause
    /// RPCs are sent, then informs the UI and pauses the game.
    /// </summary>
    public void OnDisconnected(NetworkEntity _NetworkEntity)
    {
        GameEventManager.OnPauseStateChanged.RemoveListener(OnPauseStateChanged);

        UIProxy.OnClientDisconnected();
        GameCoreClient.PauseGame(true);
    }

    /// <summary>
    /// GetComponent calls must come before RegisterForFigureEvents, which subscribes through
    /// m_CharacterClient.
    /// </summary>
    public void OnEnable()
    {
        GameCoreClient.PlayerStateClient = this;

        GameEventManager.OnCharacterDeath.AddListener(OnCharacterDeath);
        GameEventManager.OnPauseStateChanged.AddListener(OnPauseStateChanged);
        GameEventManager.OnJetpackStateChanged.AddListener(OnJetpackStateChanged);

        m_CharacterClient = GetComponent<CharacterClient>();
        m_PlayerInventory = GetComponent<PlayerInventoryClient>();
        m_NPCSpawnPointHandler = GetComponent<NPCSpawnPointHandlerClient>();
        m_GatheringSpawnPointHandler = GetComponent<GatheringSpawnPointHandlerClient>();
        importantItemState = GetComponent<ImportantItemStateClient>();
        RegisterForFigureEvents();

        // Instance is set here but not cleared in OnDisable, unlike
        // GameCoreClient.PlayerStateClient.
        PlayerStateClient.Instance    = this;

        NetworkClient.ActiveClient.OnPlayerDestroyed += this.OnDisconnected;
    }
    
    /// <summary>
    /// Undoes the three GameEventManager subscriptions and the OnPlayerDestroyed handler added in
    /// OnEnable.
    /// </summary>
    public void OnDisable()
    {
        GameEventManager.OnCharacterDeath.RemoveListener(OnCharacterDeath);
        GameEventManager.OnPauseStateChanged.RemoveListener(OnPauseStateChanged);
        GameEventManager.OnJetpackStateChanged.RemoveListener(OnJetpackStateChanged);

        GameCoreClient.PlayerStateClient    = null;

        NetworkClient.ActiveClient.OnPlayerDestroyed -= this.OnDisconnected;
    }

    /// <summary>
    /// Creates every synced container before any handler can read it; each change handler only runs
    /// when a value arrives.
    /// </summary>
    public override void NetworkInitialise()
    {
        playerXP         = new SyncValueFloat();
        playerXP.OnSyncValueChanged += delegate(float val)
        {
        };

        // Level starts at 1. On each change, if a player exists, the handler shows the level-up
        // flourish, recalculates stats, restores full health and resource, then raises
        // OnLevelChanged.
        playerLevel      = new SyncValueInt(1);
        playerLevel.OnSyncValueChanged += delegate(int val)
        {
            if(PlayerBase.Player != null)
            {
                UIFlourishPopup.ShowLevelupFlourish(val);
                PlayerBase.Player.GetStatsComponent().CalculateCurrentStats();
                PlayerBase.Player.GetStatsComponent().SetToFullHealthAndResource();
                GameEventManager.OnLevelChanged.Invoke();
            }
        };

        m_MasteryLevel = new SyncValueInt(0);
        m_MasteryLevel.OnSyncValueChanged += delegate (int val)
        {
            if (PlayerBase.Player != null)
            {
                PlayerBase.Player.GetStatsComponent().CalculateCurrentStats();
            }
        };

        tutorialData     = new SyncSetInt(false);
        mapsVisited      = new SyncArrayInt(false, 0, false);

        m_CurrentPetID          = new SyncValueInt(0);
        m_CurrentActivePetID    = new SyncValueInt(0);
        // Both the HUD ability and combo arrays are created with 5 elements; a replaced element
        // only raises a refresh event and does not read the new value.
        m_HudAbilities          = new SyncArrayInt(false, 5, false);
        m_HudAbilities.OnElementReplaced += OnHudAbilityReplaced;
        
        m_AssignedCombos         = new SyncArrayInt(false, 5, false);
        m_AssignedCombos.OnElementReplaced += OnAssignedComboReplaced;

        m_Talents                = new SyncTalentArray(false);

        m_ZoneEntryPoints        = new SyncZoneEntryPointProfileDictionary(false);

        m_CardFollower      = new SyncableCardFollowerProfileRef();

        m_ComboData         = new SyncableComboDataRef();
        m_RecommendedDifficulty     = new SyncValueInt(0);
        // Both the recommended and current difficulty handlers ignore the new value and ask the
        // combat manager to recompute difficulty itself.
        m_RecommendedDifficulty.OnSyncValueChanged += delegate (int val)
        {
            GameCoreClient.CombatManager.SetDifficulty();
        };

        m_CurrentDifficulty     = new SyncValueInt(0);
        m_CurrentDifficulty.OnSyncValueChanged += delegate(int val)
        {
            GameCoreClient.CombatManager.SetDifficulty();
        };

        m_DungeonDifficulty     = new SyncValueInt(0);
        m_NormalDifficultyOffset     = new SyncValueInt(0);
        m_AutoRetaliate         = new SyncValueBool();
        // Auto-retaliate and loot notifications default to on until a synced value replaces them.
        m_AutoRetaliate.Value   = true;
        m_LootNotifications     = new SyncValueBool();
        m_LootNotifications.Value = true;

        m_dungeonTokenTotals            = new SyncArrayInt(false, 0, false);
        m_dungeonTimer    = new SyncValueFloat(0.0f);
        m_dungeonXP    = new SyncValueFloat(0.0f);
    }

    /// <summary>
    /// Only requests the change; m_AssignedCombos updates, and OnAssignedComboReplaced fires, when
    /// the synced array changes.
    /// </summary>
    public void AssignCombo(int Index, int ComboID)
    {
        NetworkRPC("AssignCombo", Index, ComboID);
    }

    public void AddCombatPickupXP(float xpAmount)
    {
        NetworkRPC("AddCombatPickupXP", xpAmount);
    }

    public void PurchaseItem(int ItemID, int Count)
    {
        NetworkRPC("PurchaseItem", ItemID, Count);
    }

    public void SellItem(int BagSlot, int ItemID, int Count)
    {
        NetworkRPC("SellItem", BagSlot, ItemID, Count);
    }
    
    /// <summary>
    /// The callback add/remove pairs below subscribe directly to the synced containers, so callers
    /// must remove what they add or the delegate stays attached.
    /// </summary>
    public void AddTalentsElementReplacedCallback(ElementReplacedOperation<SyncableTalent> callback)
    {
        m_Talents.OnElementReplaced += callback;
    }

    public void RemoveTalentsElementReplacedCallback(ElementReplacedOperation<SyncableTalent> callback)
    {
        m_Talents.OnElementReplaced -= callback;
    }
    public void AddTalentsModifiedCallback(Action callback)
    {
        m_Talents.OnModified += callback;
    }

    public void RemoveTalentsModifiedCallback(Action callback)
    {
        m_Talents.OnModified -= callback;
    }
    public void AddLevelModifiedCallback(Action<int> callback)
    {
        playerLevel.OnSyncValueChanged += callback;
    }

    public void RemoveLevelModifiedCallback(Action<int> callback)
    {
        playerLevel.OnSyncValueChanged -= callback;
    }
    
    public void AddXPModifiedCallback(Action<float> callback)
    {
        playerXP.OnSyncValueChanged += callback;
    }

    public void RemoveXPModifiedCallback(Action<float> callback)
    {
        playerXP.OnSyncValueChanged -= callback;
    }


    public void AddCurrentActivePetIDModifiedCallback(Action<int> callback)
    {
        m_CurrentActivePetID.OnSyncValueChanged += callback;
    }

    public void RemoveCurrentActivePetIDModifiedCallback(Action<int> callback)
    {
        m_CurrentActivePetID.OnSyncValueChanged -= callback;
    }

    /// <summary>
    /// Reports only NPC deaths that came from a spawn point that is not marked important, sending
    /// the death position, the spawned character ID and the spawn point hash.
    /// </summary>
    public void OnCharacterDeath(ControllableCharacterBase Character)
    {
        if (Character.IsNPC())
        {
            NPCBase npc = Character as NPCBase;
            if (npc.SpawnPoint() != null && !npc.SpawnPoint().IsImportant())
            {
                NetworkRPC("OnEnemyKilled", npc.transform.position, npc.SpawnPoint().CurrentSpawnedCharacterID(), npc.SpawnPoint().m_Hash);
            }
        }
    }

    /// <summary>
    /// The four corestone methods share one shape: send an RPC expecting a bool reply and pass that
    /// bool unchanged to replyAction when it arrives.
    /// </summary>
    public void UnlockCorestoneStat(int ItemID, int TierIndex, int StatIndex, Action<bool> replyAction)
    {
        this.NetworkRPCWithReply<bool>("UnlockCorestoneStat", ItemID, TierIndex, StatIndex).HandleReply(delegate (bool ok)
        {
            replyAction(ok);
        });
    }

    public void SpendFragments(int CurrencyID, int currencyamount, int ItemID, int TierIndex, int StatIndex, Action<bool> replyAction)
    {
        this.NetworkRPCWithReply<bool>("SpendFragments", CurrencyID, currencyamount, ItemID, TierIndex, StatIndex).HandleReply(delegate (bool ok)
        {
            replyAction(ok);
        });
    }
    
    public void RevertCorestone(int CorestoneID, Action<bool> replyAction)
    {
        this.NetworkRPCWithReply<bool>("RevertCorestone", CorestoneID).HandleReply(delegate (bool ok)
        {
            replyAction(ok);
        });
    }

    public void RecycleCorestone(int CorestoneID, Action<bool> replyAction)
    {
        this.NetworkRPCWithReply<bool>("RecycleCorestone", CorestoneID).HandleReply(delegate (bool ok)
        {
            replyAction(ok);
        });
    }

    /// <summary>
    /// Creates a pickup at Position through the combat manager; if the created object is not a
    /// LootBagPickup the cast yields null and nothing is initialised.
    /// </summary>
    [NetworkRPC]
    private void TriggerLootBag(Vector3 Position, int LootID, int Definition)
    {
        LootBagPickup lootbag = GameCoreClient.CombatManager.CreateLootBagPickup(Position) as LootBagPickup;

        if(lootbag != null)
        {
            lootbag.Initialise(LootID, (LootPickupDefinition)Definition);
        }
    }

    /// <summary>
    /// Drops the loot bag at the local player's current position.
    /// </summary>
    [NetworkRPC]
    private void SpawnLoot(int LootID, int Definition)
    {
        PlayerBase  player   = PlayerBase.Player;
        TriggerLootBag(player.transform.position, LootID, Definition);
    }

    /// <summary>
    /// Drops loot at the important item found by key; an unknown key falls back to SpawnLoot,
    /// placing it at the player instead.
    /// </summary>
    [NetworkRPC]
    private void SpawnLootAtItem(int LootID, int Definition, string key)
    {
        var item = ImportantItemStateClient.FindItem(key);
        if (item != null)
        {
            TriggerLootBag(item.Position, LootID, Definition);
        }
        else
        {
            SpawnLoot(LootID, Definition); // fallback
        }
    }

    public void CollectLoot(int LootID)
    {
        NetworkRPC("OnLootBagCollected", LootID);
    }

    public void DestroyLoot(int LootID)
    {
        NetworkRPC("OnLootBagDestroyed", LootID);
    }

    /// <summary>
    /// An unknown ItemID logs nothing; otherwise the log line shows the localised item name and the
    /// count, e.g. "Looted: &lt;name&gt; (3)".
    /// </summary>
    [NetworkRPC]
    public void ShowLootAwarded(int ItemID, int count)
    {
        Item item = GameCore.ItemDatabase.GetItem(ItemID);
        if (item != null)
        {
            string message = string.Format("Looted: {0} ({1})", GameCoreClient.TextDatabase.Text(item.playerFacingName), count.ToString());
            UIGameLog.AddMessage(message, false);
        }
    }

    [NetworkRPC]
    private void XPAwarded(float Amount, int CharacterID)
    {
        GameEventManager.OnXPAwarded.Invoke(Amount, CharacterID);
    }

    public void SetLevel(int Level)
    {
        NetworkRPC("SetLevel", Level);
    }

    public void ClearTutorialComplete(int tutorialID)
    {
        NetworkRPC("ClearTutorialComplete", tutorialID);
    }

    public void SetTutorialComplete(int tutorialID)
    {
        NetworkRPC("SetTutorialComplete", tutorialID);
    }

    /// <summary>
    /// Reads the synced tutorial set locally, so it reflects the last synced state, not a pending
    /// SetTutorialComplete request.
    /// </summary>
    public bool IsTutorialComplete(int tutorialID)
    {
        return tutorialData.Contains(tutorialID);
    }

    public void OnAssignedComboReplaced(int index, int OldComboID, int NewComboID)
    {
        GameEventManager.OnComboAssigned.Invoke();
    }

    [NetworkRPC]
    public void OnNewComboScanned(int ComboID)
    {
        PlayerBase player = PlayerBase.Player;
        if(player != null)
        {
            player.PlayerCombatHandler().ComboHandler().ReadyComboListWithNewlyScannedCombo(ComboID);
        }
    }

    public void CreateTriggeredLoot(Vector3 Position, int DropTableID)
    {
        NetworkRPC("CreateTriggeredLoot", Position, DropTableID);
    }

    /// <summary>
    /// Instantiates the pet 2.0 units around the player's position; an existing pet or an unknown
    /// ID only logs an error.
    /// </summary>
    [NetworkRPC]
    public void SummonPet(int CharacterID)
    {
        PlayerBase   player = PlayerBase.Player;
    
        if(m_CurrentActivePet != null)
        {
            Debug.LogError("SummonPet: Pet already active!");
            return;
        }

        m_CurrentActivePet = GameCore.CharacterDatabase.InstantiatePet(CharacterID, player, player.transform.position, 2.0f);
        if(m_CurrentActivePet == null)
        {
            Debug.LogError("SummonPet: Can't find Pet ID " + CharacterID + ". This is bad, please fix!");
        }
    }

    /// <summary>
    /// Kills the pet through its own killing-blow handler, naming the pet as its own killer, and
    /// then forgets the local reference.
    /// </summary>
    [NetworkRPC]
    public void CancelCurrentPet()
    {
        if (m_CurrentActivePet == null)
        {
            Debug.LogError("CancelCurrentPet: No pets active!");
            return;
        }

        m_CurrentActivePet.HandleKillingBlowReceived(m_CurrentActivePet, 0, Element.None, -1);
        m_CurrentActivePet = null;
    }

    /// <summary>
    /// Local spawn handlers prepare first, then the pre-load RPC is sent.
    /// </summary>
    public void OnLevelPreLoad()
    {
        m_NPCSpawnPointHandler.OnLevelPreLoad();
        m_GatheringSpawnPointHandler.OnLevelPreLoad();
        NetworkRPC("OnLevelPreLoad");
    }

    public bool SelectGatheringPoint(Ray _Ray)
    {
        return m_GatheringSpawnPointHandler.SelectGatheringPoint(_Ray) != null ? true : false;
    }

    /// <summary>
    /// Both map IDs are reset to -1 first, so exactly one of them is set for a known map and both
    /// stay -1 for an unknown MapID. The RPC is sent in every case.
    /// </summary>
    public void OnLevelInitialise(int MapID)
    {
        CurrentMapID = -1;
        DungeonMapID = -1;

        MapDefinition mapDef = GameCore.MapDatabase.GetMapDefinition(MapID);
        if (mapDef != null)
        {
            if (mapDef.IsDungeon())
            {
                DungeonMapID = mapDef.id;
            }
            else
            {
                CurrentMapID = mapDef.id;
            }
        }

        NetworkRPC("OnLevelInitialise", MapID);
    }

    public void OnPauseStateChanged(bool State)
    {
        NetworkRPC("OnPauseStateChanged", State);
    }

    public void ActivatePet(int CharacterID)
    {
        NetworkRPC("ActivateStandardPet", CharacterID);
    }

    /// <summary>
    /// Looks up the character by its string ID and summons it as a card follower for 1800.0
    /// seconds; an unknown ID sends nothing.
    /// </summary>
    public void DEBUG_SummonCardFollower(string CharacterID)
    {
        CharacterConfig character = GameCore.CharacterDatabase.GetCharacter(CharacterID);
        if(character != null)
        {
            NetworkRPC("SummonCardFollower", character.id, 1800.0f);
        }
    }

    public void DEBUG_ActivatePet(string CharacterID)
    {
        CharacterConfig character = GameCore.CharacterDatabase.GetCharacter(CharacterID);
        if (character != null)
        {
            NetworkRPC("ActivateStandardPet", character.id);
        }
    }

    public void DismissPet()
    {
        NetworkRPC("DismissPet");
    }

    /// <summary>
    /// Clears the local reference before the RPC without destroying the pet here, so a later
    /// SummonPet is no longer blocked.
    /// </summary>
    public void KillPet(int CharacterID)
    {
        m_CurrentActivePet = null;
        NetworkRPC("KillPet", CharacterID);
    }

    public void ChangeCombatState(bool State)
    {
        NetworkRPC("OnCombatStateChanged", State);
    }

    /// <summary>
    /// The reply bool is passed straight to replyAction; m_Talents changes arrive separately
    /// through the talent callbacks.
    /// </summary>
    public void BuyTalent(int TalentIndex, Action<bool> replyAction)
    {
        this.NetworkRPCWithReply<bool>("BuyTalent", TalentIndex).HandleReply(delegate (bool ok)
        {
            replyAction(ok);
        });
    }

    public void RefundTalents()
    {
        NetworkRPC("RefundTalents");
    }

    public void SetHudAbility(int HudIndex, int AbilityID)
    {
        NetworkRPC("SetHudAbility", HudIndex, AbilityID);
    }

    public void OnHudAbilityReplaced(int index, int OldValue, int NewValue)
    {
        GameEventManager.OnRefreshHudAbilities.Invoke();
    }

    /// <summary>
    /// Converts the character client's database ID to int.
    /// </summary>
    public override int CharacterID()
    {
        return (int)m_CharacterClient.m_CharacterDatabaseID;
    }

    public void SetRecommendedDifficulty(int Value)
    {
        NetworkRPC("SetRecommendedDifficulty", Value);
    }

    public void SetNormalDifficultyOffset(int Value)
    {
        NetworkRPC("SetNormalDifficultyOffset", Value);
    }

    public void SetDungeonDifficulty(int Value)
    {
        NetworkRPC("SetDungeonDifficulty", Value);
    }

    public void SetDungeonComplete()
    {
        NetworkRPC("SetDungeonComplete");
    }

    /// <summary>
    /// The reward type enum is sent as its int value, and the float reply is handed to replyAction
    /// unchanged.
    /// </summary>
    public void RequestRewardCooldown(RewardDefinition.Type RewardType, Action<float> replyAction)
    {
        this.NetworkRPCWithReply<float>("RequestRewardCooldown", (int)RewardType).HandleReply(delegate (float ok)
        {
            replyAction(ok);
        });
    }

    public void AddDungeonTimerModifiedCallback(Action<float> callback)
    {
        m_dungeonTimer.OnSyncValueChanged += callback;
    }

    public void RemoveDungeonTimerModifiedCallback(Action<float> callback)
    {
        m_dungeonTimer.OnSyncValueChanged -= callback;
    }

    /// <summary>
    /// Starts the coroutine by its string name, so renaming LevelReady breaks this call without a
    /// compile error.
    /// </summary>
    public void StartLevelReadyCoroutine()
    {
        StartCoroutine("LevelReady");
    }

    /// <summary>
    /// Polls once per frame until PlayerBase.Player exists, then tells the player and combat
    /// manager the level is ready. It then waits until both spawn point handlers report
    /// ReadyToUpdate before sending the RPC and spawning.
    /// </summary>
    IEnumerator LevelReady()
    {
        while (PlayerBase.Player == null)
        {
            yield return null;
        }

        PlayerBase.Player.OnLevelReady();
        GameCoreClient.CombatManager.OnLevelReady();

        while (!m_NPCSpawnPointHandler.ReadyToUpdate() || !m_GatheringSpawnPointHandler.ReadyToUpdate())
        {
            yield return null;
        }

        NetworkRPC("OnLevelReady");

        GameCoreClient.InitialiseZoneEntryPoints();

        // must have zone entry point to spawn at, so check for null and assign the default if there's none
        if(m_CharacterClient.m_CurrentZoneEntryPoint.Value.IsNullOrEmpty())
        {
            m_CharacterClient.m_CurrentZoneEntryPoint.Value = GameCoreClient.DefaultZoneEntryPoint().name;
        }

        // Registration uses the entry point name, falling back to the default one when empty,
        // together with the character's current map ID.
        RegisterZoneEntryPoint(m_CharacterClient.m_CurrentZoneEntryPoint.Value);

        // The spawn event, camera enable, collection, loading screen hide and unpause come last,
        // so the player is only shown and unpaused after the entry point is set.
        GameEventManager.OnSpawnAtZoneEnter.Invoke();
        GameCoreClient.GameCamera.enabled = true;
        GC.Collect();
        GameCoreClient.LoadingScreen().HideLoadingScreenDelayed();
        GameCoreClient.PauseGame(false);
        
    }

    public void SetComboData(int ID, float Charge, int Multiplier)
    {
        NetworkRPC("SetComboData", ID, Charge, Multiplier);
    }

    public void SetPlayerAlive(bool Alive)
    {
        NetworkRPC("SetPlayerAlive", Alive);
    }

    public void SetAutoRetaliate(bool Value)
    {
        NetworkRPC("SetAutoRetaliate", Value);
    }

    public void SetLootNotifications(bool Value)
    {
        NetworkRPC("SetLootNotifications", Value);
    }

    public void RegisterZoneEntryPoint(string Name)
    {
        NetworkRPC("RegisterZoneEntryPoint", m_CharacterClient.CurrentMapID, Name);
    }

    /// <summary>
    /// Compares squared distances, which ranks the same as real distances without a square root.
    /// For example, entries 3 and 4 units away give 9 and 16, so the first wins. On a tie the
    /// earlier entry is kept because the test is strict. A map with no profile returns the default
    /// entry point; a profile with no entries returns null.
    /// </summary>
    public ZoneEntryPoint GetClosestZoneEntryPoint(Vector3 Position)
    {
        SyncableZoneEntryPointProfile Profile;
        if (!m_ZoneEntryPoints.TryGetValue(m_CharacterClient.CurrentMapID, out Profile))
        {
            return GameCoreClient.DefaultZoneEntryPoint();
        }
        
        float min = float.MaxValue;
        ZoneEntryPoint closest = null;

        for (int i = 0, iMax = Profile.m_Entries.Count; i < iMax; i++)
        {
            ZoneEntryPoint zoneEntryPoint = GameCoreClient.GetZoneEntryPoint(Profile.m_Entries[i]);
            float tmpMin = (Position - zoneEntryPoint.transform.position).sqrMagnitude;

            if (tmpMin < min)
            {
                min = tmpMin;
                closest = zoneEntryPoint;
            }
        }

        return closest;
    }

    /// <summary>
    /// The combat manager is told the outcome either way; only a failed collection adds the
    /// inventory-space message to the log.
    /// </summary>
    [NetworkRPC]
    public void LootbagCollected(int LootID, bool WasCollected)
    {
        if(WasCollected)
        {
            GameCoreClient.CombatManager.LootbagCollected(LootID, true);
        }
        else
        {
            GameCoreClient.CombatManager.LootbagCollected(LootID, false);
            UIGameLog.AddMessage("Not enough inventory space!", true);
        }
    }

    /// <summary>
    /// Splits seconds into whole hours, minutes and seconds by integer division. For example, 3725
    /// gives 1 hour with 125 left, then 2 minutes with 5 left, then 5 seconds.
    /// </summary>
    [NetworkRPC]
    void DisplayRewardCooldownFailedMessage(int Type, int RemainingTime)
    {
        int hours = RemainingTime / (60 * 60);
        RemainingTime -= hours * (60 * 60);
        int minutes = RemainingTime / 60;
        RemainingTime -= minutes * 60;
        int seconds = RemainingTime;

        UIGameLog.AddMessage("Card effect on cooldown! Try again in " + hours + " hours, " + minutes + " minutes and " + seconds + " seconds.", false);
    }

    [NetworkRPC]
    void ApplyRewardModule(int ModuleID, int RemainingTime)
    {
        PlayerBase  player   = PlayerBase.Player;
        if(player != null)
        {
            // remove existing before adding a new one
            player.AbilityEffectHandler().RemoveCardBuffs();

            // The module is added with the player as both target and position source, and with
            // null and -1 for the other arguments.
            player.AbilityEffectHandler().AddModuleExternal(null, 
                                                            player, 
                                                            player.transform.position, 
                                                            player.transform.rotation, 
                                                            ModuleID, 
                                                            null, 
                                                            -1);

            // Update runs after the add and before the durations are set from RemainingTime; keep
            // these three calls in this order.
            player.AbilityEffectHandler().Update();

            player.AbilityEffectHandler().ModifyCardBuffDurations(RemainingTime);
        }
    }

    /// <summary>
    /// Shows the flourish every time, but the sound, light sequence and corestone update happen
    /// only while a figure is connected.
    /// </summary>
    [NetworkRPC]
    void ItemLevelUp(int inventorySlot, int ItemID, int Level)
    {
        UIFlourishPopup.ShowItemLevelUpFlourish(ItemID, Level);

        Figure figure = m_CharacterClient.AvailableFigure;
        if (figure != null)
        {
            // The inventory slot is already in the right enum type
            AccessorySlot slot = (AccessorySlot)inventorySlot;

            // random accompanying audio
            string[] sounds = { "PowerIncrease", "NoStopping" };
            // Random.Range with int arguments excludes the upper bound, so the index is 0 or 1 and
            // stays in range.
            PlayFigureAudio(sounds[UnityEngine.Random.Range(0, sounds.Length)]);

            // random accompanying lightsequence
            var sequence = Framework.JsonConfigSingleton<Framework.FusionCoreSequenceDatabase, Newtonsoft.Json.Linq.JObject>.Instance.MultiColorChase
                .NewSequence()
                .SetRepetitions(5)
                .SetColor(0, Color.black)
                .SetColor(1, Color.red)
                .SetColor(2, Color.green)
                .SetColor(3, Color.blue)
                .SetPlaybackSpeed(6.0f)
                .SetFinishedAction(() =>
                {
                    m_PlayerInventory.UpdateFigureAccessoryCoreStone(slot);
                });
            figure.FusionCore.Sequencer.TryStartSequence(slot.ToFusableSlot(), sequence);
        }
    }

    [NetworkRPC]
    void PetLevelUp(int CharacterID, int Level)
    {
        UIFlourishPopup.ShowPetLevelUpFlourish(CharacterID, Level);
    }

    [NetworkRPC]
    void GatheringLevelUp(int Order, int Level)
    {
        UIFlourishPopup.ShowGatheringLevelUpFlourish(Order, Level);
    }

    public void BIAbilityUsage(int AbilityID)
    {
        NetworkRPC("BIAbilityUsage", AbilityID);
    }

    /// <summary>
    /// Figure Related
    /// </summary>
    public void RegisterForFigureEvents()
    {
        m_CharacterClient.OnFigureAvailable += FigureAvailable;
        m_CharacterClient.OnFigureUnavailable += FigureUnavailable;
    }

    /// <summary>
    /// Keeps the figure so FigureUnavailable can unsubscribe the same accessory handlers later.
    /// </summary>
    void FigureAvailable(Figure _figure)
    {
        m_Figure = _figure;
        m_Figure.OnAccessoryAttached += FigureAccessoryAttached;
        m_Figure.OnAccessoryDetached += FigureAccessoryDetached;

        UIGameLog.AddMessage(GameCoreClient.TextDatabase.Text("FigureConnected"), false);
    }

    /// <summary>
    /// Does nothing when no figure is stored, so the disconnect message is logged only once per
    /// connection.
    /// </summary>
    public void FigureUnavailable()
    {
        if (m_Figure != null)
        {
            m_Figure.OnAccessoryAttached -= FigureAccessoryAttached;
            m_Figure.OnAccessoryDetached -= FigureAccessoryDetached;
            m_Figure = null;

            UIGameLog.AddMessage(GameCoreClient.TextDatabase.Text("FigureDisconnected"), false);
        }
    }

    private void FigureAccessoryAttached(AccessorySlot slot, FigureAccessory accessory)
    {
        // Sends the slot as an int and the accessory ID, then handles the reply result.
        // LockedByOther and Error each choose a message template; any other result updates the
        // corestone for the slot.
        this.NetworkRPCWithReply<PlayerInventory.AccessoryChangeResult> ("FigureAccessoryChange", (int) slot, accessory.AccessoryId).HandleReply(
            (PlayerInventory.AccessoryChangeResult result) =>
            {
                string message = null;
                if (result == PlayerInventory.AccessoryChangeResult.LockedByOther)
                {
                    message = "Your {0} is currently locked to another player's device.\n\n" +
                              "It will become available once they have logged out.";
                }
                else if (result == PlayerInventory.AccessoryChangeResult.Error)
                {
                    message = "Lightseekers enountered a problem with your {0}. Please contact support";
                }

                if (message == null)
                {
                    m_PlayerInventory.UpdateFigureAccessoryCoreStone(slot);                                                                    
                }
                else
                {
                    // The dialog is only shown when the accessory ID maps to a game item; its
                    // localised name fills the {0} in the template.
                    int gameItemId;
                    if (GameCore.ToyDatabase.TryGetItem(accessory.AccessoryId, out gameItemId))
                    {
                        Item item = GameCore.ItemDatabase.GetItem(gameItemId);
                        UIPopupDialog.ShowDialog("Accessory Attachment Error", 
                                                 string.Format(message, GameCoreClient.TextDatabase.Text(item.playerFacingName)), 
                                                 UIPopupDialog.DialogMode.Ok,
                                                 null);
                    }
                }
            }
        );
    }

    /// <summary>
    /// A detach is sent as the same change RPC with AccessoryId.INVALID, with no reply handling.
    /// </summary>
    private void FigureAccessoryDetached(AccessorySlot slot, FigureAccessory accessory)
    {
        NetworkRPC("FigureAccessoryChange", (int) slot, AccessoryId.INVALID);
    }

    /// <summary>
    /// The screen is kept awake only while the jetpack is active and a figure is connected; any
    /// other change restores the system sleep setting.
    /// </summary>
    void OnJetpackStateChanged(bool active)
    {
        if (active && m_CharacterClient.AvailableFigure != null)
        {            
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            return;
        }        
        Screen.sleepTimeout = SleepTimeout.SystemSetting;        
    }

    public override PlayerInventory Inventory
    {
        get { return m_PlayerInventory; }
    }

    /// <summary>
    /// An unknown audio id does nothing; otherwise the definition is triggered with this player
    /// state.
    /// </summary>
    public override void PlayToyAudio(int id)
    {
        var toyAudio = GameCoreClient.ToyAudioDatabase.Definition(id);
        if (toyAudio != null)
        {
            toyAudio.Trigger(this);
        }
    }

    public override void PlayFigureAudio(string category)
    {
        m_CharacterClient.PlayFigureAudio(category);
    }

    public override void PlayFigureAudio(int clip)
    {
        m_CharacterClient.PlayFigureAudio(clip);
    }

    public override void PlayFigureSfx(string category)
    {
        m_CharacterClient.PlayFigureSfx(category);
    }

    public override void PlayFigureBinarySequence(string category)
    {
        m_CharacterClient.PlayFigureBinarySequence(category);
    }

    /// <summary>
    /// The four LED setters do nothing when there is no character client or no connected figure,
    /// and otherwise pass the arguments to the figure.
    /// </summary>
    public override void SetFigureLED(Color32 colour, float fadeSpeed)
    {
        var c = m_CharacterClient;
        if (c != null)
        {
            var figure = c.AvailableFigure;
            if (figure != null)
            {
                figure.UpdateFigureLedState(colour, fadeSpeed);
            }
        }
    }

    public override void SetFigureLED(Led.LedFlag channel, Color32 colour, float fadeSpeed)
    {
        var c = m_CharacterClient;
        if (c != null)
        {
            var figure = c.AvailableFigure;
            if (figure != null)
            {
                figure.UpdateFigureLedState(channel, colour, fadeSpeed);
            }
        }
    }

    public override void SetAccessoryLED(AccessorySlot accessorySlot, Color32 colour, float fadeSpeed)
    {
        var c = m_CharacterClient;
        if (c != null)
        {
            var figure = c.AvailableFigure;
            if (figure != null)
            {
                figure.UpdateAccessoryLedState(accessorySlot, colour, fadeSpeed);
            }
        }
    }

    public override void SetAccessoryLED(AccessorySlot accessorySlot, Led.LedFlag channel, Color32 colour, float fadeSpeed)
    {
        var c = m_CharacterClient;
        if (c != null)
        {
            var figure = c.AvailableFigure;
            if (figure != null)
            {
                figure.UpdateAccessoryLedState(accessorySlot, channel, colour, fadeSpeed);
            }
        }
    }

    /// <summary>
    /// Connected means the character client currently exposes a figure.
    /// </summary>
    public override bool IsToyConnected
    {
        get
        {
            return m_CharacterClient.AvailableFigure != null;
        }
    }
};

/*
 This class is used to convert between the isntance items we have in the gameplay system
 and the structure stored in the character data file.
 We cannot directly serialise the instance item because we don't always want to store *everything*.
 */
public class ArmourItemSaveData
{
    /// <summary>
    /// All four fields stay zero with the parameterless constructor.
    /// </summary>
    public int m_Rarity;
    public int m_Level;
    public int m_BaseItemID;
    public int m_RandomSeed;

    public ArmourItemSaveData()
    {

    }

    /// <summary>
    /// Copies only the base item, rarity, level and random seed from the armour item.
    /// </summary>
    public ArmourItemSaveData(ArmourItem _ArmourItem)
    {
        m_BaseItemID = _ArmourItem.m_BaseItemID;
        m_Rarity     = _ArmourItem.m_Rarity;
        m_Level      = _ArmourItem.m_Level;
        m_RandomSeed = _ArmourItem.m_RandomSeed;
    }
}

/*
 This class is used to convert between the isntance items we have in the gameplay system
 and the structure stored in the character data file.
 We cannot directly serialise the instance item because we don't always want to store *everything*.
 */
public class CorestoneItemSaveData
{
    /// <summary>
    /// Status and points spent for one stat.
    /// </summary>
    public class StatData
    {
        public CorestoneItem.StatStatus m_Status;
        public int m_PointsSpent;

        public StatData(CorestoneItem.StatStatus Status, int PointsSpent)
        {
            m_Status = Status;
            m_PointsSpent = PointsSpent;
        }
    }

    public class Tier
    {
        /// <summary>
        /// Capacity is set to the stat count, but the list starts empty and is filled by the
        /// caller.
        /// </summary>
        public List<StatData> m_Stats;

        public Tier(int NumStats)
        {
            m_Stats = new List<StatData>(NumStats);
        }
    }

    public List<Tier> m_Tiers;
    /// <summary>
    /// Rarity defaults to 1 when the parameterless constructor is used; the other constructor
    /// overwrites it.
    /// </summary>
    public int m_Rarity = 1;
    public int m_BaseItemID;
    public int m_RandomSeed;

    public CorestoneItemSaveData()
    {

    }

    public CorestoneItemSaveData(CorestoneItem _CorestoneItem)
    {
        m_BaseItemID = _CorestoneItem.m_BaseItemID;
        m_Rarity = _CorestoneItem.m_Rarity;
        m_RandomSeed = _CorestoneItem.m_RandomSeed;

        // Note: By iterating it like this, we don't force array index to relate to namehash.
        int NumTiers = _CorestoneItem.NumTiers();
        m_Tiers = new List<Tier>(NumTiers);
        // Tier i gets i + 1 stats, read by index from the item's tier array. For example, 3 tiers
        // give 1, 2 and 3 stats, 6 entries in total.
        for (int i = 0; i < NumTiers; i++)
        {
            int NumStats = i+1;
            m_Tiers.Add(new Tier(NumStats));
            for (int j = 0; j < NumStats; j++)
            {
                m_Tiers[i].m_Stats.Add(new StatData(_CorestoneItem.m_TierArray.m_Tiers[i].m_Stats[j].m_Status,
                                                    _CorestoneItem.m_TierArray.m_Tiers[i].m_Stats[j].m_PointsSpent));
            }
        }
    }
}
