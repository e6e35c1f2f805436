/*
 * Client copy of the quest variables, published as a static Instance while enabled and set up as a
 * non-server copy.
 */
using Framework;
using UnityEngine;

public sealed class QuestVariablesClient : QuestVariables
{
	public static QuestVariablesClient Instance { get; private set; }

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
