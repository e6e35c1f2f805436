/*
 * Stores a stat array as a list of entries plus a dictionary from the stat's int value to the same
 * entry objects, so the two collections must stay in step. Lookups go through the dictionary,
 * while whole-array passes walk the list in insertion order. SetValue and AddValue create a
 * missing stat, but SubValue and SetModuleID ignore one, and Value and ModuleID return 0 for it.
 * Each entry carries a float value and an int module ID that network serialisation writes and
 * reads.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class StatsArrayEntry : NetworkSerialisable
{
	public StatsComponent.Stat		m_Stat;
	public float					m_Value;
	[Module]
	public int						m_ModuleID;

	//================================
	public StatsArrayEntry()
	{ 
	}

	//================================
	public StatsArrayEntry(StatsComponent.Stat _Stat)
	{ 
		m_Stat = _Stat;
		m_Value = 0;
		m_ModuleID = 0;
	}

	//================================
	public float Value()
	{
		return m_Value;
	}

	//================================
	public void AddValue(float Value)
	{
		m_Value += Value;
	}

	//================================
	public void SubValue(float Value)
	{
		m_Value -= Value;
	}

	//================================
	public void SetValue(float Value)
	{
		m_Value = Value;
	}

	//================================
	public int ModuleID()
	{
		return m_ModuleID;
	}

	//================================
	public void SetModuleID(int ModuleID)
	{
		m_ModuleID = ModuleID;
	}

	//================================
	public void Serialise(Framework.NetworkWriter writer)
	{
		// Deserialise reads the stat, value and module ID back in this same order, so the two
		// methods must change together.
		writer.WriteEnum(m_Stat);
		writer.Write(m_Value);
		writer.Write(m_ModuleID);
	}

	//================================
	public void Deserialise(Framework.NetworkReader reader)
	{
		m_Stat = reader.ReadEnum<StatsComponent.Stat>();
		m_Value = reader.ReadSingle();
		m_ModuleID = reader.ReadInt32();
	}
}

[System.Serializable]
public class StatsArray
{
	public List<StatsArrayEntry>		m_StatList;
	public Dictionary<int,StatsArrayEntry> m_StatLookup;

	//================================
	public StatsArray(int NumStats)
	{
		m_StatList = new List<StatsArrayEntry>(NumStats);
		m_StatLookup = new Dictionary<int,StatsArrayEntry>(NumStats);
	}

	//================================
	public void ImportStatList(List<StatsArrayEntry> StatList)
	{
		// The incoming entries are added by reference, so this array and the source list share the
		// same entry objects afterwards.
		ClearEntries();

		int Count = StatList.Count;
		for(int i=0; i<Count; i++)
		{
			// A stat listed twice makes Dictionary.Add throw, leaving the array partly filled.
			AddEntry(StatList[i]);
			SetValue(StatList[i].m_Stat, StatList[i].m_Value);
			SetModuleID(StatList[i].m_Stat, StatList[i].m_ModuleID);
		}
	}

	//================================
	public void IncreaseStatsFromArray(StatsArray rhs)
	{
		int Count = rhs.m_StatList.Count;
		for(int i=0; i<Count; i++)
		{
			// AddValue creates the stat if this array lacks it, so the following SetModuleID
			// always finds an entry and overwrites the module ID with rhs's.
			AddValue(rhs.m_StatList[i].m_Stat, rhs.m_StatList[i].m_Value);
			SetModuleID(rhs.m_StatList[i].m_Stat, rhs.m_StatList[i].m_ModuleID);
		}
	}

	//================================
	public void MultiplyAllStatsExceptDPSAndArmour(float By)
	{
		int Count = m_StatList.Count;
		for(int i=0; i<Count; i++)
		{
			// For example, with By = 1.5 a value of 10 becomes 15, while Armour and DPS keep their
			// values.
			if(m_StatList[i].m_Stat != StatsComponent.Stat.Armour
			&& m_StatList[i].m_Stat != StatsComponent.Stat.DPS)
			{
				m_StatList[i].m_Value *= By;
			}
		}
	}

	//================================
	public void Copy(StatsArray rhs)
	{
		int Count = m_StatList.Count;
		// Copy works position by position, so both arrays must hold the same stats in the same
		// order.
		if(Count != rhs.m_StatList.Count)
		{
			Debug.LogError("Trying to copy different length stat lists!");
			return;
		}

		for(int i=0; i<Count; i++)
		{
			if(m_StatList[i].m_Stat != rhs.m_StatList[i].m_Stat)
			{
				// Entries before the mismatch have already been copied when this returns.
				Debug.LogError("Trying to copy StatsArray and the stats are different!");
				return;
			}

			m_StatList[i].m_Value = rhs.m_StatList[i].m_Value;
			m_StatList[i].m_ModuleID = rhs.m_StatList[i].m_ModuleID;
		}
	}

	//================================
	public StatsArrayEntry Entry(StatsComponent.Stat _Stat)
	{
		StatsArrayEntry Entry;
		// When the stat is absent, TryGetValue leaves Entry null, and that null is returned.
		m_StatLookup.TryGetValue((int)_Stat, out Entry);

		return Entry;
	}

	//================================
	public float Value(StatsComponent.Stat _Stat)
	{
		StatsArrayEntry Entry;
		if(m_StatLookup.TryGetValue((int)_Stat, out Entry) == false)
		{
			return 0;
		}

		return Entry.Value();
	}

	//================================
	public void SetValue(StatsComponent.Stat _Stat, float Value)
	{
		StatsArrayEntry Entry;
		if(m_StatLookup.TryGetValue((int)_Stat, out Entry) == false)
		{
			// Create it since its not in this array
			Entry = new StatsArrayEntry(_Stat);
			AddEntry(Entry);
		}

		Entry.SetValue(Value);
	}

	//================================
	public void AddValue(StatsComponent.Stat _Stat, float Value)
	{
		StatsArrayEntry Entry;
		if(m_StatLookup.TryGetValue((int)_Stat, out Entry) == false)
		{
			// Create it since its not in this array
			Entry = new StatsArrayEntry(_Stat);
			AddEntry(Entry);
		}

		Entry.AddValue(Value);
	}

	//================================
	public void SubValue(StatsComponent.Stat _Stat, float Value)
	{
		StatsArrayEntry Entry;
		if(m_StatLookup.TryGetValue((int)_Stat, out Entry) == false)
		{
			return;
		}

		Entry.SubValue(Value);
	}

	//================================
	public void SetModuleID(StatsComponent.Stat _Stat, int ModuleID)
	{
		StatsArrayEntry Entry;
		if(m_StatLookup.TryGetValue((int)_Stat, out Entry) == false)
		{
			return;
		}

		Entry.SetModuleID(ModuleID);
	}

	//================================
	public int ModuleID(StatsComponent.Stat _Stat)
	{
		StatsArrayEntry Entry;
		if(m_StatLookup.TryGetValue((int)_Stat, out Entry) == false)
		{
			return 0;
		}

		return Entry.ModuleID();
	}

	//================================
	public void AddEntry(StatsArrayEntry Entry)
	{
		m_StatList.Add(Entry);
		// Keying by the int cast of the stat matches every lookup above.
		m_StatLookup.Add((int)Entry.m_Stat, Entry);
	}

	//================================
	public void ClearEntries()
	{
		m_StatList.Clear();
		m_StatLookup.Clear();
	}

	//================================
	public void ClearValues()
	{
		// The entries themselves stay in place, so later SetModuleID and SubValue calls still find
		// them.
		int Count = m_StatList.Count;
		for(int i=0; i<Count; i++)
		{
			m_StatList[i].SetValue(0);
			m_StatList[i].SetModuleID(0);
		}
	}
}
