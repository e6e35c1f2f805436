/*
 * Builds display names for corestone and armour items: the localized base name followed by two
 * localized suffix texts, chosen by matching the item's name stats against suffix tables set up on
 * this asset. Which table and which stat positions are used depends on the item's rarity. Named
 * items return the base name alone. When a two-stat table has no matching row, a debug line is
 * logged and the raw stat names are appended in brackets instead.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
[CreateAssetMenu]
public class ProceduralItemNames : ScriptableObject
{  
    /// <summary>
    /// Two-stat armour table used for rarity above 4; a row matches the stats in either order.
    /// </summary>
    public EquipmentSuffixData[] m_EquipmentSuffixData;
    /// <summary>
    /// Armour table for rarity 3 or 4; only m_stat1 is compared, against the stat at index 1.
    /// </summary>
    public EquipmentSuffixData[] m_EquipmentSuffixDataR3R4;
    /// <summary>
    /// Two-stat corestone table for every rarity other than 1.
    /// </summary>
    public CorestoneSuffixData[] m_CorestoneSuffixData;
    /// <summary>
    /// Corestone table for rarity 1, matched on m_stat1 against the stat at index 0.
    /// </summary>
    public CorestoneSuffixData[] m_CorestoneSuffixDataR1;

    public string CreateName(CorestoneItem item)
    {
        string corestoneName = GameCoreClient.TextDatabase.Text(item.playerFacingName);

        if (item.m_IsNamedCorestone)
        {
            return corestoneName;
        }

        List<StatsComponent.Stat> statList = item.GetItemNameStatList();

        // Rarity 1 reads index 0 of the stat list; other rarities read indices 1 and 2, so the
        // list needs at least three entries there.
        if (item.m_Rarity == 1)
        {
            StatsComponent.Stat firstStat = statList[0];

            for (int i = 0; i < m_CorestoneSuffixDataR1.Length; i++)
            {
                if (m_CorestoneSuffixDataR1[i].m_stat1 == firstStat)
                {
                    // Suffix texts are joined with no separator added.
                    corestoneName += GameCoreClient.TextDatabase.Text(m_CorestoneSuffixDataR1[i].m_TextID1);
                    corestoneName += GameCoreClient.TextDatabase.Text(m_CorestoneSuffixDataR1[i].m_TextID2);

                    // If no rarity-1 row matches, the loop ends and the plain base name is
                    // returned without logging.
                    return corestoneName;
                }
            }
        }
        else
        {
            StatsComponent.Stat firstStat = statList[1];
            StatsComponent.Stat secondStat = statList[2];

            for (int i = 0; i < m_CorestoneSuffixData.Length; i++)
            {
                // A row (A, B) accepts stats (A, B) or (B, A); the first matching row wins.
                if ((m_CorestoneSuffixData[i].m_stat1 == firstStat && m_CorestoneSuffixData[i].m_stat2 == secondStat) ||
                    (m_CorestoneSuffixData[i].m_stat2 == firstStat && m_CorestoneSuffixData[i].m_stat1 == secondStat))
                {
                    corestoneName += GameCoreClient.TextDatabase.Text(m_CorestoneSuffixData[i].m_TextID1);
                    corestoneName += GameCoreClient.TextDatabase.Text(m_CorestoneSuffixData[i].m_TextID2);
                    
                    return corestoneName;
                }
            }

            Debug.Log("Error: CreateName() failed...");
            // For example, base name "Stone" with unmatched stats X and Y becomes "Stone [X] [Y]",
            // using the enum names.
            corestoneName += " [" + firstStat.ToString() + "]";
            corestoneName += " [" + secondStat.ToString() + "]";
        }

        return corestoneName;
    }

    public string CreateName(ArmourItem item)
    {
        string armourPieceName = GameCoreClient.TextDatabase.Text(item.playerFacingName);

        if (item.m_IsNamedItem)
        {
            return armourPieceName;
        }

        List<StatsComponent.Stat> statList = item.GetItemNameStatList();
        
		// Rarity 4 or below gives no suffix unless it is 3 or 4, so rarity 1 or 2 returns just the
		// base name; a 3 or 4 with no matching row also returns it unchanged and unlogged.
		if (item.m_Rarity <= 4)
		{
			if (item.m_Rarity == 3 || item.m_Rarity == 4)
            {
				StatsComponent.Stat firstStat = statList[1];
					
				for (int i = 0; i < m_EquipmentSuffixDataR3R4.Length; i++)
				{
					if (m_EquipmentSuffixDataR3R4[i].m_stat1 == firstStat)
					{
						armourPieceName += GameCoreClient.TextDatabase.Text(m_EquipmentSuffixDataR3R4[i].m_TextID1);
						armourPieceName += GameCoreClient.TextDatabase.Text(m_EquipmentSuffixDataR3R4[i].m_TextID2);
						
						return armourPieceName;
					}
				}				
            }
		}
		else
		{
		
	        // Same either-order two-stat matching as the corestone branch, against the equipment
	        // table.
	        StatsComponent.Stat firstStat = statList[1];
	        StatsComponent.Stat secondStat = statList[2];

	        for (int i = 0; i < m_EquipmentSuffixData.Length; i++)
	        {
	            if ((m_EquipmentSuffixData[i].m_stat1 == firstStat && m_EquipmentSuffixData[i].m_stat2 == secondStat) ||
	                (m_EquipmentSuffixData[i].m_stat2 == firstStat && m_EquipmentSuffixData[i].m_stat1 == secondStat))
	            {
	                armourPieceName += GameCoreClient.TextDatabase.Text(m_EquipmentSuffixData[i].m_TextID1);
	                armourPieceName += GameCoreClient.TextDatabase.Text(m_EquipmentSuffixData[i].m_TextID2);
	                
	                return armourPieceName;
	            }
	        }

	        Debug.Log("Error: CreateName() failed...");
	        armourPieceName += " [" + firstStat.ToString() + "]";
	        armourPieceName += " [" + secondStat.ToString() + "]";
		}

        return armourPieceName;
    }

}

/// <summary>
/// One suffix row: the stats it matches and two text ids whose localized strings are appended in
/// that order.
/// </summary>
[Serializable]

public class EquipmentSuffixData
{
    public StatsComponent.Stat m_stat1;
    public StatsComponent.Stat m_stat2;

    [TextAttribute]
    public int m_TextID1;

    [TextAttribute]
    public int m_TextID2;
}

/// <summary>
/// Same shape as EquipmentSuffixData; the single-stat corestone table reads only m_stat1.
/// </summary>
[Serializable]

public class CorestoneSuffixData
{
    public StatsComponent.Stat m_stat1;
    public StatsComponent.Stat m_stat2;

    [TextAttribute]
    public int m_TextID1;

    [TextAttribute]
    public int m_TextID2;
}
