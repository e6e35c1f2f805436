/*
 * Loot bag pickup that shows one of several entry visuals, chosen by its definition. Collecting
 * does not reward immediately: it sends a CollectLoot request for m_LootID and waits for
 * confirmation. PickupFailed reopens the bag after a one-second lockout, and the bag stays
 * uncollectible while the player is still standing within collect range. m_IsCollectible is
 * rebuilt every Update and forced off again in LateUpdate while a request is pending.
 */
using Framework;
using UnityEngine;

public class LootBagPickup : CollectibleObject
{
    private int m_LootID;

    public PickupEntry[] m_Entries;

    private bool m_IsAwaitingConfirmation;

    private bool m_IsCloseEnoughToCollect;

    private Timer m_PickupDisableTimer = new Timer();

    public int LootID()
    {
        return m_LootID;
    }

    protected override void Awake()
    {
        base.Awake();

        foreach (PickupEntry entry in m_Entries)
        {
            entry.SetRenderer();
        }
    }

    public void Initialise(int LootID, LootPickupDefinition Definition)
    {
        m_LootID = LootID;
        SetDefinition(Definition);
        m_PickupDisableTimer.Stop();
    }

    protected override void OnEnable()
    {
        foreach(var entry in m_Entries)
        {
            entry.m_GameObject.SetActive(false);
        }

        // Gives the bag a random velocity each time it is enabled.
        m_RigidBody.velocity = RandomVelocity();

        m_IsAwaitingConfirmation = false;
        m_IsCloseEnoughToCollect = false;

        base.OnEnable();
    }

    protected override void Update()
    {
        m_IsCollectible = true;

        if (!m_PickupDisableTimer.IsFinished())
        {
            m_IsCollectible = false;
        }
        else if (m_IsCollected || m_IsAwaitingConfirmation)
        {
            m_IsCollectible = false;
        }

        // Set after a failed pickup: the bag stays blocked until the player leaves collect range,
        // which clears the flag.
        if (m_IsCloseEnoughToCollect)
        {
            if (IsPlayerCloseEnoughToCollect())
            {
                m_IsCollectible = false;
            }
            else
            {
                m_IsCloseEnoughToCollect = false;
            }
        }

        base.Update();
    }

    private void LateUpdate()
    {
        if (!m_IsCollected && m_IsAwaitingConfirmation)
        {
            m_IsCollectible = false;
        }
    }

    private void SetDefinition(LootPickupDefinition DefinitionIndex)
    {
        // The definition enum value is used as an array index, e.g. value 2 selects m_Entries[2],
        // so m_Entries needs an entry for every value.
        PickupEntry item = m_Entries[(int)DefinitionIndex];

        // Lifts the chosen visual 1.3 units above the bag's origin.
        item.m_GameObject.transform.localPosition = Vector3.zero.WithY(1.3f);
        item.m_GameObject.SetActive(true);
        item.SetRenderer();
        item.m_PickupType = CollectibleType.Loot;

        var renderer = item.GetRenderer();
        if (renderer != null)
        {
            renderer.enabled = true;
        }

        m_ActiveEntry = item;
    }

    protected override void Collect()
    {
        GameCoreClient.PlayerStateClient.CollectLoot(m_LootID);
        m_IsAwaitingConfirmation = true;
    }

    public override void InitiateDestroy()
    {
        base.InitiateDestroy();
        GameCoreClient.PlayerStateClient.DestroyLoot(m_LootID);
    }

    /// <summary>
    /// Turns the base reward step into a collect request; the reward then waits for confirmation.
    /// </summary>
    protected override void CheckRewardAndDestroy()
    {
        Collect();
    }

    protected override void CollectMovementComplete()
    {
        // Calls the base reward directly, bypassing this class's proximity check.
        base.RewardAndDestroy();
    }

    public override void RewardAndDestroy()
    {
        // The base reward runs only when the player is close enough, but base.Collect runs in
        // either case.
        if (IsPlayerCloseEnoughToCollect())
        {
            base.RewardAndDestroy();
        }

        base.Collect();
    }

    public void PickupFailed()
    {
        m_IsAwaitingConfirmation = false;
        m_IsCloseEnoughToCollect = IsPlayerCloseEnoughToCollect();
        // Blocks collection for 1 second via the Update check.
        m_PickupDisableTimer.Start(1.0f, false);
    }
}
