/*
 * Weapon subtype of AttachableItem. Its handedness predicates come from the inherited animation
 * stance, and its melee and ranged predicates come from the damage type. Combined predicates such
 * as IsM1HWeapon need both the stance and the damage category to match. The jetpack accessors
 * return the manual attack ability and the inherited special ability.
 */
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
public class WeaponItem : AttachableItem
{
    public enum AttackType
    {
        Slash,
        Fire,
        Throw,
        Shield
    }

    [JsonConverter(typeof(StringEnumConverter))] public DamageType m_DamageType;
    [JsonConverter(typeof(StringEnumConverter))] public AttackType m_AttackType = AttackType.Slash;
    public float m_ApplyDamageTime = 0.3f;
    public float m_AttackRate;//Time between each hit in continious auto attack.. 
    [Projectile] public int m_ProjectileID;
    [Module] public int m_ProjectileModuleID;
    public float m_Range = 5;
    [Ability] public int m_ManualAttackAbility = 0;
    /// <summary>
    /// Copied from the static field when each instance is constructed, so changing
    /// DEFAULT_AUTOATTACK_SFX later affects only weapons created afterwards.
    /// </summary>
    public int m_AutoAttackSFX = DEFAULT_AUTOATTACK_SFX;

    // a default value for when we have no weapon
    public static int DEFAULT_AUTOATTACK_SFX = 15988712;

    public WeaponItem() : base()
    {
    }

    public override string TypeName() { return "Weapon"; }
    public override ItemType type { get { return ItemType.Weapon; } }
    public override bool IsCorestoneEquippable { get { return true; } }
    public int JetpackStandardAbility() { return m_ManualAttackAbility; }
    public int JetpackSpecialAbility() { return m_SpecialAbility; }

    public override bool IsTwoHandedWeapon() { return m_AnimationStance == AnimationStance.Melee_2H_WideGrip || m_AnimationStance == AnimationStance.Ranged_2H; }
    /// <summary>
    /// One-handed covers the Melee_1H and Melee_H2H stances; the previous line counts
    /// Melee_2H_WideGrip and Ranged_2H as two-handed.
    /// </summary>
    public override bool IsOneHandedWeapon() { return m_AnimationStance == AnimationStance.Melee_1H || m_AnimationStance == AnimationStance.Melee_H2H; }
    public override bool IsM1HWeapon() { bool isMelee = true; return m_AnimationStance == AnimationStance.Melee_1H && IsMeleeWeapon() == isMelee; }
    public override bool IsM2HWeapon() { bool isMelee = true; return m_AnimationStance == AnimationStance.Melee_2H_WideGrip && IsMeleeWeapon() == isMelee; }
    /// <summary>
    /// True only when a Melee_1H stance is combined with a Ranged damage type.
    /// </summary>
    public override bool IsR1HWeapon() { bool isRanged = true; return m_AnimationStance == AnimationStance.Melee_1H && IsRangedWeapon() == isRanged; }
    public override bool IsR2HWeapon() { bool isRanged = true; return m_AnimationStance == AnimationStance.Ranged_2H && IsRangedWeapon() == isRanged; }
    public override bool IsJetpack() { return m_AnimationStance == AnimationStance.Jetpack; }
    /// <summary>
    /// A damage type other than Slashing, Crushing or Ranged makes both IsMeleeWeapon and
    /// IsRangedWeapon false.
    /// </summary>
    public override bool IsMeleeWeapon() { return (m_DamageType == DamageType.Slashing || m_DamageType == DamageType.Crushing); }
    public override bool IsSlashingWeapon() { return m_DamageType == DamageType.Slashing; }
    public override bool IsCrushingWeapon() { return m_DamageType == DamageType.Crushing; }
    public override bool IsRangedWeapon() { return m_DamageType == DamageType.Ranged; }
}
