/*
 * Loads player and NPC character data from a file and builds runtime lookups: a merged characters
 * map, a map by exposed name, curve maps by ID and by name, and per-player ability lookups; it
 * also seeds the NPC and pet tag tables. Lookups return null for a missing entry and log an error
 * unless the key is the 0 or None sentinel. The remaining methods turn configs into live objects:
 * they deactivate the GameObject, set its layer, reuse or add the control component, initialise it
 * from the global, race and character configs, and most then reactivate it. Quest characters can
 * be built synchronously or through an IAssetLoader callback.
 */
using System;
using System.Collections.Generic;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A named animation curve that the database lookups find by numeric ID or by name.
/// </summary>
public class CharacterCurveEntry
{
    public string               name;
    public int                  m_ID;
    public AnimationCurve       m_Curve = new AnimationCurve();

    public override string ToString() { return name; }
}

public class CharacterCurveArray
{
    public CharacterCurveEntry[] m_Curves = new CharacterCurveEntry[0];
}

[Serializable]
public class CharacterDatabase
{
    //Public Consts
    public const string         filename = "Characters";
    private const int           version = 1;

    //Public Variables
    public Dictionary<int, NPCConfig>           npcs                = new Dictionary<int, NPCConfig>();
    public Dictionary<int, PlayerConfig>        players             = new Dictionary<int, PlayerConfig>();

    /// <summary>
    /// Not serialized; CreateFrom rebuilds it from players, then npcs.
    /// </summary>
    [JsonIgnore]
    public Dictionary<int, CharacterConfig>     characters          = new Dictionary<int, CharacterConfig>();

    public NPCGenericConfig                     globalNPCConfig     = new NPCGenericConfig();
    public PlayerGenericConfig                  globalPlayerConfig  = new PlayerGenericConfig();

    /// <summary>
    /// Private but marked JsonProperty, so Json.NET still reads it.
    /// </summary>
    [JsonProperty]
    private Dictionary<CharacterRace, RaceConfig>
                                                races               = new Dictionary<CharacterRace, RaceConfig>();

    [JsonProperty]
    private Dictionary<int, HealthDPSAndXP>     healthDPS           = new Dictionary<int, HealthDPSAndXP>();
    public Dictionary<int, CharacterUIConfig>   uiCharacters        = new Dictionary<int, CharacterUIConfig>();
    public CharacterCurveArray                  m_CurveArray        = new CharacterCurveArray();

    /// <summary>
    /// Filled from m_CurveArray by CreateCharacterCurveLookup; not serialized.
    /// </summary>
    private Dictionary<int, CharacterCurveEntry>    
                                                characterCurves     = new Dictionary<int, CharacterCurveEntry>();

    private Dictionary<string, CharacterCurveEntry> 
                                                characterCurveNames = new Dictionary<string, CharacterCurveEntry>();

    //Lylat Wars
    public Dictionary<int, FlightMiniGameCharacterConfig>
                                                lylatWarsCharacters = new Dictionary<int, FlightMiniGameCharacterConfig>();

    /// <summary>
    /// 32 tag names each, passed to CharacterTags when the database loads.
    /// </summary>
    [JsonProperty]
    private string[]                            m_NPCTags           = new string[32];

    [JsonProperty]
    private string[]                            m_PetTags           = new string[32];

    /// <summary>
    /// Null until CreateFrom fills it; GetCharacter(string) depends on it.
    /// </summary>
    private Dictionary<string, CharacterConfig> exposedAssets;

    //Public Functions    
    public NPCConfig GetNPC(int id)
    {
        NPCConfig retVal;

        // A miss on ID 0 does not log; retVal is null in either case. The other lookups by integer
        // ID, and GetRace with CharacterRace.None, follow the same pattern.
        if (!npcs.TryGetValue(id, out retVal) && id != 0)
        {
            Debug.LogError("Failed to find NPC: " + id);
        }

        return retVal;
    }

    public PlayerConfig GetPlayer(int id)
    {
        PlayerConfig retVal;

        if (!players.TryGetValue(id, out retVal) && id != 0)
        {
            Debug.LogError("Failed to find player: " + id);
        }

        return retVal;
    }

    public CharacterConfig GetCharacter(int id)
    {
        CharacterConfig retVal;

        if (!characters.TryGetValue(id, out retVal) && id != 0)
        {
            Debug.LogError("Failed to find character: " + id);
        }

        return retVal;
    }

    public CharacterUIConfig GetUICharacter(int id)
    {
        CharacterUIConfig retVal;

        if (!uiCharacters.TryGetValue(id, out retVal) && id != 0)
        {
            Debug.LogError("Failed to find UI character: " + id);
        }

        return retVal;
    }

