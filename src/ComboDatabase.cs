/*
 * Defines a combo record and a database that loads combos by id from JSON and returns them without
 * any post-processing.
 */
using System;
using System.Collections.Generic;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class Combo
{
	public int m_ID;
	[Text]
	public int m_PlayerFacingName;
	public bool m_CrossOrderCombo;
	/// <summary>
	/// ItemConverterType makes each array element serialize by enum name, so stored data depends on
	/// member names, not on their numeric values.
	/// </summary>
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public Element[] m_Elements = new Element[0];
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public Order[] m_Orders = new Order[0];
	[Ability]
	public int m_AbilityID;
	public string m_ARID;
	//This holds the rubbish collection text that will appear next to the AREntity on the TestHub.
	[Text]
	public int m_CollectionText;
	public float m_MaxCharge;

}


[Serializable]
public class ComboDatabase
{
	public const string filename = "Combos";

	private const int version = 1;

	[JsonProperty]
	private Dictionary<int,Combo> combos = new Dictionary<int,Combo>();

	public Combo Combo(int id)
	{
		Combo combo;
		// Id 0 misses silently; any other missing id logs an error. Both cases return the default
		// value.
		if (!combos.TryGetValue(id, out combo) && id != 0)
        {
			UnityEngine.Debug.LogError("Failed to find Combo: " + id);
        }
		return combo;
	}

	public static ComboDatabase CreateFrom(string filename)
	{
        var database = DataHelper.Load<ComboDatabase>(filename, typeof(ComboDatabase).Name, null, version);

		return database;
	}

}
