/*
 * Auth providers with NONE at 0, the default for an unset value.
 */
using UnityEngine;

public enum ThirdPartyAuthType
{
	NONE,

	GAME_CENTER_IOS,
	GAME_CENTER_OSX,
	GOOGLE_PLAY
};
