/*
 * Serializable configuration data for characters, read from JSON: per-character configs with
 * locomotion, controller and ability settings, shared player and NPC defaults, per-race bone and
 * reaction settings, talent branches, UI camera framing and flight mini-game enemy stats. Besides
 * talent branch allocation and the emptiness check, the types hold only fields and their defaults.
 * Enums marked with StringEnumConverter are written by name.
 */
using System;
using UnityEngine;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

#region Character Data classes

/// <summary>
/// Default firing is a three-shot burst with 0.25 between shots and 1.0 between bursts.
/// </summary>
[Serializable]
public class FlightMiniGameCharacterConfig
{
    [GameAsset]
    public int              asset;
    [GameAsset]
    public int              animController;
    [GameAsset]
    public int              m_DeathVFX;
    public string           m_TargetPoint;

    [Projectile]
    public int              m_Projectile;

    public FlightMiniGameFireType m_FireType;
    [FlightMiniGamePickup]
    public int              m_PickupTable;

    public float            m_Damage = 1.0f;
    public int              m_ShotsInBurst = 3;
    public float            m_ShotInterval = 0.25f;
    public float            m_BurstInterval = 1.0f;
    public float            m_Spread = 1.0f;
    public float            m_Health = 1.0f;
    public float            m_Scale = 1.0f;
    public float            m_CollisionRadius = 1.0f;
    public int              m_Score = 10;
    public float            m_PickupChance = 1.0f;
}

[Serializable]
public class FlightMiniGameAttackInfo
{
    [Projectile]
    public int              m_Projectile;

    public float            m_Damage;
    public int              m_ShotsInBurst;
    /// <summary>
    /// Both intervals here are ints, unlike the float intervals in FlightMiniGameCharacterConfig.
    /// </summary>
    public int              m_ShotInterval;
    public int              m_BurstInterval;
}
#endregion

#region Talent classes

/// <summary>
/// A talent slot with two talent IDs; IsEmpty treats 0 in both as unset.
/// </summary>
[Serializable]
public class TalentBranchEntry
{
    public int m_Talent1;
    public int m_Talent2;
}

[Serializable]
public class TalentBranch
{
    public Element              m_Element;
    public TalentBranchEntry[]  m_Talents;
    /// <summary>
    /// Not read from JSON, so in the derived branches it keeps the default entries their
    /// constructors create.
    /// </summary>
    [JsonIgnore]
    public AbilityListEntry[]   m_AbilityUnlocks;

    /// <summary>
    /// Allocates both arrays and fills every slot with a fresh entry, so no element is null.
    /// </summary>
    protected void InitialiseTalents(int NumTalents, int NumAbilityUnlocks)
    {
        m_Talents = new TalentBranchEntry[NumTalents];
        for (int i = 0; i < NumTalents; i++)
        {
            m_Talents[i] = new TalentBranchEntry();
        }

        m_AbilityUnlocks = new AbilityListEntry[NumAbilityUnlocks];
        for (int i = 0; i < NumAbilityUnlocks; i++)
        {
            m_AbilityUnlocks[i] = new AbilityListEntry();
        }
    }

    /// <summary>
    /// True only when every talent ID and every unlock ability ID is 0; empty arrays count as
    /// empty. Example: one entry with m_Talent2 = 7 returns false.
    /// </summary>
    public bool IsEmpty()
    {
        foreach (TalentBranchEntry talent in m_Talents)
        {
            if (talent.m_Talent1 != 0 || talent.m_Talent2 != 0)
                return false;
        }

        foreach (AbilityListEntry unlock in m_AbilityUnlocks)
        {
            if (unlock.m_AbilityID != 0)
                return false;
        }

        return true;
    }
}

[Serializable]
public class PrimaryTalentBranch
    : TalentBranch
{
    public PrimaryTalentBranch()
    {
        // Primary branches get six talent slots and five ability unlocks.
        InitialiseTalents(6, 5);
    }
}

[Serializable]
public class SecondaryTalentBranch
    : TalentBranch
{
    public SecondaryTalentBranch()
    {
        // Secondary branches get four talent slots and three ability unlocks.
        InitialiseTalents(4, 3);
    }
}
#endregion

#region Character generic config classes

