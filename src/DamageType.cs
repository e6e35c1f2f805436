/// <summary>
/// Three damage kinds; Slashing and Crushing also appear among ConditionalData.WieldType values.
/// </summary>
public enum DamageType
{
	Slashing = 0,
	Crushing,
	Ranged,
}
