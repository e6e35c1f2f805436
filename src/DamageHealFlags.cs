using System;

/// <summary>
/// Bit flags that describe where a damage or heal comes from and which steps it skips.
/// </summary>
[Flags]
public enum DamageHealFlags
{
	None = 0,
	Attack = (1 << 0),
	AutoAttack = (1 << 1),
	ManualAttack = (1 << 2),
	Ability = (1 << 3),
	InstantAbility = (1 << 4),
	Combo = (1 << 5),
	Talent = (1 << 6),
	Weapon = (1 << 7),
	AoE = (1 << 8),
	Directed = (1 << 9),
	Scalable = (1 << 10),
	DoesScalarDamage = (1 << 11),
	ApplyIncreaseEffects = (1 << 12),
	ApplyDecreaseEffects = (1 << 13),
	BypassBlock = (1 << 14),
	BypassDodge = (1 << 15),
	BypassReflect = (1 << 16),
	BypassLifeSteal = (1 << 17),
	BypassAoEDamageStat = (1 << 18),
	BypassArmour = (1 << 19),
	BypassResistances = (1 << 20),
	CannotCrit = (1 << 21),
	NoKill = (1 << 22),
	CanKill = (1 << 23),
}
