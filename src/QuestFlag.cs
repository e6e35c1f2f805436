/*
 * Combinable bit flags. None is 0, and each other flag holds one bit.
 */
using System;

//------------------------------------------
[Flags]
public enum QuestFlag
{
	None = 0,
	ShowInLog = 1 << 0,
	DiableRewardScaling = 1 << 1,
	Epic = 1 << 2,
	Achievement = 1 << 3,
}
