using UnityEngine;

// holds and spawns the character model of an NPC
public class SpawnNPCItemHandler : MonoBehaviour
{
    [NPC]
    public int character;
    protected GameObject item;
	
    // spawns the character as a child of this object
    private void OnEnable()
    {
        // The character is spawned again on every enable and destroyed on every disable, so
        // toggling this object recreates the model.
        item = GameCore.CharacterDatabase.InstantiateQuestCharacter(character);
        if (item != null)
        {
            item.transform.SetParent(gameObject.transform, false);
        }
    }

	// destroys the spawned character
    private void OnDisable()
    {
        if (item  != null)
        {
            Destroy(item);
        }
    }
}
