/// <summary>
/// Two loop settings; Continuous is zero, so it is the default.
/// </summary>
public enum AquiferLoopMode
{
	Continuous = 0,
	WholePlaythroughsOnly,
}
