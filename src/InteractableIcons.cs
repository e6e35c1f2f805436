/*
 * ScriptableObject table of named icon assets, loaded lazily from the Resources asset
 * "InteractableIcons" and looked up by list index.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractableIcons : ScriptableObject
{
    [System.Serializable]
    public class Icon
    {
        public string name;
        public UnityEngine.Object icon;
    }

    public List<Icon> icons = new List<Icon>();

    private static InteractableIcons interactableIcons;
    private static InteractableIcons Instance
    {
        get
        {
            // A failed load leaves the field null, so the load is retried on every access.
            if (interactableIcons == null)
            {
                interactableIcons = Resources.Load<InteractableIcons>("InteractableIcons");
            }
            return interactableIcons;
        }
    }

    public static UnityEngine.Object Asset(int iconIndex)
    {
        if (Instance == null)
        {
            return null;
        }
        // An index outside the list throws ArgumentOutOfRangeException.
        return Instance.icons[iconIndex].icon;
    }
}
