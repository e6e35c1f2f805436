/*
 * Defines serializable NPC configuration types. The weapon config gives each weapon a fraction of
 * the NPC's DPS and an attack rate. The NPC config adds aggro radii, health, DPS, XP, scaling,
 * items, follower stats and tag ints on top of CharacterConfig. CharacterTags turns arrays of tag
 * names into single-bit masks held in static fields. Those fields stay 0 until the matching
 * Initialise method runs, and each later call overwrites them.
 */
using System;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class NPCWeaponConfig
{
    //Public Variables
    public float DPSSplit;
    public float attackRate;

    [Item]
    public int weaponItemID;
}

[Serializable]
public class NPCConfig : CharacterConfig
{
    //Public Properties
    [JsonIgnore]
    public float MainWeaponDPS { get { return DPS * mainWeapon.DPSSplit; } }
    [JsonIgnore]
    public float OffHandWeaponDPS { get { return DPS * offHandWeapon.DPSSplit; } }
    [JsonIgnore]
    public float MainWeaponDPSSPlit { get { return mainWeapon.DPSSplit; } }
    [JsonIgnore]
    public float OffHandWeaponDPSSPlit { get { return offHandWeapon.DPSSplit; } }

    //Public Variables
    public int m_NPCTags;
    public int m_PetTags;
    public int dropTable;

    public bool applyScale;

    public int m_DeathFlattenCurve;
    public int m_DeathSinkCurve;


    public int levelOffset;
    public int difficultyOffset;

    public float aggroTimer;
    public float aggroRadius;
    public float leashRadius;
    public float assistRadius;

    public float health;
    public float DPS;
    public float XP;

    /// <summary>
    /// Serialized as the enum member's name rather than its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public NPCType NPCType;
    public bool isSoloNPC;

    [GameAsset]
    public int spawnVFXID;

    [GameAsset]
    public int deathVFXID;

    [ControlFlowGraph]
    public int deathGraph;

    /// <summary>
    /// Empty arrays by default keep these non-null when the JSON omits the field, because Json.NET
    /// leaves initializer values in place for missing members.
    /// </summary>
    public int[] items                      = new int[0];
    public FollowerStatEntry[] m_FollowerStats = new FollowerStatEntry[0];

    public MinMaxRange yScale               = new MinMaxRange(1.0f, 1.0f);
    public MinMaxRange xzScale              = new MinMaxRange(1.0f, 1.0f);

    public int minLevel                     = 1;
    public int minDifficulty                = 1;

    /// <summary>
    /// Both weapon configs start non-null so the DPS properties can be read on a freshly built
    /// config.
    /// </summary>
    public NPCWeaponConfig mainWeapon        = new NPCWeaponConfig();
    public NPCWeaponConfig offHandWeapon     = new NPCWeaponConfig();
    public float damageSoakPercentage       = 40.0f;
}

[Serializable]
public class FollowerStatEntry
{
    public StatsComponent.Stat  m_Stat;
    public int                  m_Weight;

    [Module]
    public int                  m_ChanceToModule;
}


[Serializable]
public class HealthDPSAndXP
{
    /// <summary>
    /// The same three values that NPCConfig carries as health, DPS and XP, held as a standalone
    /// type.
    /// </summary>
    public float health;
    public float DPS;
    public float XP;
}

public static class CharacterTags
{
    //Public Methods
    public static int GetTagMask(string[] tags, string Tag)
    {
        // The tag's position in the array becomes its bit. For tags {"DPS","Healer","Pet"}, "Pet"
        // is at index 2, giving 1 << 2 = 4, and an absent tag gives 0. C# uses only the low five
        // bits of an int shift count, so index 32 would give 1 again.
        int TagIndex = Array.IndexOf<string>(tags, Tag);

        return (TagIndex == -1) ? 0 : 1 << TagIndex;
    }

    public static void InitialiseNPCTags(string[] tags)
    {
        //These are the tags used by the system, and so needed hard referencing.
        int ThingIndex = Array.IndexOf<string>(tags, "DPS");
        DPS = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        ThingIndex = Array.IndexOf<string>(tags, "Healer");
        Healer = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        ThingIndex = Array.IndexOf<string>(tags, "Pet");
        Pet = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        ThingIndex = Array.IndexOf<string>(tags, "Follower");
        Follower = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        ThingIndex = Array.IndexOf<string>(tags, "Use Range As The Crow Flies");
        RangeAsTheCrowFlies = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        ThingIndex = Array.IndexOf<string>(tags, "Non Combat NPC");
        NonCombatNPC = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        
        ThingIndex = Array.IndexOf<string>(tags, "Untargetable");
        Untargetable = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        ThingIndex = Array.IndexOf<string>(tags, "No Idle Extras");
        NoIdleExtras = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        ThingIndex = Array.IndexOf<string>(tags, "Walk Only");
        WalkOnly = (ThingIndex == -1) ? 0 : 1 << ThingIndex;

        ThingIndex = Array.IndexOf<string>(tags, "Invisible");
        Invisible = (ThingIndex == -1) ? 0 : 1 << ThingIndex;
    }

    /// <summary>
    /// Pet tags come from their own array, so their bit positions are independent of the NPC tag
    /// bits and may overlap them numerically.
    /// </summary>
    public static void InitialisePetTags(string[] tags)
    {
        int PetIndex = Array.IndexOf<string>(tags, "Standard");
        Pet_Standard = (PetIndex == -1) ? 0 : 1 << PetIndex;

        PetIndex = Array.IndexOf<string>(tags, "Player Summoned");
        Pet_PlayerSummoned = (PetIndex == -1) ? 0 : 1 << PetIndex;

        PetIndex = Array.IndexOf<string>(tags, "NPC Summoned");
        Pet_NPCSummoned = (PetIndex == -1) ? 0 : 1 << PetIndex;

        PetIndex = Array.IndexOf<string>(tags, "Warstone");
        Pet_Warstone = (PetIndex == -1) ? 0 : 1 << PetIndex;

        PetIndex = Array.IndexOf<string>(tags, "Spirit and Battlestone");
        Pet_SpiritAndBattlestone = (PetIndex == -1) ? 0 : 1 << PetIndex;

        PetIndex = Array.IndexOf<string>(tags, "Card Follower");
        Pet_CardFollower = (PetIndex == -1) ? 0 : 1 << PetIndex;
    }

    //Public Variables
    public static int DPS                               = 0;
    public static int Healer                            = 0;
    public static int Pet                               = 0;
    public static int Follower                          = 0;
    public static int Untargetable                      = 0;
    public static int RangeAsTheCrowFlies               = 0;
    public static int NonCombatNPC                      = 0;
    public static int NoIdleExtras                      = 0;
    public static int WalkOnly                          = 0;
    public static int Invisible                         = 0;

    public static int Pet_Standard                      = 0;
    public static int Pet_PlayerSummoned                = 0;
    public static int Pet_NPCSummoned                   = 0;
    public static int Pet_CardFollower                  = 0;
    public static int Pet_Warstone                      = 0;
    public static int Pet_SpiritAndBattlestone          = 0;

}
