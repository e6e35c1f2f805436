/*
 * Map and mini-game definitions share an abstract base holding the ID, names and scene references.
 * A converter attribute sits on that base, and each subclass reports its kind through the abstract
 * type property. MapDefinition adds dungeon difficulty, zone, exit, minimap, music and server
 * scene settings. MiniGameDefinition adds flight-mode flags, lap and countdown settings, and star
 * thresholds for one and two players, which CalcStarRating reads.
 */
using System;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

/*
 * Map Definition JSON Converter is required to deserialise specialised maps:
 * https://stackoverflow.com/questions/8030538/how-to-implement-custom-jsonconverter-in-json-net
 */
[JsonConverter(typeof(MapDefinitionJsonConverter))]
[Serializable]
public abstract class BaseMapDefinition 
{
    public enum Type
    {
        Map,
        MiniGame
    }

    public int id;
    public string name;
    public int playerFacingName;

    /// <summary>
    /// Computed rather than stored: each concrete subclass returns a constant.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))] public abstract Type type { get; }

    public SceneEntry mainScene = new SceneEntry();
    public SceneEntry[] subScenes = new SceneEntry[0];
}

[Serializable]
public class MapDefinition : BaseMapDefinition
{
    /// <summary>
    /// Because of [Flags] and the string converter, combined values are written as comma-separated
    /// names, such as "ActiveInMenu, IsDungeon".
    /// </summary>
    [Flags]
    public enum Flags
    {
        ActiveInMenu = (1 << 0),
        IsDungeon = (1 << 1),
        IsTutorial = (1 << 2)
    }

    [JsonConverter(typeof(StringEnumConverter))] public Flags flags;
    [JsonConverter(typeof(StringEnumConverter))] public CharacterRace race;
    public int dungeonMinDifficulty = 1;
    public int dungeonRecommendedDifficulty = 1;
    public int minDifficulty = 0;
    public int[] graphs = null;
    [JsonConverter(typeof(StringEnumConverter))] public Order dungeonorder;
    public int exitMapID = 0;
    public string entryPointName = null;
    public int m_ZoneNumber;
    public int m_ZoneCurrency;
    public MinMaxRange m_AstralGatherSpawnDelay = new MinMaxRange(900, 1200);
    public int miniMap = 0;
    public int[] miniMapNavigation = new int[4];
    public Vector2 miniMapTR = Vector2.zero;
    public Vector2 miniMapBL = Vector2.zero;
    public int m_CombatMusic;
    public AssetEntry serverScene = new AssetEntry();

    public override Type type { get { return Type.Map; } }
}

[Serializable]
public class MiniGameDefinition : BaseMapDefinition
{
    [Flags]
    public enum Flags
    {
        ActiveInMenu        = (1 << 0),
        FlightShooter       = (1 << 1),     // Lylat Wars
        FlightRace          = (1 << 2),
        FlightCoinCollect   = (1 << 3),
        FlightBoost         = (1 << 4),
        TimeBasedRewards    = (1 << 5),
        HasCountdown        = (1 << 6),
    };

    [JsonConverter(typeof(StringEnumConverter))] public Flags flags;

    public int m_NumLaps = 0;
    public int m_TrackConfig;
    public int m_ExitMapID = 0;     //Levels are normally exitted by pressing the circle button, this is when the button is shown. Defaults to this world if not set. 
    public string m_EntryPointName = null;   // Target HelperPos object to go once the exitMapID is loaded
    public float m_Countdown = 120.0f;
    public float m_ScorePerMinute = 10.0f;
    public float m_MysteryBoxChance = 0.1f;
    /// <summary>
    /// With the all-zero defaults, any positive score earns 5 stars, and in time-based mode any
    /// non-negative time earns 1.
    /// </summary>
    public int[] m_1PlayerStarThresholds = new int[] {0, 0, 0, 0 };
    public int[] m_2PlayerStarThresholds = new int[] {0, 0, 0, 0 };

    public override Type type { get { return Type.MiniGame; } }

    /// <summary>
    /// True when any of the shooter, race or coin-collect bits is set; FlightBoost alone does not
    /// make a flight game.
    /// </summary>
    public bool IsFlightGame()          { return ((this.flags & (Flags.FlightShooter | Flags.FlightRace | Flags.FlightCoinCollect)) != 0); }
    public bool IsFlightShooter()       { return ((this.flags & (Flags.FlightShooter)) != 0); }
    public bool IsFlightRace()          { return ((this.flags & (Flags.FlightRace)) != 0); }
    public bool IsFlightCoinCollect()   { return ((this.flags & (Flags.FlightCoinCollect)) != 0); }
    public bool IsFlightBoost()         { return ((this.flags & (Flags.FlightBoost)) != 0); }
    public bool HasTimeBasedRewards()   { return ((this.flags & (Flags.TimeBasedRewards)) != 0); }
    public bool HasCountdown()          { return ((this.flags & Flags.HasCountdown) != 0); }

    /// <summary>
    /// Starts at 1 and adds one star for each of four thresholds passed, so the result runs from 1
    /// to 5. IsCoop selects the two-player array. With time-based rewards a value must be strictly
    /// below a threshold to pass, otherwise strictly above. For thresholds {100,200,300,400}, a
    /// score of 250 passes 100 and 200 and gives 3 stars, and a time of 250 passes 300 and 400,
    /// also giving 3. Both arrays need at least four elements.
    /// </summary>
    public int CalcStarRating(float ScoreOrTime, bool IsCoop = false)
    {
        int starRating = 1;
        for (int Index = 0; Index < 4; ++Index)
        {
            if (IsCoop)
            {
                if (HasTimeBasedRewards())
                {
                    if (ScoreOrTime < m_2PlayerStarThresholds[Index])
                    {
                        starRating += 1;
                    }
                }
                else
                {
                    if (ScoreOrTime > m_2PlayerStarThresholds[Index])
                    {
                        starRating += 1;
                    }
                }
            }
            else
            {
                if (HasTimeBasedRewards())
                {
                    if (ScoreOrTime < m_1PlayerStarThresholds[Index])
                    {
                        starRating += 1;
                    }
                }
                else
                {
                    if (ScoreOrTime > m_1PlayerStarThresholds[Index])
                    {
                        starRating += 1;
                    }
                }
            }
        }

        return starRating;
    }
};
