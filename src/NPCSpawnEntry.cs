/*
 * Serialized spawn settings: character ID, spawn chance from 0 to 1, and respawn time.
 */
using UnityEngine;
using System;


[Serializable]
public class NPCSpawnEntry
{
	[NPC]
	public int      m_CharacterID;
	[Range(0.0f,1.0f)]
    public float    m_ChanceToSpawn = 1.0f;
    public float    m_RespawnTime;
}
