/*
 * Quest NPC holder. Activation enables the object, builds its interaction UI and asks the
 * character database to instantiate the character, with this as the loader. OnAssetLoaded parents
 * the loaded object here with rotation characterRot. Deactivation destroys the loaded object,
 * removes the icon UI and hides this object.
 */
using UnityEngine;
using Framework;

// holds and loads the quest character as well as the interface elements required for NPC interactions
public sealed class QuestCharacterItemHandler : ImportantItemHandler, IAssetLoader<UnityEngine.Object>
{
	[Character]
	public int character;
    public RuntimeAnimatorController controller;
    GameObject item;
    public Quaternion characterRot = Quaternion.identity;

    public override void OnActivate()
	{
        Enable();

        CreateInteractionUI(gameObject);
        GameCore.CharacterDatabase.InstantiateQuestCharacter(character, controller, this);
	}

    public override void OnDeactivate()
    {
        if (item != null)
        {
            Destroy(item);
        }
		DestroyInteractIconUI();
        gameObject.SetActive(false);
	}

	public void OnAssetLoaded(UnityEngine.Object asset)
	{
		// Assets that are not GameObjects become null and are ignored.
		item = asset as GameObject;
		if (item != null)
		{
			// Passing false keeps the object's local transform values, so it sits at this object's
			// origin.
			item.transform.SetParent(gameObject.transform, false);
            item.transform.localRotation = characterRot;
        }
    }
}
