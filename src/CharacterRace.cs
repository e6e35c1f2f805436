/// <summary>
/// The order of the values follows the race name table in UITextHelpers.
/// </summary>
public enum CharacterRace
{
	None = 0,
	Astari,
	Tyrax,
	Mako,
	Pyrok,
	Ixen,
	Oakthorn,
	Umbron,
	Kreeble,
}
