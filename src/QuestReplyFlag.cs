/*
 * Success is 0, so a value with no bits set reads as Success.
 */
using System;

//------------------------------------------
[Flags]
public enum QuestReplyFlag
{
	Success = 0,
	AcceptedQuest = 1 << 0,
}