    //Lylat Wars
    public FlightMiniGameCharacterConfig GetFlightMiniGameCharacter(int id)
    {
        FlightMiniGameCharacterConfig retVal;

        if (!lylatWarsCharacters.TryGetValue(id, out retVal) && id != 0)
        {
            Debug.LogError("Failed to find Lylat Wars character: " + id);
        }

        return retVal;
    }

    /// <summary>
    /// Every miss logs here, with no sentinel name.
    /// </summary>
    public CharacterConfig GetCharacter(string name)
    {
        CharacterConfig retVal;

        if (!exposedAssets.TryGetValue(name, out retVal))
        {
            Debug.LogError("Failed to find character: " + name);
        }

        return retVal;
    }

    public RaceConfig GetRace(CharacterRace id)
    {
        RaceConfig retVal;

        if (!races.TryGetValue(id, out retVal) && id != CharacterRace.None)
        {
            Debug.LogError("Failed to find race: " + id);
        }

        return retVal;
    }

    public HealthDPSAndXP GetHealthDPSAndXP(int id)
    {
        HealthDPSAndXP retVal;

        if (!healthDPS.TryGetValue(id, out retVal) && id != 0)
        {
            Debug.LogError("Failed to find HealthDPSAndXP: " + id);
        }

        return retVal;
    }

    public void CreateCharacterCurveLookup()
    {
        // Clearing first lets the lookup be rebuilt after m_CurveArray changes without clashing
        // with earlier entries; a repeated ID or name within the array still makes Add throw.
        characterCurves.Clear();
        characterCurveNames.Clear();
        foreach (var CharacterCurve in m_CurveArray.m_Curves)
        {
            characterCurves.Add(CharacterCurve.m_ID, CharacterCurve);
            characterCurveNames.Add(CharacterCurve.name, CharacterCurve);
        }
    }

    public CharacterCurveEntry GetCurve(int ID)
    {
        // 0 returns null without logging.
        if (ID == 0)
            return null;

        CharacterCurveEntry retVal = null;

        if (!characterCurves.TryGetValue(ID, out retVal))
        {
            Debug.LogError("Failed to find character curve " + ID);
        }

        return retVal;
    }

    public CharacterCurveEntry GetCurve(string ID)
    {
        CharacterCurveEntry retVal;

        if (!characterCurveNames.TryGetValue(ID, out retVal))
        {
            Debug.LogError("Failed to find character curve " + ID);
        }

        return retVal;
    }


    public static CharacterDatabase CreateFrom(string filename)
    {
        CharacterDatabase retVal = DataHelper.Load<CharacterDatabase>(filename, typeof(CharacterDatabase).Name, null, version);
        
        if (retVal != null)
        {
            //Setup characters
            retVal.characters = new Dictionary<int, CharacterConfig>();
            foreach (var entry in retVal.players)
            {
                retVal.characters.Add(entry.Key, entry.Value);
            }

            foreach (var entry in retVal.npcs)
            {
                retVal.characters.Add(entry.Key, entry.Value);
            }

            retVal.CreateCharacterCurveLookup();

            //Setup characters lookup based on exposed name
            retVal.exposedAssets = new Dictionary<string, CharacterConfig>();
            foreach (var entry in retVal.characters)
            {
                // Only characters with a non-empty exposed name can be found by name; two sharing
                // one name make Add throw.
                if (!string.IsNullOrEmpty(entry.Value.exposedName))
                {
                    retVal.exposedAssets.Add(entry.Value.exposedName, entry.Value);
                }
            }

            //Create player ability lookups
            foreach (var entry in retVal.players)
            {
                // Ability lookups are built for players only.
                entry.Value.CreateAbilityLookup();
            }

            //Initialise tags
            CharacterTags.InitialiseNPCTags(retVal.m_NPCTags);
            CharacterTags.InitialisePetTags(retVal.m_PetTags);
        }

        return retVal;
    }

    public void TogglePlayer(bool State)
    {
        // Turning the player off only deactivates it; turning it on reruns full initialisation
        // with its current config ID, which ends with the object active.
        PlayerBase player = PlayerBase.Player;

        if (State == false)
        {
            player.gameObject.SetActive(false);
        }
        else
        {
            InitialisePlayer(player.gameObject, player.m_CharacterConfig.id);
        }
    }

    public PetControl InstantiatePet(string CharacterID, ControllableCharacterBase Owner, Vector3 Position, float Radius)
    {
        // Resolves through the global GameCore.CharacterDatabase, not this instance.
        CharacterConfig character = GameCore.CharacterDatabase.GetCharacter(CharacterID);

        if (character != null)
           return InstantiatePet(character.id, Owner, Position, Radius);

        return null;
    }