[Serializable]
public class NPCGenericConfig
    : CharacterGenericConfig
{
    public NPCGenericConfig() {}
}

[Serializable]
public class PlayerGenericConfig
    : CharacterGenericConfig
{
    public int m_SpeedUpgradeDropTable;
    public int m_TreacleDebuffDropTable;

    public int m_AoEKillStatModule;
    public int m_AoEDamageStatModule;
    public int m_DefaultChanceToBuffHoTModule;
    public int m_DefaultChanceToBuffIncreasedDamageDoneModule;
    public int m_DefaultChanceToBuffReducedDamageReceivedModule;
    public int m_DefaultChanceToDebuffDoTModule;
    public int m_DefaultChanceToDebuffIncreasedDamageReceivedModule;
    public int m_DefaultChanceToDebuffReducedDamageDoneModule;
    public int m_DefaultChanceToDebuffStunModule;
    public int m_DefaultChanceToSummonDPSModule;
    public int m_DefaultChanceToSummonHealerModule;

    public int m_SpinOutVFX;

    public int m_HealVFX;
    public int m_SpeedUpgradeVFX;
    public int m_WeaponUpgradeVFX;

    public int m_PlayerHitVFX;
    public int m_ShieldVFX;
    public int m_DamageBoostVFX;
    public int m_InvincibilityVFX;
    public int m_SpeedBoostVFX;
    public int m_TreacleVFX;

    public PlayerGenericConfig() {}
}

/// <summary>
/// Sub-configs are created up front, so they exist even when the data omits them.
/// </summary>
[Serializable]
public abstract class CharacterGenericConfig
{
    public ControllableCharacterConfig character = new ControllableCharacterConfig();
    public NavigationHandlerConfig navigation = new NavigationHandlerConfig();
}
#endregion

#region Race Config classes

[Serializable]
public class RaceConfig
{
    // attach bones
    public string[] vfxAttachBones;

    // bone extents
    public string mask;
    public string[] boneExtents = new string[0];

    // locomotion
    public BoneRotaterConfig boneRotater = new BoneRotaterConfig();

    // reactions
    public HitReactHandlerConfig hitReactHandler = new HitReactHandlerConfig();

    public int m_FlightMiniGameHomingMissile;
    public int m_FlightMiniGameBomb;
    /// <summary>
    /// Four projectile slots, all 0 until the data sets them.
    /// </summary>
    public int[] m_FlightMiniGameProjectiles = new int[4];
    public int m_FlightJetpack;
};
#endregion

#region Character Config base classes

/// CharacterConfig base representation
[Serializable]
public abstract class CharacterConfig
{
    public int                          id;
    // visuals
    [GameAsset]
    public int                          asset;
    [GameAsset]
    public int                          animController;

    // basic info
    [JsonConverter(typeof(StringEnumConverter))]
    public CharacterRace                race;
    [JsonConverter(typeof(StringEnumConverter))]
    public Element                      baseElement;
    public float                        rangeModifier;
    [Text]
    public int                          playerFacingName;
    [UICharacter]
    public int                          uiCharacter;
    [Tutorial]
    public int                          CharacterTutorial;
    public string                       exposedName;

    /// <summary>
    /// Static and writable: each new config copies the value current at construction, so changing
    /// it later affects only configs created afterwards.
    /// </summary>
    public static int DEFAULT_SPLASH_VFX = 19;
    public static int DEFAULT_DEATH_SFX = 14600001;
    public int m_SplashVFX = DEFAULT_SPLASH_VFX;
    public int m_CharacterDeathSFX = DEFAULT_DEATH_SFX;

    // locomotion
    public CharacterLocomotionConfig    locomotion = new CharacterLocomotionConfig();

    // controller
    public CharacterControllerConfig    controller = new CharacterControllerConfig();

    /// <summary>
    /// Empty arrays rather than null when the data lists no abilities or passives.
    /// </summary>
    public AbilityListEntry[]           abilities = new AbilityListEntry[0];
    public int[]                        passives = new int[0];

    public float                        targetingRadius = 1.5f;
};

