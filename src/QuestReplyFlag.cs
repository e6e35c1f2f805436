using System;

//------------------------------------------
[Flags]
public enum QuestReplyFlag
{
	/// <summary>
	/// Single-bit flag, leaving room for further reply flags.
	/// </summary>
	AcceptedQuest = 1 << 0,
}
