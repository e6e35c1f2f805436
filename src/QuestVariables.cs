/*
 * Networked dictionary of integer quest variables keyed by id; Initialise creates it with the
 * side's server flag, and reading an unset id gives 0.
 */
using Framework;

[NetworkSyncId( "variables" )]
public abstract class QuestVariables : NetworkBehaviour
{
    [SyncAuto] public SyncDictionaryIntInt variables;

    protected QuestVariables()
    {
	}

    protected void Initialise( bool isServer )
    {
        variables = new SyncDictionaryIntInt( isServer );
    }
	
    public int GetVariable( int variable )
    {
        int value;
        variables.TryGetValue( variable, out value );
        return value;
    }

    public void SetVariable( int variable, int value )
    {
        // Adds the key or overwrites its value.
        variables[variable] = value;
    }
}
