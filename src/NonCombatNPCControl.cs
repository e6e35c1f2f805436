/*
 * Makes a non-combat NPC an important item that starts active. Its key comes from the object name
 * and is hashed once. All activation, interaction and animator callbacks do nothing.
 */
using Framework;
using UnityEngine;

public class NonCombatNPCControl : NPCControl, IImportantItem
{
    public string key { get { return this.gameObject.name; } }
    public bool StartActive { get { return true; } }

    public Vector3 Position { get { return this.transform.position; } }
    public Quaternion Rotation { get { return this.transform.rotation; } }

    private int hash;
    public int Key
    {
        get
        {
            // Zero means the hash is not yet computed, so the name is hashed on first access and
            // cached.
            if (hash == 0)
            {
                hash = ImportantItemState.StringToHash(key);
            }
            return hash;
        }
    }

    public GameObject GameObject { get { return gameObject; } }

    public void OnActivate()
    {

    }

    public void OnDeactivate()
    {

    }

    public void OnInteract()
    {

    }

    public void SetAnimatorProperty(string name, bool value) { }
}
