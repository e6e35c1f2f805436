/*
 * Speakers, with Player at 0 and Character1 through Character8 at 1 to 8.
 */
using UnityEngine;

public enum QuestSpeaker
{
	Player,
	Character1,
	Character2,
	Character3,
	Character4,
	Character5,
	Character6,
	Character7,
	Character8
}