[Serializable]
public class CharacterUIConfig
{
     /// <summary>
     /// Default framing puts the camera 6 units in front of the look-at point at the same height of
     /// 1.4, so it looks straight along the Z axis with an FOV of 30.
     /// </summary>
     [Serializable]
    public class CameraData
    {
        public float                    FOV = 30f;
        public Vector3                  cameraPos = new Vector3(0.0f, 1.4f, 6.0f);
        public Vector3                  lookatPos = new Vector3(0.0f, 1.4f, 0.0f);
    }

    [GameAsset]
    public int                  asset;
    [GameAsset]
    public int                  animController;

    public Vector3              offset;
    public bool                 renderMugshot = true;
    public CameraData[]         cameraData = new CameraData[0];
};

#endregion

#region Character Config derived classes

/// Attributes of an ability. This is used in conjunction with the CharacterConfig
public class AbilityListEntry
{
    public enum LockType
    {
        Level,
        PrimaryTalent,
        SecondaryTalent1,
        SecondaryTalent2,
    }

    public int          m_AbilityID;
    public float        m_ChanceToCast;
    public LockType     m_LockType;
    public int          m_LockValue;
    public bool         m_CastFromModules;

    /// <summary>
    /// New entries have no ability (ID 0) and a cast chance of 100.
    /// </summary>
    public AbilityListEntry()
    {
        m_AbilityID = 0;
        m_ChanceToCast = 100.0f;
    }
};

public class CycleItems
{
    /// <summary>
    /// Two item slots, both 0 by default.
    /// </summary>
    public int[] items = new int[2];
};

#endregion

#region Character config component classes

/// Generic character locomotion config class.
[Serializable]
public class CharacterLocomotionConfig
{
    public CharacterLocomotionConfig() {}

    public float walkSpeed  = 4.0f;
    public float runSpeed   = 7.5f;
};

[Serializable]
public class ControllableCharacterConfig
{
    /// <summary>
    /// A new AnimationCurve has no keys until the data supplies them.
    /// </summary>
    public AnimationCurve       turningCurve = new AnimationCurve();
    public float                speedLerpRate = 10.0f;
    public float                visualRotationBlendRate = 5.0f;
    public float                locomotionRotationBlendRate = 5.0f;

}

/// Config class defining character controller settings
[Serializable]
public class CharacterControllerConfig
{
    public CharacterControllerConfig()
    {
    }

    public float                gravityMult             = 2.0f;
    public bool                 applyGravity            = true;
    public int                  m_SlopeVelocityCurve;

    // calculate floor height and slope
    public float                slopeCalcRadius         = 1.0f;

    // blending alignment to slope
    public bool                 calcFloorHeightSeparately = true;
    public float                maxFloorHeightSnapDistance = 0.25f;
    public bool                 alignToSlope            = true;
    /// <summary>
    /// Range limits inspector input to 0 to 1; values loaded from JSON are not clamped by it.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float                alignPitchWeight        = 1.0f;
    [Range(0.0f, 1.0f)]
    public float                alignRollWeight         = 0.5f;
    public float                alignBlendRate          = 3.0f;

    public float                floorHeightLerp         = 15.0f;

    // slope stuff
    public float                slopeLimit              = 90.0f;

    public float                shadowFOV               = 80.0f;

    public float                shadowLengthScalar      = 0.5f;
};

/// Config class defining character bone rotater
[Serializable]
public class BoneRotaterConfig
{
    /// <summary>
    /// Pairs a bone, stored by name, with a weight.
    /// </summary>
    public class Bone
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public BoneTransform.Bone   bone;
        public float                weight;
    }

    public BoneRotaterConfig() {}

    public Bone[]                   bones = new Bone[0];
    public float                    blendRate = 5.0f;
    public float                    scalar = 1.0f;
};

/// Config class defining character React Handler
[Serializable]
public class HitReactHandlerConfig
{
    public class Bone
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public BoneTransform.Bone               bone;
        /// <summary>
        /// Separate weights for the X, Y and Z axes of this bone.
        /// </summary>
        public Vector3                          axisWeights;
    }

    public HitReactHandlerConfig() {}

    public int                      m_ApplicationCurve;
    public Bone[]                   bones = new Bone[0];
};

/// Config class defining character navigation properties.
[Serializable]
public class NavigationHandlerConfig
{
    public NavigationHandlerConfig() {}

    public float lookAheadDistance = 0.5f;
};

#endregion
