/*
 * Singleton component that loads all game databases in Awake, each through its CreateFrom with a
 * fixed data name. It exposes them as static properties that read MonoSingleton<GameCore>.Instance
 * on every access. The item manager is created, initialised and loaded before the item database is
 * created. OnEnable then caches the gold and fragment item ids from ItemDatabase, which depends on
 * Unity running Awake before OnEnable on the same component.
 */
using UnityEngine;
using Framework;

public class GameCore : MonoSingleton<GameCore>
{
	// databases
	[SerializeField]
	private ItemDatabase m_ItemDatabase;
	[SerializeField]
	private CharacterDatabase characterDatabase;
	[SerializeField]
	private LootDatabase lootDatabase;
	[SerializeField]
	private SpawnPointDatabase spawnPointDatabase;
	[SerializeField]
	private MapDatabase mapDatabase;
	[SerializeField]
	private ControlFlowDatabase controlFlowDatabase;
	[SerializeField]
	private QuestDatabase questDatabase;
	[SerializeField]
	private ToyDatabase toyDatabase;
	[SerializeField]
	private ComboDatabase comboDatabase;
	[SerializeField]
	private CardDatabase cardDatabase;
	[SerializeField]
	private RewardsDatabase rewardsDatabase;
	/// <summary>
	/// Not serialized; it is set only in Awake.
	/// </summary>
	private AbilityDatabase m_AbilityDatabase;

    // managers
    [SerializeField]
    private ItemManager m_ItemManager;

    // commonly referenced items and currencies
    private int m_GoldItemID;
    /// <summary>
    /// Set in OnEnable by looking up the "Fragment" item.
    /// </summary>
    private int m_FragmentItemID;

    /// <summary>
    /// Loaded lazily by ProceduralItemNames().
    /// </summary>
    private ProceduralItemNames m_ProceduralItemNames;

	// ITEMS
	public static ItemDatabase ItemDatabase
	{
		// Every static accessor resolves the singleton instance on each call.
		get { return MonoSingleton<GameCore>.Instance.m_ItemDatabase; }
	}

	// CHARACTERS
	public static CharacterDatabase CharacterDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.characterDatabase; }
	}

	// GAME LOOT
	public static LootDatabase LootDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.lootDatabase; }
	}

	// SERVER SPAWNPOINTS
	public static SpawnPointDatabase SpawnPointDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.spawnPointDatabase; }
	}

	// MAPS
	public static MapDatabase MapDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.mapDatabase; }
	}

	// CONTROL FLOW
	public static ControlFlowDatabase ControlFlowDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.controlFlowDatabase; }
	}

	// QUESTS
	public static QuestDatabase QuestDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.questDatabase; }
	}

	// TOYS
	public static ToyDatabase ToyDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.toyDatabase; }
	}

	// COMBOS
	public static ComboDatabase ComboDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.comboDatabase; }
	}

	// CARDS
	public static CardDatabase CardDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.cardDatabase; }
	}

	// REWARDS
	public static RewardsDatabase RewardsDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.rewardsDatabase; }
	}

	// ABILITIES
	public static AbilityDatabase AbilityDatabase
	{
		get { return MonoSingleton<GameCore>.Instance.m_AbilityDatabase; }
	}

    // ITEM MANAGER
    public static ItemManager ItemManager
    {
        get { return MonoSingleton<GameCore>.Instance.m_ItemManager; }
    }

    // GOLD
    public static int GoldItemID
    {
        get { return MonoSingleton<GameCore>.Instance.m_GoldItemID; }
    }

    // FRAGMENTS
    public static int FragmentItemID
    {
        get { return MonoSingleton<GameCore>.Instance.m_FragmentItemID; }
    }

    private void Awake()
    {
        characterDatabase = CharacterDatabase.CreateFrom("Characters");
        lootDatabase = LootDatabase.CreateFrom("Loot");
        spawnPointDatabase = SpawnPointDatabase.CreateFrom("SpawnPoints");
        mapDatabase = MapDatabase.CreateFrom("Maps");
        controlFlowDatabase = ControlFlowDatabase.CreateFrom("ControlFlow");
        questDatabase = QuestDatabase.CreateFrom("Quests");
        toyDatabase = ToyDatabase.CreateFrom("ToyMapping");
        comboDatabase = ComboDatabase.CreateFrom("Combos");
        cardDatabase = CardDatabase.CreateFrom("Cards");
        rewardsDatabase = RewardsDatabase.CreateFrom("Rewards");
        m_AbilityDatabase = AbilityDatabase.CreateFrom("Abilities");
        CombatData.LoadSpreadsheetData();

        // Built in code, replacing any value serialized into m_ItemManager.
        m_ItemManager = new ItemManager();
        m_ItemManager.Initialise();
        m_ItemManager.Load();

        // Created after the item manager has been initialised and loaded.
        m_ItemDatabase = ItemDatabase.CreateFrom("Items");
        // Warms the lazy cache; the return value is discarded.
        ProceduralItemNames();
    }

    private void OnEnable()
    {
        // Unity throws if the "GameCore" tag is not defined in the project's tag list.
        tag = "GameCore";

        // Re-read on every enable from the item names "Gold" and "Fragment".
        m_GoldItemID = ItemDatabase.GetItemID("Gold");
        m_FragmentItemID = ItemDatabase.GetItemID("Fragment");
    }

    private void Update()
    {
    }

    public static ProceduralItemNames ProceduralItemNames()
    {
        // If the Resources load fails, the field stays null and the load is retried on the next
        // call.
        if (MonoSingleton<GameCore>.Instance.m_ProceduralItemNames == null)
        {
            MonoSingleton<GameCore>.Instance.m_ProceduralItemNames = Resources.Load("ProceduralItemNames", typeof(ProceduralItemNames)) as ProceduralItemNames;
        }

        return MonoSingleton<GameCore>.Instance.m_ProceduralItemNames;
    }
}
