/// <summary>
/// Held in AquiferInstance.mode; OneShot is zero, so it is the default.
/// </summary>
public enum AquiferMode
{
	OneShot = 0,
	OneShotTracking,
	Loop,
}
