/*
 * Calls RuntimeCharacterIcons.Initialise when this component's object wakes.
 */
using UnityEngine;

public class RuntimeCharacterIconsLoader : MonoBehaviour
{
	void Awake()
    {
        RuntimeCharacterIcons.Initialise();
	}
}
