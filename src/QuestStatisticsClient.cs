/*
 * Client copy of the quest statistics, published as a static Instance while enabled and set up as
 * a non-server copy.
 */
using Framework;
using UnityEngine;

public sealed class QuestStatisticsClient : QuestStatistics
{
    public static QuestStatisticsClient Instance { get; private set; }

    void OnEnable()
    {
        Instance = this;
    }

    void OnDisable()
    {
        Instance = null;
    }

    public override void NetworkInitialise()
    {
        Initialise( false );
    }
}
