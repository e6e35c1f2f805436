/*
 * Synced array of pet profiles. Each profile holds a character ID, two corestone IDs where 0 means
 * empty, XP and level. Only those five values go over the network. The corestone save data is
 * filled before export and consumed after import to rebuild the corestone items.
 */
using UnityEngine;
using Newtonsoft.Json;

using System;
using System.Runtime.CompilerServices;
using Framework;
using Framework.UnityPort;

[System.Serializable]
public class SyncPetProfileArray : SyncArray<SyncablePetProfile>
{
    public SyncPetProfileArray(bool isServer) : base(isServer)
    {

    }


}

[System.Serializable]
public class SyncablePetProfile : NetworkSerialisable
{
    public enum PetType
    {
        Standard,
        CardFollower,
        Mercenary
    }

    public int m_CharacterID;
    public int[] m_Corestones;

    public CorestoneItemSaveData[] m_CorestoneSaveData;

    public float m_XP;
    public int m_Level;

    public static float PET_XP_CURVE_MULT = 0.2f;

    public SyncablePetProfile()
    {

    }

    public float GetNormalisedXP()
    {
        // Level 50 reports 0 progress. Otherwise XP is divided by the curve entry for the current
        // level scaled by 0.2, then clamped: a curve value of 500 needs 100 XP, so 25 XP gives
        // 0.25.
        if (m_Level == 50)
        {
            return 0;
        }
        
        float[] fArray = CombatData.m_XPCurve;
        float nextlevelxp = fArray[m_Level] * PET_XP_CURVE_MULT;

        float normalisedXp = Mathf.Clamp(m_XP / nextlevelxp, 0, 1);

        return normalisedXp;
    }

    public AbilityListEntry[] GetAbilities()
    {
        var charConfig = GameCore.CharacterDatabase.GetCharacter(m_CharacterID);
        return charConfig.abilities;
    }

    public void OnPreExportState(UserInventory _UserInventory)
    {
        m_CorestoneSaveData = new CorestoneItemSaveData[2];

        for (int i = 0; i < 2; ++i)
        {
            m_CorestoneSaveData[i] = null;

            if (m_Corestones[i] != 0)
            {
                var Item = _UserInventory.GetItem(m_Corestones[i]);

                m_CorestoneSaveData[i] = new CorestoneItemSaveData(Item as CorestoneItem);
            }
        }
    }

    public void OnPostImportState(RuntimeItemDatabase _RuntimeItemDatabase)
    {
        for (int i = 0; i < 2; ++i)
        {
            if (m_Corestones[i] != 0)
            {
                // Each non-zero slot needs save data from OnPreExportState. Afterwards the slot
                // holds the ID of the newly created item, not the exported one.
                var CorestoneItem = _RuntimeItemDatabase.CreateCorestoneItemFromSaveGame(m_CorestoneSaveData[i]);

                m_Corestones[i] = CorestoneItem.id;
            }
        }
    }

    public void SetPetProfile(int CharacterID)
    {
        m_CharacterID = CharacterID;
        m_Level = 1;
        m_XP = 0;

        // Both corestone slots start empty. Serialise reads this array, so a profile must be set
        // up or deserialised before it is sent.
        m_Corestones = new int[2];
        m_Corestones[0] = 0;
        m_Corestones[1] = 0;
    }

    public virtual void Deserialise(Framework.NetworkReader reader)
    {
        m_CharacterID = reader.ReadInt32();
        m_Corestones = new int[2];
        m_Corestones[0] = reader.ReadInt32();
        m_Corestones[1] = reader.ReadInt32();
        m_XP = reader.ReadSingle();
        m_Level = reader.ReadInt32();
    }

    public virtual void Serialise(Framework.NetworkWriter writer)
    {
        writer.Write(m_CharacterID);
        writer.Write(m_Corestones[0]);
        writer.Write(m_Corestones[1]);
        writer.Write(m_XP);
        writer.Write(m_Level);
    }
}
