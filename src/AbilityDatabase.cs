/*
 * Loads abilities keyed by id plus a list of order VFX entries, then builds a private id-to-entry
 * map from that list. GetAbility and GetOrderVFX treat id 0 as no reference and return null
 * without logging.
 */
using System;
using System.Collections.Generic;
using Framework;
using Newtonsoft.Json;

[Serializable]
public class AbilityDatabase
{
	public const string filename = "Abilities";
	public const int version = 1;

	[JsonProperty]
	private Dictionary<int, Ability> abilities;
	/// <summary>
	/// Private and unattributed, so JSON never fills it; CreateOrderVFXLookup builds it from
	/// m_OrderVFXArray.
	/// </summary>
	private Dictionary<int, OrderVFXEntry> orderVFX = new Dictionary<int, OrderVFXEntry>();

	public OrderVFXArray m_OrderVFXArray = new OrderVFXArray();

	public Ability GetAbility(int ID)
	{
        if (ID == 0)
        {
            return null;
        }

		Ability ability;
		if (!abilities.TryGetValue(ID, out ability))
        {
			UnityEngine.Debug.LogError("GetAbility() - Failed to find ability " + ID);
        }
		return ability;
	}

	public OrderVFXEntry GetOrderVFX(int ID)
	{
        if (ID == 0)
        {
            return null;
        }

		OrderVFXEntry vfx;
		if (!orderVFX.TryGetValue(ID, out vfx))
        {
			UnityEngine.Debug.LogError("Failed to find order VFX " + ID);
        }
		return vfx;
	}

	public void CreateOrderVFXLookup()
	{
        orderVFX.Clear();

        var list = m_OrderVFXArray.m_VFXList;
        for (int index = 0; index < list.Length; ++index)
        {
            var entry = list[index];
            // Dictionary.Add throws on a repeated m_ID, so two list entries sharing an id stop the
            // rebuild.
            orderVFX.Add(entry.m_ID, entry);
        }
	}

	public static AbilityDatabase CreateFrom(string filename)
	{
		var database = DataHelper.Load<AbilityDatabase>(filename, typeof(AbilityDatabase).Name, null, version);
		if (database != null)
		{
			database.CreateOrderVFXLookup();
		}
        return database;
	}
}
