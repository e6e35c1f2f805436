/// <summary>
/// Ordered: Loose and above untrack an instance, Finished also detaches it from its parent.
/// </summary>
public enum AquiferStopState
{
	Active = 0,
	Loose,
	StoppingFinal,
	Finished,
}
