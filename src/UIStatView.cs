/*
 * Fills a fixed pool of UIStatEntry rows from a StatsArray that the item manager builds for an
 * inventory item or a corestone. PopulateStats shows only stats with a positive value, packs them
 * into consecutive rows and hides the rest. It then asks the optional foldout to recompute its
 * height. A null array clears every row.
 */
using UnityEngine;

public class UIStatView : MonoBehaviour
{
    public UIStatEntry[]     m_stats;
    public UIGeneralFoldOut  m_GeneralFoldout;

    public void ClearStats()
    {
        for(int i=0; i<m_stats.Length; i++)
        {
            m_stats[i].SetStat(false, null, null);
        }
        if(m_GeneralFoldout!=null)
        {
            m_GeneralFoldout.UpdatePreferredHeight();
        }
    }

    public void ShowItemStats(InventorySlot inventorySlot, int slotIndex,  bool bIgnoreCorestoneStats = false)
    {
        InventoryItem item = PlayerBase.Player.GetInventoryItem(inventorySlot, slotIndex);

        // An empty slot returns without touching the rows, so whatever was shown before stays
        // visible.
        if(!item.IsEmpty)
        {
            StatsArray statarray = GameCore.ItemManager.GenerateItemStatList(item, bIgnoreCorestoneStats);
            PopulateStats(statarray);
        }
    }

    public void ShowCorestoneStats(int CorestoneID)
    {
        StatsArray statarray = GameCore.ItemManager.GenerateCorestoneStatList(CorestoneID,  PlayerBase.Player.CharacterLevel());
        PopulateStats(statarray);
    }

    public void PopulateStats(StatsArray statArray)
    {

        if (statArray == null)
        {
            ClearStats();
            return;
        }

        // cnt is the next free row, and rows are filled in stat order, skipping stats whose value
        // is zero or below. Example: values [3, 0, 2] with four rows put stats 0 and 2 in rows 0
        // and 1 and hide rows 2 and 3.
        int numStats = statArray.m_StatList.Count;
        int cnt = 0;

        for (int i = 0; i < numStats; i++)
        {
            if (statArray.m_StatList[i].Value() > 0.0f)
            {
                // Positive stats beyond the row count are dropped after logging, instead of
                // indexing past the array.
                if(cnt >= m_stats.Length)
                {
                    Debug.LogError("Not enough UIStatEntry[] entries!");
                    break;
                }

                string name;
                string value;

                GameCore.ItemManager.BuildItemStatString(statArray, statArray.m_StatList[i].m_Stat, out name, out value);
                m_stats[cnt].SetStat(true, name, value);
                cnt++;
            }
        }
        for(int i=cnt; i<m_stats.Length; i++)
        {
            m_stats[i].SetStat(false, null, null);
        }

        // This runs after the visibility changes so the foldout's height matches the new number of
        // rows.
        if(m_GeneralFoldout!=null)
        {
            m_GeneralFoldout.UpdatePreferredHeight();
        }
    }
}
