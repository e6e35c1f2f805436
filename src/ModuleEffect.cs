/*
 * Defines the data model of the ability module system. A ModuleEffect is one configurable effect,
 * a ModuleGroup lists effect ids with its own chance, and a Module embeds groups. Two databases
 * load these from JSON and hand them out by id. Several enums here repeat members of another enum
 * with the same integer values. Most enum fields are written by name through StringEnumConverter,
 * so renaming a member breaks stored data. ModuleDatabase.CreateFrom also sets up the
 * ModuleEffectTags masks, so it must run before those masks are read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class ModuleEffect
{
    /// <summary>
    /// Each flag is a single bit, 1 &lt;&lt; 0 through 1 &lt;&lt; 15, and each helper method below
    /// tests one bit. With StringEnumConverter, a combination is written as comma-separated names
    /// such as "Global, Scalable", so renaming a member breaks saved records.
    /// </summary>
    [System.Flags]
    public enum ModuleEffectFlags
    {
        [InspectorName("Apply to whole group", "When enabled, if this is contained within a Module Group, the effect is always applied.")]
        Global = (1 << 0),
        [InspectorName("Apply buffs", "When enabled, if this is contained within a Module Group, it's 'ChanceToApply' has positive benefit if the stat is inceasing the user stat (e.g. if damage is increasing, this is set)")]
        ApplyIncreaseEffects = (1 << 1),
        [InspectorName("Apply Debuffs", "When enabled, if this is contained within a Module Group, it's 'ChanceToApply' has positive benefit if the stat is decreasing the user stat (e.g. if dread is decreasing, this is set)")]
        ApplyDecreaseEffects = (1 << 2),
        [InspectorName("Escalate", "When enabled, if this is contained within a Module Group, it will cause neighbouring effects of the same group (e.g. better elements in a damage type) to take place if this effect is present in the list - scales the chance to apply.")]
        ActivateTriggers = (1 << 3),
        [InspectorName("Scalable", "When enabled, the 'ChanceToApply' is affected by it's scaling data.")]
        Scalable = (1 << 4),
        [InspectorName("Dodgeable", "When enabled, block cannot prevent this effect from occuring.")]
        BypassBlock = (1 << 5),
        [InspectorName("Blockable", "When enabled, AoE damage stat cannot modify this value.")]
        BypassAoEDamageStat = (1 << 6),
        [InspectorName("Reflectable", "When enabled, reflect cannot send this effect back to the attacker.")]
        BypassReflect = (1 << 7),
        [InspectorName("Life steal", "When enabled, life steal modules cannot trigger from damage caused by this module. (NOT YET IMPLMENTED)")]
        BypassLifeSteal = (1 << 8),
        [InspectorName("Affected by Armour", "When enabled, armour cannot prevent this effect from occuring.")]
        BypassArmour = (1 << 9),        
        [InspectorName("Affected by Resistances", "When enabled, resistances cannot prevent this effect from occuring.")]
        BypassResistances = (1<<10),
        [InspectorName("Remove On Death", "When enabled, modules with this effect are removed when their source entity dies.")]
        RemoveOnDeath = (1 << 11),
        [InspectorName("Can Proc Secondary Weapon Effect", "When enabled, the secondary weapon can proc special effects for this module.")]
        ManualAttack = (1 << 12),
        [InspectorName("Critable", "When enabled, the chance to apply and effectiveness of this module can be affected by a critical hit.")]
        CannotCrit = (1 << 13),
        [InspectorName("Doesn't Cancel Channel", "When enabled, the chance to apply and effectiveness of this module can NOT cancel a channel.")]
        DoNotRemoveFromChannelling = (1 << 14),
        /// <summary>
        /// BypassDodge is the top bit, 1 &lt;&lt; 15 = 32768; a new flag would take 1 &lt;&lt; 16.
        /// </summary>
        BypassDodge = (1 << 15),
    }

    /// <summary>
    /// Members take implicit values 0 to 4 in order, so inserting one mid-list renumbers the rest
    /// in memory, although JSON stored by name still loads.
    /// </summary>
    public enum TargetFilterType
    {
        [InspectorName("Enemies", "Only affects enemy units.")]
        Enemies,
        [InspectorName("Enemies, excluding the primary target", "Only affects enemy units, excluding the primary target if there is one.")]
        EnemiesNotIncludingTarget,
        [InspectorName("Source", "Only affects the intended target of the ability.")]
        Source,
        [InspectorName("Allies", "Only affects allies.")]
        Allies,
        [InspectorName("Allies, excluding the source", "Only affects allies, excluding the source of the ability if one exists.")]
        AlliesNotIncludingSource
    }

    /// <summary>
    /// Where a field of this type lacks StringEnumConverter, as m_CameraShakeAnchor does, its
    /// integer value is what gets stored, so these explicit numbers must stay fixed.
    /// </summary>
    public enum AnchorType
    {
        User = 0,
        WorldAtUserLocation = 1,
        WorldAtOriginLocation = 2,
        Target = 3,
        WorldAtTargetLocation = 4,
    }

    /// <summary>
    /// Its two values, 1 and 2, equal AnchorType.WorldAtUserLocation and
    /// AnchorType.WorldAtOriginLocation, so a cast between the two enums lands on the same-named
    /// member.
    /// </summary>
    public enum CameraShakeAnchor
    {
        [InspectorName("World At User Location", "The location of where the module was equipped.")]
        WorldAtUserLocation = 1,
        [InspectorName("World At Script Origin Location", "The location of where the module effect was triggered.")]
        WorldAtOriginLocation = 2,
    }

    /// <summary>
    /// Explicit values 0 to 7 fix each anchor's integer regardless of member order.
    /// </summary>
    public enum VFXAnchorType
    {
        [InspectorName("World At User Location", "The location of where the module was equipped.")]
        WorldAtUserLocation = 0,
        [InspectorName("Attached To User", "The location of where the module was equipped, attached to the user.")]
        AttachToUser = 1,
        [InspectorName("Attached To Source", "The location of where the ability was cast, attcahed to the source.")]
        AttachToSource = 2,
        [InspectorName("Attached To Target", "The location of where the module effect was applied, attcahed to the target.")]
        AttachToTarget = 3,
        [InspectorName("World At Source Location", "The location of where the ability was cast.")]
        WorldAtSourceLocation = 4,
        [InspectorName("World At Origin Location", "The location of where the module effect was triggered.")]
        WorldAtOriginLocation = 5,
        [InspectorName("World At Target Location", "The location of where the module effect was applied.")]
        WorldAtTargetLocation = 6,
        [InspectorName("World At Direct Source Location", "The location of where the module effect is headed.")]
        WorldAtDirectSourceLocation = 7
    }

    /// <summary>
    /// A subset of VFXAnchorType using the same numbers (0, 4, 5, 6, 7), so casting a value of this
    /// type to VFXAnchorType lands on the same-named member. The attached options 1 to 3 are left
    /// out.
    /// </summary>
    public enum TargetVFXAnchorType
    {
        [InspectorName("World At User Location", "The location of where the module was equipped.")]
        WorldAtUserLocation = 0,
        [InspectorName("World At Source Location", "The location of where the ability was cast.")]
        WorldAtSourceLocation = 4,
        [InspectorName("World At Origin Location", "The location of where the module effect was triggered.")]
        WorldAtOriginLocation = 5,
        [InspectorName("World At Target Location", "The location of where the module effect was applied.")]
        WorldAtTargetLocation = 6,
        [InspectorName("World At Direct Source Location", "The location of where the feedback is hitting the source.")]
        WorldAtDirectSourceLocation = 7,
    }

    /// <summary>
    /// None is 0, the value of an unset field of this type.
    /// </summary>
    public enum VFXType
    {
        None = 0,
        Single = 1,
        OrderSpecific = 2,
    }

    /// <summary>
    /// None is -1 and User is 0, so a field of this type left at its zero default reads as User.
    /// The ModuleEffect constructor therefore sets None explicitly where it is wanted.
    /// </summary>
    public enum RecipientType
    {
        [InspectorName("None", "No recipients affected.")]
        None = -1,
        [InspectorName("User", "The origin actor of the module is affected.")]
        User = 0,
        [InspectorName("Area", "The area of effect around an actor is affected.")]
        Area = 1,
        [InspectorName("Source", "The source actor impacted by a module is affected.")]
        Source = 2,
        [InspectorName("Target", "The target actor impacted by a module is affected.")]
        Target = 3,
        [InspectorName("Caster Or Recipient", "The caster actor if on the player team, otherwise the recipient actor is affected.")]
        CasterOrRecipient = 4,
    }

    /// <summary>
    /// NullEffect is 0, the zero default, but ModuleEffect's constructor starts m_EffectType at
    /// Damage (1). Values are explicit, and the next free one is 27.
    /// </summary>
    public enum EffectType
    {
        NullEffect = 0,
        [InspectorName("Damage", "Damages the recipients.")]
        Damage = 1,
        [InspectorName("Heal", "Heals the recipients.")]
        Heal = 2,
        [InspectorName("Modify Stat Additive", "Modifies the selected stat.")]
        ModifyStatAdditive = 3,
        [InspectorName("Modify Stat Multiplicative", "Modifies the selected stat multiplicatively.")]
        ModifyStatMultiplicative = 4,
        [InspectorName("Create Projectile", "Creates a projectile at the recipients with the selected data.")]
        CreateProjectile = 5,
        [InspectorName("Stun", "Stuns the recipients.")]
        Stun = 6,
        [InspectorName("Silence", "Silences the recipients.")]
        Silence = 7,
        [InspectorName("Add Module", "Adds a new destinct module tothe recipients.")]
        AddModule = 8,
        [InspectorName("Immunity", "Provides immunity to some modules or effects.")]
        Immunity = 9,
        [InspectorName("Remove Effect","Removes certain module effects.")]
        RemoveEffect = 10,
        [InspectorName("Reduce Cooldown", "Reduces the cooldown of specified abilities.")]
        ReduceCooldown = 11,
        [InspectorName("Create Object", "Creates an entity at the recipients, used for Waypoints.")]
        CreateObject = 12,
        [InspectorName("Shield", "Provides a room in the recipients health bar.")]
        Shield = 13,
        [InspectorName("Interrupt", "Interrupts the casting of other abilities.")]
        Interrupt = 14,
        [InspectorName("Modify Resource", "Modifies the recipients actors resource.")]
        ModifyResource = 15,
        [InspectorName("Add XP", "Adds XP to the recipient actors glyphomancy.")]
        AddXP = 16,
        [InspectorName("Knock Back", "Displaces the recipients away from a certain position.")]
        KnockBack = 17,
        [InspectorName("Pull", "Displaces the recipients towards a certain position.")]
        Pull = 18,
        [InspectorName("Summon Pet", "Summons a pet that follows the recipients.")]
        SummonPet = 19,
        [InspectorName("Camera Shake", "Trauma-style camera shake.")]
        CameraShake = 20,
        [InspectorName("Taunt", "Taunts the recipients.")]
        Taunt = 21,
        [InspectorName("Spawn NPC", "Spawns an NPC with a given ID at the recipients.")]
        SpawnNPC = 22,
        [InspectorName("Use Ability", "Plays an ability at the recipients.")]
        UseAbility = 23,
        [InspectorName("Destroy Child Objects", "Destroys the objects created by this ability in the Create Object Modifier.")]
        RemoveAllCreatedObjects = 24,
        [InspectorName("Play Toy Audio", "Plays toy audio at the recipients.")]
        PlayToyAudio = 25,
        [InspectorName("Run Graph", "Runs a graph.")]
        RunGraph = 26,
    }

    /// <summary>
    /// Values 0 to 22 are explicit, and ModifyHealStatType reuses them member for member.
    /// </summary>
    public enum ModifyDamageStatType
    {
        [InspectorName("Everything", "All stat damage types are modified.")]
        Everything = 0,
        [InspectorName("All abilities", "All ability damage (not including auto attacks and AOE) is modified.")]
        AllAbilities = 1,
        [InspectorName("Auto Attacks", "Auto attack damage is modified.")]
        AutoAttacks = 2,
        [InspectorName("Combos", "Combo damage is modified.")]
        Combos = 3,
        [InspectorName("AOE", "AOE damage is modified.")]
        AOE = 4,
        [InspectorName("Astral_Gravity", "Astral_Gravity damage is modified.")]
        Astral_Gravity = 5,
        [InspectorName("Astral_Lunar", "Astral_Lunar damage is modified.")]
        Astral_Lunar = 6,
        [InspectorName("Astral_Solar", "Astral_Solar damage is modified.")]
        Astral_Solar = 7,
        [InspectorName("Dread_Death", "Dread_Death damage is modified.")]
        Dread_Death = 8,
        [InspectorName("Dread_Poison", "Dread_Poison damage is modified.")]
        Dread_Poison = 9,
        [InspectorName("Dread_Shadow", "Dread_Shadow damage is modified.")]
        Dread_Shadow = 10,
        [InspectorName("Mountain_Crystal", "Mountain_Crystal damage is modified.")]
        Mountain_Crystal = 11,
        [InspectorName("Mountain_Earth", "Mountain_Earth damage is modified.")]
        Mountain_Earth = 12,
        [InspectorName("Mountain_Fire", "Mountain_Fire damage is modified.")]
        Mountain_Fire = 13,
        [InspectorName("Nature_Animals", "Nature_Animals damage is modified.")]
        Nature_Animals = 14,
        [InspectorName("Nature_Forest", "Nature_Forest damage is modified.")]
        Nature_Forest = 15,
        [InspectorName("Nature_Soul", "Nature_Soul damage is modified.")]
        Nature_Soul = 16,
        [InspectorName("Storm_Air", "Storm_Air damage is modified.")]
        Storm_Air = 17,
        [InspectorName("Storm_Lightning", "Storm_Lightning damage is modified.")]
        Storm_Lightning = 18,
        [InspectorName("Storm_Water", "Storm_Water damage is modified.")]
        Storm_Water = 19,
        [InspectorName("Tech_Explosives", "Tech_Explosives damage is modified.")]
        Tech_Explosives = 20,
        [InspectorName("Tech_Mechanical", "Tech_Mechanical damage is modified.")]
        Tech_Mechanical = 21,
        [InspectorName("Tech_Time", "Tech_Time damage is modified.")]
        Tech_Time = 22,
    }

    /// <summary>
    /// Uses the same numbers as ModifyDamageStatType with 2 (AutoAttacks) absent, so every heal
    /// member casts to the damage member of the same name.
    /// </summary>
    public enum ModifyHealStatType
    {
        [InspectorName("Everything", "Healing is modified.")]
        Everything = 0,
        [InspectorName("All abilities", "All ability healing (not including combo and AOE) is modified.")]
        AllAbilities = 1,
        [InspectorName("Combos", "Combo healing is modified.")]
        Combos = 3,
        [InspectorName("AOE", "AOE healing is modified.")]
        AOE = 4,
        [InspectorName("Astral_Gravity", "Astral_Gravity healing is modified.")]
        Astral_Gravity = 5,
        [InspectorName("Astral_Lunar", "Astral_Lunar healing is modified.")]
        Astral_Lunar = 6,
        [InspectorName("Astral_Solar", "Astral_Solar healing is modified.")]
        Astral_Solar = 7,
        [InspectorName("Dread_Death", "Dread_Death healing is modified.")]
        Dread_Death = 8,
        [InspectorName("Dread_Poison", "Dread_Poison healing is modified.")]
        Dread_Poison = 9,
        [InspectorName("Dread_Shadow", "Dread_Shadow healing is modified.")]
        Dread_Shadow = 10,
        [InspectorName("Mountain_Crystal", "Mountain_Crystal healing is modified.")]
        Mountain_Crystal = 11,
        [InspectorName("Mountain_Earth", "Mountain_Earth healing is modified.")]
        Mountain_Earth = 12,
        [InspectorName("Mountain_Fire", "Mountain_Fire healing is modified.")]
        Mountain_Fire = 13,
        [InspectorName("Nature_Animals", "Nature_Animals healing is modified.")]
        Nature_Animals = 14,
        [InspectorName("Nature_Forest", "Nature_Forest healing is modified.")]
        Nature_Forest = 15,
        [InspectorName("Nature_Soul", "Nature_Soul healing is modified.")]
        Nature_Soul = 16,
        [InspectorName("Storm_Air", "Storm_Air healing is modified.")]
        Storm_Air = 17,
        [InspectorName("Storm_Lightning", "Storm_Lightning healing is modified.")]
        Storm_Lightning = 18,
        [InspectorName("Storm_Water", "Storm_Water healing is modified.")]
        Storm_Water = 19,
        [InspectorName("Tech_Explosives", "Tech_Explosives healing is modified.")]
        Tech_Explosives = 20,
        [InspectorName("Tech_Mechanical", "Tech_Mechanical healing is modified.")]
        Tech_Mechanical = 21,
        [InspectorName("Tech_Time", "Tech_Time healing is modified.")]
        Tech_Time = 22,
    }


    public enum ImmunityOrRemoveType
    {
        [InspectorName("Module", "Targets a specific module by ID.")]
        Module,
        [InspectorName("Group", "Targets a Module Group by ID.")]
        Group,
        [InspectorName("Effect", "Targets a module effect by name.")]
        Effect,
        [InspectorName("Tags", "Targets a module effect by tag.")]
        Tags,
    }


    /// <summary>
    /// Implicit values run 0 to 8 in order, from FixedValue 0 and Percentage 1 to AOE_DamageStat 8.
    /// ModifyResourceValueType copies the values 6 and 7, so reordering this list breaks that
    /// match.
    /// </summary>
    public enum ValueType
    {
        [InspectorName("Fixed value", "Value is a fixed number.")]
        FixedValue,
        [InspectorName("Percentage", "Value is a percentage.")]
        Percentage,
        [InspectorName("Percentage of Max Health", "Value is a percentage of recipients max health.")]
        PercentageOfMaxHealth,
        [InspectorName("Percentage of Current Health", "Value is a percentage of recipients current health.")]
        PercentageOfCurrentHealth,
        [InspectorName("Percentage of DPS", "Value is a percentage of recipients current DPS.")]
        PercentageOfDPS,
        [InspectorName("Percentage of Scaled DPS", "Value is a percentage of recipients current scaled DPS.")]
        PercentageOfScaledDPS,
        [InspectorName("Percentage of Current Resource", "Value is a percentage of recipients current resource.")]
        PercentageOfCurrentResource,
        [InspectorName("Percentage of Max Resource", "Value is a percentage of recipients max resource.")]
        PercentageOfMaxResource,
        [InspectorName("AOE Damage Stat", "Value is a percentage provided by the AOE Damage Stat of the source entity.")]
        AOE_DamageStat,
    }
    
    /// <summary>
    /// FixedValue is 0, PercentageOfCurrentResource is pinned to 6, and PercentageOfMaxResource
    /// follows as 7: the same numbers those names have in ValueType.
    /// </summary>
    public enum ModifyResourceValueType
    {
        [InspectorName("Fixed value", "Value is a fixed number.")]
        FixedValue,
        [InspectorName("Percentage of Current Resource", "Value is a percentage of recipients current resource.")]
        PercentageOfCurrentResource = 6,
        [InspectorName("Percentage of Max Resource", "Value is a percentage of recipients max resource.")]
        PercentageOfMaxResource
    }

    /// <summary>
    /// FixedValue 0 and Percentage 1 match the first two ValueType members.
    /// </summary>
    public enum FixedOrPercentValueType
    {
        [InspectorName("Fixed value", "Value is a fixed number.")]
        FixedValue,
        [InspectorName("Percentage", "Value is a percentage.")]
        Percentage,
    }

    /// <summary>
    /// A struct, so each ModuleEffect holds its own copy and assigning it copies both endpoint
    /// structs. The RecipientAreaData inside each endpoint is a class reference and is shared by
    /// such a copy.
    /// </summary>
    [System.Serializable]
    public struct ProjectileData
    {
        public int         m_ProjectileID; // the ID of the projectile 
        public int         m_ModuleID; // the ID of a module to trigger on the target
        public ProjectileTargetData    m_From;
        public ProjectileTargetData    m_To;
    }

    /// <summary>
    /// Implicit values run from Origin 0 through Muzzle 5, with Area 6;
    /// ProjectileTargetData.m_TargetPoint uses this full list.
    /// </summary>
    public enum ProjectilePoint
    {
        [InspectorName("Script Origin")]
        Origin,
        User,
        Source,
        Target,
        CasterOrRecipient,
        Muzzle,
        Area,
    }

    /// <summary>
    /// Origin 0 through Muzzle 5: the same numbers as ProjectilePoint, minus Area.
    /// </summary>
    public enum FromProjectilePoint
    {
        [InspectorName("Script Origin")]
        Origin,
        User,
        Source,
        Target,
        CasterOrRecipient,
        Muzzle,
    }

    /// <summary>
    /// Origin 0 through CasterOrRecipient 4, then Area pinned to 6 so that it equals
    /// ProjectilePoint.Area; 5 (Muzzle) is left out.
    /// </summary>
    public enum ToProjectilePoint
    {
        [InspectorName("Script Origin")]
        Origin,
        User,
        Source,
        Target,
        CasterOrRecipient,
        Area = 6,
    }

    /// <summary>
    /// Implicit values are Chest 0, Root 1, Head 2, LeftHand 3 and RightHand 4, so Chest is the
    /// value of an unset field.
    /// </summary>
    public enum ProjectilePointBone
    {
        Chest,
        Root,
        Head,
        LeftHand,
        RightHand,
    }

    /// <summary>
    /// Values are explicit, 0 to 19, so the next trigger takes 20; OnActivation is the value of an
    /// unset field.
    /// </summary>
    public enum TriggerType
    {
        [InspectorName("On Activation")]
        OnActivation = 0, // immediate
        [InspectorName("On Interval")]
        OnInterval = 1, // reoccurring
        [InspectorName("On Damage Done", "Triggers when damage is done.")]
        OnDamageDone = 2,
        [InspectorName("On Damage Received", "Triggers when damage is received.")]
        OnDamageReceived = 3,
        [InspectorName("On Attack Done", "Triggers when a damage ability is done.")]
        OnAttackDone = 4,
        [InspectorName("On Attack Received", "Triggers when a damage ability is received.")]
        OnAttackReceived = 5,
        [InspectorName("On Heal Received", "Triggers when health is healed.")]
        OnHealReceived = 6,
        [InspectorName("On Leave Combat", "Triggers when an actor leaves combat.")]
        OnLeaveCombat = 7,
        [InspectorName("On Health Threshold", "Triggers when the actors health reaches a certain amount for the first time.")]
        OnHealthThreshold = 8,
        [InspectorName("On Killing Blow Received", "Triggers when an ability from a target or source kills the actor, but before they die.")]
        OnKillingBlowReceived = 9,
        [InspectorName("On Killing Blow Done", "Triggers when an actor kills an enemy, but before they die.")]
        OnKillingBlowDone = 10,
        [InspectorName("On Block", "Triggers when an actor blocks an attack.")]
        OnBlock = 11,
        [InspectorName("On Dodge", "Triggers when an actor dodges an attack.")]
        OnDodge = 12,
        [InspectorName("On Ability Used", "Triggers when an actor casts an ability.")]
        OnAbilityUsed = 13,
        [InspectorName("On Dodge By Target", "Triggers when an actor's ability is dodged.")]
        OnDodged = 14,
        [InspectorName("On Block By Target", "Triggers when an actor's ability is blocked.")]
        OnBlocked = 15,
        [InspectorName("On Effect Received", "Triggers when an actor receives an effect with a specific active effect tag.")]
        OnEffectReceived = 16,        
        [InspectorName("On Critical Hit", "Triggers when an actor deals a critical hit to another entity.")]
        OnCriticalHit = 17,
        [InspectorName("On Enter Combat", "Triggers when an actor enters combat.")]
        OnEnterCombat = 18,
        [InspectorName("On Critical Hit Recevied", "Triggers when an actor is critically hit by another entity.")]
        OnCriticalHitReceived = 19,
    }

    public enum OnCriticalHitType
    {
        [InspectorName("All", "Triggers for all abilties.")]
        All = 0,
        [InspectorName("Auto Attacks", "Triggers for auto attacks.")]
        AutoAttacks = 1,
        [InspectorName("Any Ability", "Triggers for any abilties.")]
        AnyAbility = 2,
        [InspectorName("Specific Ability", "Triggers for a specific ability that critically hits.")]
        SpecificAbility = 3,
    }

    public enum MultiplicativeType
    {
        [InspectorName("Combined", "Result = A% * B% ... * N%")]
        Combined,
        [InspectorName("Lowest & Highest", "Result = Highest% * (100% + (Lowest%) * 100% - Highest%)")]
        LowestAndHighest,
        [InspectorName("Additive", "Result = A% * B% * N% - 100")]
        Additive
    }
    
    /// <summary>
    /// Implicit values are Individual 0, Unique 1 and Stacking 2; ModuleEffect starts m_StackType
    /// at Stacking rather than at the zero value.
    /// </summary>
    public enum StackType
    {
        [InspectorName("Individual", "Adds separate buff components individually that fall off separately.")]
        Individual,
        [InspectorName("Unique", "Adds a single buff component that only that lasts as long as the last buff applied.")]
        Unique,
        [InspectorName("Stacking", "Adds a single buff component that stacks and lasts as long as the last buff applied.")]
        Stacking,
    }

    public enum OnEffectReceivedType
    {
        [InspectorName("Tag", "Module effect has a tag that matches the received effect.")]
        Tag,
        [InspectorName("ID", "Module effect has the same ID as the received effect.")]
        ID,
    }
    
    // A 'Module Effect' describes an abstract effect that will be applied or enabled by a Module, containing the effect data that will alter the base ability.
    public int m_ID; // the ID of this effect
    public string m_Name; // the name of this effect, used for referencing in Modules
    public string m_Description; // the description of this effect, used for GUI
    /// <summary>
    /// Written as comma-separated flag names; a record without this field keeps the default bits
    /// the constructor sets.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ModuleEffectFlags m_Flags; // flags to provide description for this effect
    public ConditionalData m_ConditionalData; // for some effects, they can be dependent on certain conditions; if the result is ZERO, the effect will not occur
    public float m_ChanceToApply; // the chance (as a percentage) that this module will take effect
    public ScalingData m_ChanceScalingData; // a scriptable means of altering the chance to apply based on external factors
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Element m_Element; // the element of the module effect, used for determining the element type matchups for elemental resist / weakness
    public VFXData m_VFXData; // 'one-shot' VFX that will play once when the module effect is applied
    public VFXData m_IntervalVFXData; // (optional) 'continuous' VFX that will be played on interval if set - NOTE: must have the PlayOnStart flag to start with the module effect
    public int m_SFXID;
    public int m_OneShotSFXID;
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public EffectType m_EffectType;
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public StackType m_StackType = StackType.Stacking;
    public int m_MaxStackSize = 1;
    public int m_StacksToAdd = 1;
    
    // Camera Shake
    public AnchorType m_CameraShakeAnchor;

    public bool m_NoKill;
    public float m_PushPullDistance;
    public float m_PullVelocity;
    public float m_MinPullAnchorDelta;
    public bool m_SubtractWeaponRange;
    public bool m_ApplyPullYVelocty;

    /// <summary>
    /// Both are classes with no initializer here, so they stay null when a record omits them. When
    /// a record includes them, their constructor defaults fill any field it leaves out.
    /// </summary>
    public SummonPetData m_SummonPetData;
    public CreateObjectInfo m_CreateObjectInfo;

    /// <summary>
    /// Enum fields in this class get StringEnumConverter one by one, so a new enum field declared
    /// without it is stored as an integer.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ImmunityOrRemoveType m_ImmunityOrRemoveType;
    public int m_ImmunityOrRemoveValue;
    public int m_StatModOrReduceCooldownAbilityID; // the ID of the ability in the ability tree database

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public OnEffectReceivedType m_OnEffectReceivedType;
    public int m_OnEffectReceivedTagOrID;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public OnCriticalHitType m_OnCriticalHitType;
    public int m_OnCriticalHitAbilityID;
    public int m_ModuleToAdd;
    public int m_PushPullModuleNoCollide;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))] // these value types are for EffectType.Damage and EffectType.Heal
    public ValueType m_ValueType; // the value type either a modifier or a damage/heal, respectivaly
    public float m_Value; // the amount related to the m_ValueType..
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ConditionalData.Target m_ValueFrom; // another target that we'll use for the Percentage of calculations

    public float m_Duration; // the length in seconds this effect will take place for (used for all module effect types)
    public ScalingData m_DurationScalingData; // a scriptable means of altering the duration based on external factors
    public bool m_IsInfiniteDuration; // if enabled, this ignores the duration setting
    public float m_TriggerDelay; // the amount of time before the damage/heal is applied
    public ScalingData m_DelayScalingData; // a scriptable means of altering the delay based on external factors
    public bool m_ApplyEffectToRecipient;
    public ScalingData m_ScalingData; // a scriptable means of altering the damage/heal/modifiers based on external factors

    // used for interval effect; when to trigger the damage, heal or modifier type
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public TriggerType m_TriggerType;
    
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Element m_TriggerElement;
    public float m_HealthThreshold;
    
    // this is for when the module has run out of duration, but is currently in progress - e.g. it's in the middle of applying a shield, which will expire after it's trigger delay
    public int m_OnExpireModule; // this is the ID of a module that will be applied when the source has died through duration expiration
    public int m_OnShieldDepletedModule; // this is the ID of a module that will be applied when the shield is depleted
    public bool m_ApplyExpireModules;
    
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public StatsComponent.Stat m_StatToModify; // for modifier effect types only, this is the stat that we're modifying
    
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ModifyDamageStatType m_ModifyDamageStatType;
    
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public MultiplicativeType m_MultiplicativeType; // for stats that are multiplicative only (percentages)
    public ConditionalData m_ModifyStatConditionalData;

    public float m_TickInterval; // the time between he damage/heal tick event
    public bool m_TickOn0; // whether it should tick on the frame it is set up (used for damage over time, where you'd expect a tick instantly on applying with the hit)
    public ConditionalData m_TickConditionalData; // for DOT and HOT effects - if conditional result is zero, the effect will not occur
    public ScalingData m_TickScalingData; // a scriptable means of altering the tick based on external factors
    public int m_TickSFX;
    public int m_MaxUseCount; // the maximum number of times that this effect can be received on a unit. Its use at 0 is for OnActivation.

    // primary target
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public RecipientType m_Recipient; // the primary target of the module effect

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public RecipientType m_OnTriggerRecipient; // the recipient triggere by the effect
    public RecipientAreaData m_OnTriggerRecipientAreaData;

    /// <summary>
    /// m_RecipientAreaData and m_OnTriggerRecipientAreaData are class references with no
    /// initializer, so each stays null unless the record includes it.
    /// </summary>
    public RecipientAreaData m_RecipientAreaData;

    public ProjectileData m_ProjectileData; // this is data passed into the projectile definition
    public string m_NPCToSpawn;
    /// <summary>
    /// JsonIgnore keeps this computed property out of JSON. It returns m_ApplyPullYVelocty, so both
    /// names read one stored bool, and changing that field changes both.
    /// </summary>
    [JsonIgnore]
    public bool UseOriginPositionForKnockback => m_ApplyPullYVelocty;

    /// <summary>
    /// Each helper masks m_Flags with one bit and reports whether it is set. With the constructor's
    /// flags, IsGlobal and IsScalable are true and BypassBlock (32) is false.
    /// </summary>
    public bool IsGlobal() { return (m_Flags & ModuleEffectFlags.Global) != 0; }
    public bool ApplyIncreaseEffects() { return (m_Flags & ModuleEffectFlags.ApplyIncreaseEffects) != 0; }
    public bool ApplyDecreaseEffects() { return (m_Flags & ModuleEffectFlags.ApplyDecreaseEffects) != 0; }
    public bool ActivateTriggers() { return (m_Flags & ModuleEffectFlags.ActivateTriggers) != 0; }
    public bool IsScalable() { return (m_Flags & ModuleEffectFlags.Scalable) != 0; }
    public bool BypassAoEDamageStat() { return (m_Flags & ModuleEffectFlags.BypassAoEDamageStat) != 0; }
    public bool BypassBlock() { return (m_Flags & ModuleEffectFlags.BypassBlock) != 0; }
    public bool BypassReflect() { return (m_Flags & ModuleEffectFlags.BypassReflect) != 0; }
    public bool BypassLifeSteal() { return (m_Flags & ModuleEffectFlags.BypassLifeSteal) != 0; }
    public bool BypassArmour() { return (m_Flags & ModuleEffectFlags.BypassArmour) != 0; }
    public bool BypassDodge() { return (m_Flags & ModuleEffectFlags.BypassDodge) != 0; }
    public bool BypassResistances() { return (m_Flags & ModuleEffectFlags.BypassResistances) != 0; }
    /// <summary>
    /// Tests ManualAttack, bit 1 &lt;&lt; 12 = 4096.
    /// </summary>
    public bool IsManualAttack() { return (m_Flags & ModuleEffectFlags.ManualAttack) != 0; }
    public bool CannotCrit() { return (m_Flags & ModuleEffectFlags.CannotCrit) != 0; }
    public bool RemoveOnDeath() { return (m_Flags & ModuleEffectFlags.RemoveOnDeath) != 0; }
    /// <summary>
    /// Unlike the helpers above, this reads the m_NoKill field; no flag bit holds it.
    /// </summary>
    public bool NoKill() { return m_NoKill; }

    /// <summary>
    /// Field initializers run before this body, then Newtonsoft fills the fields a record names;
    /// any field the JSON omits keeps the value set here.
    /// </summary>
    public ModuleEffect()
    {
        // 1 + 2 + 4 + 8 + 16 = 31, bits 0 to 4 set.
        m_Flags = ModuleEffectFlags.Global | ModuleEffectFlags.ApplyIncreaseEffects | ModuleEffectFlags.ApplyDecreaseEffects | ModuleEffectFlags.ActivateTriggers | ModuleEffectFlags.Scalable;
        m_EffectType = EffectType.Damage;
        // PercentageOfDPS, value 4, is the starting value type, paired with EffectType.Damage.
        m_ValueType = ValueType.PercentageOfDPS;
        m_OnExpireModule = 0;
        m_OnShieldDepletedModule = 0;
        m_StatModOrReduceCooldownAbilityID = 0;
        m_ChanceToApply = 100;
        m_ChanceScalingData.m_ScaleBy = ScalingData.ScaleBy.None;
        m_StacksToAdd = 1;
        // None (-1) is set here because a zero field would read as RecipientType.User.
        m_OnTriggerRecipient = RecipientType.None;
        m_Recipient = RecipientType.User;
    }

    /// <summary>
    /// Returns m_Name, which is null for a record without a name.
    /// </summary>
    public override string ToString()
    {
        return m_Name;
    }
}

/// <summary>
/// A named set of module-effect ids with its own chance to apply, element and tag bits. It holds
/// ids, not objects; ModuleEffectDatabase.GetModuleEffect resolves an id, and 0 gives null.
/// </summary>
[System.Serializable]
public class ModuleGroup
{
    public string m_Name; // the name of the module, used for editors and debugging only
    public string m_Description; // the description of the module, used for editors only
    public int m_ID;

    /// <summary>
    /// An int of tag bits. ModuleDatabase stores tag names, and ModuleEffectTags turns a name at
    /// position n into the bit 1 &lt;&lt; n.
    /// </summary>
    public int m_Tags;

    public float m_ChanceToApply; // the chance (as a percentage) that this module will take effect
    public ScalingData m_ChanceScalingData; // a scriptable means of altering the chance to apply based on external factors
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Element m_Element;

    public int[] m_ModuleEffects; // the module effects that this group represents

    public ModuleGroup()
    {
        // An empty array rather than null, so a group read without the field has no effects but
        // can still be iterated.
        m_ModuleEffects = new int[0];
        m_ChanceToApply = 100;
        m_ChanceScalingData.m_ScaleBy = ScalingData.ScaleBy.None;
        m_Tags = 0;
    }

    public override string ToString()
    {
        return m_Name;
    }
}

/// <summary>
/// Top level of the hierarchy. Unlike ModuleGroup, which stores effect ids, a Module embeds its
/// ModuleGroup objects directly, so groups are serialized inside each module record.
/// </summary>
[System.Serializable]
public class Module
{
    public string m_Name; // the name of the module, used for editors and debugging only
    public string m_Description; // the description of the module, used for editors only
   
    public int m_ID;
    public float m_ChanceToApply; // the chance (as a percentage) that this module will take effect
    public ScalingData m_ChanceScalingData; // a scriptable means of altering the chance to apply based on external factors
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Element m_Element;
    public int m_Tags;
    
    [Text]
    public int m_PlayerFacingName;
    public ModuleGroup[] m_ModuleGroups; // the module groups that this module represents

    public Module()
    {
        // Starts empty, not null, for records that omit m_ModuleGroups; each group read from JSON
        // runs the ModuleGroup constructor first.
        m_ModuleGroups = new ModuleGroup[0];

        m_ChanceToApply = 100;
        m_ChanceScalingData.m_ScaleBy = ScalingData.ScaleBy.None;
        m_Tags = 0;
    }

    public override string ToString()
    {
        return m_Name;
    }
}

/// <summary>
/// Loads modules keyed by id together with a table of tag names, where the position of a name in
/// tags is its bit number.
/// </summary>
[System.Serializable]
public class ModuleDatabase
{
    [JsonProperty]
    private Dictionary<int, Module> modules;
    [JsonProperty]
    private string[] tags = new string[32];

    public const string filename = "Modules";
    public const int version = 1;

    public ModuleDatabase()
    {
    }

    public Module GetModule(int ID)
    {
        Module module = null;
        // Id 0 means no module and returns null without a lookup or log; any other missing id logs
        // an error and returns null.
        if (ID == 0)
            return null;
        if (!modules.TryGetValue(ID, out module))
            Debug.LogError("GetModule() - Failed to find module " + ID);
        return module;
    }

    public static ModuleDatabase CreateFrom(string filename)
    {
        // Passes version by name, leaving DataHelper.Load's other optional parameters at their
        // defaults.
        var file = DataHelper.Load<ModuleDatabase>(filename, typeof(ModuleDatabase).Name, integerVersion: version);

        // Tag masks are set as a side effect of loading modules, so ModuleEffectTags fields read 0
        // until this line has run.
        ModuleEffectTags.Initialise(file.tags);

        return file;
    }
}

/// <summary>
/// Loads module effects keyed by id with no post-processing. GetModuleEffect follows the same rules
/// as GetModule: id 0 gives null silently and a missing id logs an error.
/// </summary>
[System.Serializable]
public class ModuleEffectDatabase
{
    [JsonProperty]
    private Dictionary<int, ModuleEffect> moduleEffects;

    public const string filename = "Effects";
    public const int version = 1;

    public ModuleEffectDatabase()
    {
    }

    public ModuleEffect GetModuleEffect(int ID)
    {
        ModuleEffect moduleeffect = null;
        if (ID == 0)
            return null;
        if (!moduleEffects.TryGetValue(ID, out moduleeffect))
            Debug.LogError("GetModuleEffect() - Failed to find module effect " + ID);
        return moduleeffect;
    }

    public static ModuleEffectDatabase CreateFrom(string filename)
    {
        var file = DataHelper.Load<ModuleEffectDatabase>(filename, typeof(ModuleEffectDatabase).Name, integerVersion: version);

        return file;
    }
}
