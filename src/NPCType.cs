//------------------------------------------
public enum NPCType
{
	/// <summary>
	/// NPC kinds, numbered 0 to 6 in declaration order.
	/// </summary>
	Trash,
	Standard,

	Burst,
	Tank,
	ToughStandard,
	ToughBurst,
	ToughTank,
}