    public PetControl InstantiatePet(int CharacterID, ControllableCharacterBase Owner, Vector3 Position, float Radius)
    {
        // The ID must name an NPC; any other ID returns null after GetNPC logs the miss.
        NPCConfig npcConfig = GameCore.CharacterDatabase.GetNPC(CharacterID);

        if (npcConfig == null)
            return null;
    
        // Taken from a pool, so the object may already carry a PetControl; Create runs only when
        // the component is newly added.
        GameObject pet = GameCoreClient.PoolInstantiate(npcConfig);

        // Parented without keeping its world position and kept inactive while it is configured.
        pet.transform.SetParent(GameCoreClient.InstancedNPCRoot, false);
        pet.SetActive(false);

        // A player's pet gets the player-pet layer; pets of anything else get the NPC layer.
        if (Owner.IsPlayer())
        {
            pet.SetLayerRecursive(Layers.PlayerPetBit);
        }
        else
        {
            pet.SetLayerRecursive(Layers.NPCBit);
        }

        PetControl petControl = pet.GetComponent<PetControl>();

        if (petControl == null)
        {
            petControl = pet.AddComponent<PetControl>();
            petControl.Create();
        }

        RaceConfig raceConfig = GetRace(npcConfig.race);

        petControl.InitialisePet(globalNPCConfig, raceConfig, npcConfig, Owner);
        petControl.CharacterNavigationHandler().CancelNavigation();
        petControl.CharacterController().ScaleCollider(petControl.transform.localScale);
        // Adds a health bar only when none exists yet, so a reused pooled pet does not collect
        // several.
        InstantiateHealthBarIfRequired(petControl.transform);

		if(npcConfig.playerFacingName != 0)
		{
        	pet.name = GameCoreClient.TextDatabase.Text(npcConfig.playerFacingName);
		}
		else
		{
			pet.name = "Anonymous Pet";
		}
		
		petControl.CharacterController().InitialiseBlobShadowAndCollider();

        // Animator setup and spawn placement run only after the pet is active again.
        pet.SetActive(true);

        petControl.SetupAnimator();

        petControl.InitialiseSpawn(Position, Radius);

        return petControl;
    }

    public void InitialisePlayer(GameObject Player, int ID)
    {
        // Same order as for pets: deactivate, set layer, reuse or add and create the control,
        // initialise from global, race and player config, fit collider and shadow, reactivate,
        // then set up the animator.
        Player.SetActive(false);
        Player.SetLayerRecursive(Layers.PlayerBit);

        PlayerControl playerControl = Player.GetComponent<PlayerControl>();

        if (playerControl == null)
        {
            playerControl = Player.AddComponent<PlayerControl>();
            playerControl.Create();
        }

        PlayerConfig playerConfig = GetPlayer(ID);
        RaceConfig raceConfig = GetRace(playerConfig.race);

        playerControl.InitialisePlayer(globalPlayerConfig, raceConfig, playerConfig);
        playerControl.CharacterController().ScaleCollider(playerControl.transform.localScale);
        playerControl.CharacterController().InitialiseBlobShadowAndCollider();
		
        Player.SetActive(true);

        playerControl.SetupAnimator();
    }

    public void InitialiseFlightMiniGamePlayer(GameObject Player, int ID, FlightMiniGameSpline FlightPath, int PlayerIndex,  MiniGameFigure _Figure, bool PlayOnDevice  )
    {
        Player.SetActive(false);
        Player.SetLayerRecursive(Layers.PlayerBit);
        
        // The flight mini-game uses its own player control; collider and animator setup are left
        // out here.
        FlightMiniGamePlayerControl playerControl = Player.GetComponent<FlightMiniGamePlayerControl>();

        if (playerControl == null)
        {
            playerControl = Player.AddComponent<FlightMiniGamePlayerControl>();
            playerControl.Create();
        }

        PlayerConfig playerConfig = GetPlayer(ID);
        RaceConfig raceConfig = GetRace(playerConfig.race);

        playerControl.Initialise( playerConfig, raceConfig, FlightPath, PlayerIndex, _Figure, PlayOnDevice );

        Player.SetActive(true);
    }


    public void InitialiseFlightMiniGameEnemy(GameObject Enemy, FlightMiniGameCharacterConfig EnemyConfig, FlightMiniGameEnemyWaveConfig WaveConfig, FlightMiniGameObjectSpawner _Spawner)
    {
        Enemy.SetActive(false);
        Enemy.SetLayerRecursive(Layers.NPCBit);
        
        FlightMiniGameEnemyControl enemyControl = Enemy.GetComponent<FlightMiniGameEnemyControl>();

        if (enemyControl == null)
        {
            enemyControl = Enemy.AddComponent<FlightMiniGameEnemyControl>();
            enemyControl.Create();
        }

        enemyControl.Initialise(EnemyConfig, WaveConfig, _Spawner);
    
        Enemy.SetActive(true);
    }


