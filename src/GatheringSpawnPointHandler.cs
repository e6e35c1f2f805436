/*
 * Shares synchronised gathering arrays with derived handlers and works out the skill that a spawn
 * point's rarity demands.
 */
using Framework;
using UnityEngine;

public abstract class GatheringSpawnPointHandler : NetworkBehaviour
{
	[SyncAuto]
	[SerializeField]
	protected SyncArrayInt m_MapMin;

	[SyncAuto]
	[SerializeField]
	protected SyncArrayInt m_GatheringXP;

	[SyncAuto]
	[SerializeField]
	protected SyncArrayInt m_GatheringSkills;

	// Find min skill required to collect the asset
	public int GatheringSkillRequired(GatheringSpawnPoint _GatheringSpawnPoint)
	{
		if (_GatheringSpawnPoint.Rarity() > 0)
		{
			int Skill = m_GatheringSkills[(int)_GatheringSpawnPoint.m_Order - 1];
			// Rarity 1 needs 10 and any higher rarity needs 25. For example, rarity 2 with skill
			// 12 returns 25.
			int MinSkill = (_GatheringSpawnPoint.Rarity() == 1 ? 10 : 25);
			if (Skill < MinSkill)
			{
				return MinSkill;
			}
		}
		return -1;
	}
}
