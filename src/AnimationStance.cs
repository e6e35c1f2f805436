/// <summary>
/// The int value is sent to the animator as the "AnimStance" float.
/// </summary>
public enum AnimationStance
{
	Generic = 0,
	Melee_1H,
	Melee_H2H,
	Melee_2H_WideGrip,
	Ranged_2H,
	Jetpack,
}
