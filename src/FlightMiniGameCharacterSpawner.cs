/*
 * Spawns one player character for the flight mini-game at this spawner's position and hands it to
 * the character database for setup with this spawner's flight path and player index. The character
 * ID comes from an override first, then from the given figure, then from the default. The spawned
 * object is destroyed together with the spawner.
 */
using UnityEngine;

public class FlightMiniGameCharacterSpawner : MonoBehaviour
{
    [Player]
    public int m_DefaultCharacterID;

    public FlightMiniGameSpline m_FlightPath;
    public int m_PlayerIndex;

    private GameObject characterGameplayObject;



    /// <summary>
    /// Uses DestroyImmediate so the character goes away in the same frame the spawner does.
    /// </summary>
    private void OnDestroy()
    {
        if (characterGameplayObject != null)
            DestroyImmediate(characterGameplayObject);
    }

    public void SpawnCharacterGameplayObject(MiniGameFigure _Figure, int OverridingCharacterID)
    {
        //Get CharacterID
        int characterID = OverridingCharacterID;
        // -1 means no override. In that case a null figure falls back to m_DefaultCharacterID, and
        // otherwise the figure's own config id is used.
        if (characterID == -1)
            characterID = (_Figure == null ? m_DefaultCharacterID : _Figure.CharacterConfig.id);

        //Object creation
        PlayerConfig characterConfig = GameCore.CharacterDatabase.GetPlayer(characterID);
        // Overwrites the stored reference, so only the most recent spawn is destroyed in
        // OnDestroy.
        characterGameplayObject = GameCoreClient.PoolInstantiate(characterConfig);
        characterGameplayObject.transform.position = transform.position;
        characterGameplayObject.transform.rotation = Quaternion.identity;
        // The last argument tells setup whether an override ID was given.
        GameCore.CharacterDatabase.InitialiseFlightMiniGamePlayer(characterGameplayObject, characterID, m_FlightPath, m_PlayerIndex, _Figure, OverridingCharacterID != -1);
    }
}
