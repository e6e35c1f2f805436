/*
 * Holds inspector settings for a group of gathering spawn points and has no behaviour.
 */
using UnityEngine;

public class GatheringSpawnPointGroup : MonoBehaviour
{
    public enum Type
    {
        Group,
        Scatter,
    }

    public Type m_Type;
    public Order m_Order;
    public int m_RespawnTime;

	public int m_MaxConcurrent;
}
