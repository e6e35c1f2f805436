/*
 * Dialog layouts, numbered 0 to 4 from YesNo through Complete.
 */
using UnityEngine;

public enum QuestDialogType
{
	YesNo,
	Options,
	Conversation,
	OneLiner,
	Complete,
};