    private void InstantiateHealthBarIfRequired(Transform Parent)
    {
        // Searches for a child named Enemy Healthbar; only when none is found is the asset of that
        // name instantiated under Parent, keeping its local placement.
        Transform healthBarTransform = GameObjectExt.FindChildTransformByName(Parent.gameObject, "Enemy Healthbar", true);

        if (healthBarTransform == null)
        {
			GameObject healthBar = GameCoreClient.GameAssetDatabase.Instantiate("Enemy Healthbar") as GameObject;
			healthBar.transform.SetParent(Parent, false);
			healthBar.SetActive(true);
        }
    }

    public void InitialiseNPC(GameObject NPC, int ID)
    {
        NPC.SetActive(false);
        NPC.SetLayerRecursive(Layers.NPCBit);

        NPCConfig npcConfig = GetNPC(ID);
        NPCControl npcControl = null;

        // The NonCombatNPC tag bit selects the control type; any other NPC gets combat control.
        // Unlike the other initialisers, this one leaves the object inactive.
        if ((npcConfig.m_NPCTags & CharacterTags.NonCombatNPC) != 0)
        {
            npcControl = NPC.GetComponent<NonCombatNPCControl>();

            if (npcControl == null)
            {
                npcControl = NPC.AddComponent<NonCombatNPCControl>();
                npcControl.Create();
            }
        }
        else
        {
            npcControl = NPC.GetComponent<CombatNPCControl>();

            if (npcControl == null)
            {
                npcControl = NPC.AddComponent<CombatNPCControl>();
                npcControl.Create();
            }
        }

        InstantiateHealthBarIfRequired(NPC.transform);
        
        RaceConfig raceConfig = GetRace(npcConfig.race);
        npcControl.InitialiseNPC(globalNPCConfig, raceConfig, npcConfig);

    }

	public GameObject InstantiateQuestCharacter(int CharacterDatabaseID)
	{
		// Uses the global database and loads the asset and animator controller synchronously;
		// returns null when the ID is unknown or the asset is not a GameObject.
		CharacterConfig config = GameCore.CharacterDatabase.GetCharacter(CharacterDatabaseID);
		if(config == null)
		{
			return null;
		}

		GameObject character = GameCoreClient.GameAssetDatabase.Instantiate(config.asset) as GameObject;

		if (character != null)
		{
			character.SetActive(false);

			Animator animator = character.GetComponent<Animator>();

			if(animator != null)
			{
				animator.runtimeAnimatorController = GameCoreClient.GameAssetDatabase.Load<RuntimeAnimatorController>(config.animController);
				character.SetActive(true);
				animator.Play("Idle");
			}

			character.SetActive(true);
		} 

		return character;

	}

	/// <summary>
	/// Every path ends in one OnAssetLoaded call, with null when the ID is unknown or no object can
	/// be instantiated.
	/// </summary>
	public void InstantiateQuestCharacter(int CharacterDatabaseID, RuntimeAnimatorController controller, IAssetLoader<UnityEngine.Object> loader)
	{
		CharacterConfig config = GetCharacter(CharacterDatabaseID);
		if (config == null)
		{
			loader.OnAssetLoaded(null);
			return;
		}

		var loadOp = GameAssetManager.Instance.LoadAsync(config.asset);

		Async.Instance.Wait(
			() =>
			{
				return loadOp.IsDone;
			}, 
			() =>
			{
				GameObject prefab = loadOp.Asset as GameObject;
				GameObject character = prefab != null ? GameObject.Instantiate(prefab) as GameObject : null;

				if (character == null)
				{
					loader.OnAssetLoaded(null);
					return;
				}

				character.SetActive(false);

				Animator animator = character.GetComponent<Animator>();
				// Without an Animator the controller does not matter; a supplied controller skips
				// loading the configured one.
				if (animator == null)
				{
					SetupQuestCharacter(character, animator, controller, loader);
				}
				else if(controller != null)
				{
					SetupQuestCharacter(character, animator, controller, loader);
				}
				else
				{
					// Reassigns the captured loadOp, so the nested wait and its callback read the
					// controller load, not the prefab load.
					loadOp = GameAssetManager.Instance.LoadAsync(config.animController);

					Async.Instance.Wait(
						() =>
						{
							return loadOp.IsDone;
						}, 
						() =>
						{
							SetupQuestCharacter(character, animator, loadOp.Asset as RuntimeAnimatorController, loader); 
						}
					);
				}
			}
		);
	}

	private void SetupQuestCharacter(GameObject character, Animator animator, RuntimeAnimatorController controller, IAssetLoader<UnityEngine.Object> loader)
	{
		// The controller is set and the object activated before Idle plays; the finished object
		// then goes to the loader.
		if (animator != null)
		{
			animator.runtimeAnimatorController = controller;
			character.SetActive(true);
			animator.Play("Idle");
		}
		else
		{
			character.SetActive(true);
		}

		loader.OnAssetLoaded(character);
	}
}
