/*
 * Turns game enums, character ids and items into player-facing strings through the client text
 * database. The race, order, element and bio arrays hold text keys indexed by the enum's integer
 * value, with slot 0 for None, so an enum value past an array's end throws. Item descriptions are
 * built from level and rarity for armour, trinkets and corestones, and quest text has its tokens
 * replaced with live player data.
 */
using UnityEngine;

public class UITextHelpers
{
	// text Enum Names
	public static string[] _raceNames = new string[]{
		"TextID_None",
		"TextID_Astari",
		"TextID_Tyrax",
		"TextID_Mako",
		"TextID_Pyrok",
		"TextID_Ixen",
		"TextID_Oakthorn",
		"TextID_Umbron",
		"TextID_Kreeble",
		"TextID_None",
		"TextID_None",
		"TextID_None"
	};

	private static string[] _orderNames = new string[]{
		"TextID_None",
		"TextID_Storm",
		"TextID_Nature",
		"TextID_Mountain",
		"TextID_Dread",
		"TextID_Tech",
		"TextID_Astral",
	};

	private static string[] _elementNames = new string[]{
		"TextID_None",
		"TextID_Gravity",
		"TextID_Lunar",
		"TextID_Solar",
		"TextID_Death",
		"TextID_Poison",
		"TextID_Shadow",
		"TextID_Crystal",
		"TextID_Earth",
		"TextID_Fire",
		"TextID_Animal",
		"TextID_Forest",
		"TextID_Soul",
		"TextID_Air",
		"TextID_Lightning",
		"TextID_Water",
		"TextID_Explosives",
		"TextID_Mechanical",
		"TextID_Time"
	};

	private static string[] _elementDescriptionNames = new string[]{
		"TextID_None",
		"TextID_GravityDescription",
		"TextID_LunarDescription",
		"TextID_SolarDescription",
		"TextID_DeathDescription",
		"TextID_PoisonDescription",
		"TextID_ShadowDescription",
		"TextID_CrystalDescription",
		"TextID_EarthDescription",
		"TextID_FireDescription",
		"TextID_AnimalDescription",
		"TextID_ForestDescription",
		"TextID_SoulDescription",
		"TextID_AirDescription",
		"TextID_LightningDescription",
		"TextID_WaterDescription",
		"TextID_ExplosivesDescription",
		"TextID_MechanicalDescription",
		"TextID_TimeDescription"
	};

	/// <summary>
	/// Returned when a character is missing or has no player-facing text id.
	/// </summary>
	private static string nonamestring = "NONAME";

	// Lore stuff
	public static string[] _BioTexts = new string[]{
		"TextID_None",
		"YikonaBioText",
		"AgamaBioText",
		"MenoneBioText",
		"PyrokBioText",
		"IxenBioText",
		"OakthornBioText",
		"UmbronBioText",
		"KreebleBioText",
		"TextID_None",
		"TextID_None",
		"TextID_None"
	};

	public static string GetRaceString(CharacterRace race)
	{
		return GameCoreClient.TextDatabase.Text(_raceNames[(int)race]);
	}

	public static string GetOrderString(Order order)
	{
		return GameCoreClient.TextDatabase.Text(_orderNames[(int)order]);
	}

	public static string GetElementString(Element element)
	{
		return GameCoreClient.TextDatabase.Text(_elementNames [(int)element]);
	}

	public static string GetElementDescriptionString(Element element)
	{
		return GameCoreClient.TextDatabase.Text(_elementDescriptionNames [(int)element]);
	}

	// returns a Character's player facing name
	public static string GetCharacterPlayerFacingName(int CharacterDatabaseID)
	{
		CharacterConfig character = GameCore.CharacterDatabase.GetCharacter(CharacterDatabaseID);
		// A playerFacingName of 0 is treated as having no text.
		if(character != null && character.playerFacingName != 0)
		{
			return GameCoreClient.TextDatabase.Text(character.playerFacingName);
		}
		return nonamestring;
	}

	// gets the Character Bio from text database
	public static string GetBioText(CharacterRace race)
	{
		string lookup = _BioTexts[(int)race];
		return GameCoreClient.TextDatabase.Text(lookup);
	}

	// returns the level and rarity line for armour, trinkets and corestones, else the item's description
	public static string GetItemDescription(Item item)
	{
		if (item.IsArmour() || item.IsTrinket ()) {
			// Trinkets go through the same ArmourItem cast, so they need to derive from it for the
			// level and rarity fields.
			ArmourItem armour = item as ArmourItem;

			int iLevel = armour.m_Level;

			PlayerStateClient playerState = GameCoreClient.PlayerStateClient;
			int iPlayerLevel = playerState.PlayerLevel;
			// Player-level scaling applies only to items with a non-negative id. For example,
			// m_Level 5, player level 12 and m_SetToPlayerLevelOnDrop set give level 12, while an
			// id of -1 keeps 5.
			if(item.id >= 0)
			{
				if(armour.m_SetToPlayerLevelOnDrop)
				{
					if(iPlayerLevel > armour.m_Level)
					{
						iLevel = iPlayerLevel;
					}
				}
			}
			// A level of 0 always shows the player's level, whatever the id or flag.
			if(iLevel == 0)
			{
				iLevel = iPlayerLevel;
			}
			CharacterRace race = item.GetItemRaceRestriction();
			// Race-restricted items append the race name and the localized "ItemRaceOnly" text
			// inside parentheses.
			if(race != CharacterRace.None)
			{
				string raceStr = GameCoreClient.TextDatabase.Text("ItemRaceOnly");
				return string.Format("Level: {0} Rarity: {1} ({2} {3})", iLevel.ToString(), armour.m_Rarity.ToString(), GetRaceString(race), raceStr);
			}
			else
			{
				return string.Format("Level: {0} Rarity: {1}", iLevel.ToString(), armour.m_Rarity.ToString());
			}
		}
		else if (item.IsCorestone()) {

			CorestoneItem corestone = item as CorestoneItem;
			return string.Format("Rarity: {0}", corestone.m_Rarity);
		}

		// Any other item shows its localized description text.
		return GameCoreClient.TextDatabase.Text (item.description);
	}

	// quest tokens are tokens designated by [] around a word in a description or text
	public static string ReplaceQuestTokens(string source)
	{
		// player name token
		string strPlayerToken = "[Player Name]";
		// Only the "[Player Name]" token is handled; if no character client exists, the text comes
		// back unchanged, token included.
		if(source.Contains(strPlayerToken))
		{
			CharacterClient characterClient = PlayerBase.Player.GetCharacterClient();
			if(characterClient != null)
			{
				string name = characterClient.BaseCharacterName;
				source = source.Replace(strPlayerToken, name);
			}
		}

		return source;
	}

	public static void DEBUG_DumpItemName(int ItemID)
	{
		// Placeholders stay in the log when the inventory has no item with this id.
		string strName = "???";
		string pname = "????";

		Item item = GameCoreClient.UserInventoryClient.GetItem (ItemID);
		if (item != null) {
			strName = item.name;
			pname = GameCoreClient.TextDatabase.Text (item.playerFacingName);
		}

		Debug.Log ("ItemID = " + ItemID.ToString());
		Debug.Log ("Name = " + strName);
		Debug.Log ("PlayerFacingName = " + pname);
	}

}
