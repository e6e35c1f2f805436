/*
 * Networked counters for quest goals: collected items per category name, a total kill count, and
 * kill counts keyed by character, tag and race ids. Subclasses create the containers through
 * Initialise with their side's server flag.
 */
using Framework;

[NetworkSyncId( "stats" )]
public abstract class QuestStatistics : NetworkBehaviour
{
    [SyncAuto] public SyncDictionaryStringInt itemsCollected;
    [SyncAuto] public SyncValueInt totalKills;
    [SyncAuto] public SyncDictionaryIntInt characterKills;
    [SyncAuto] public SyncDictionaryIntInt tagKills;
    [SyncAuto] public SyncDictionaryIntInt raceKills;

    protected QuestStatistics()
	{
	}

    protected void Initialise( bool isServer )
    {
        itemsCollected = new SyncDictionaryStringInt( isServer );
        // Unlike the dictionaries, totalKills is created without a server flag.
        totalKills = new SyncValueInt();
        characterKills = new SyncDictionaryIntInt( isServer );
        tagKills = new SyncDictionaryIntInt( isServer );
        raceKills = new SyncDictionaryIntInt( isServer );
    }

    /// <summary>
    /// Counts one more item of the category; a category not seen yet starts from 0.
    /// </summary>
    public void CollectItem( string category )
    {
        int count;
        itemsCollected.TryGetValue( category, out count );
        itemsCollected[category] = count + 1;
    }
}
