/*
 * Waits for the local player's network entity to be created. If a character is selected, it
 * records the current map, spawns and initialises that character's gameplay object from the
 * character database, and starts level initialisation for that map. The spawned object is
 * destroyed with the spawner, which also clears the static player reference.
 */
using Framework;
using UnityEngine;

public class CharacterSpawner : MonoBehaviour
{
    [Player]
    public int m_DefaultCharacterID;

    // Gameplay object (spawned in game context - cannot carry state)
    private GameObject characterGameplayObject;

    void Start()
    {
        // Acts only when the user has a selected character; otherwise nothing is spawned.
        NetworkClient.OnPlayerNetworkEntityCreated(
          delegate (NetworkEntity userEntity)
          {
              var userClient = userEntity.GetComponent<UserClient>();
              if (userClient.selectedCharacter != null)
              {
                  GameCoreClient.CharacterClient.CurrentMapID = GameCore.MapDatabase.FindBySceneManager();
                  SpawnCharacterGameplayObject(userClient.selectedCharacter);
                  GameCoreClient.PlayerStateClient.OnLevelInitialise(GameCoreClient.CharacterClient.CurrentMapID);
              }
          });
    }

    void OnDestroy()
    {
        if (characterGameplayObject != null)
        {
            DestroyImmediate(characterGameplayObject);
            PlayerBase.Player = null;
        }
    }

    void SpawnCharacterGameplayObject(CharacterClient character)
    {
        // The object is placed at 9999 on every axis before it is parented under the character's
        // transform.
        var spawnPosition = Vector3.one * 9999f;
        var characterConfigId = (int)character.m_CharacterDatabaseID;
        var playerConfig = GameCore.CharacterDatabase.GetPlayer(characterConfigId);

        characterGameplayObject = GameCoreClient.PoolInstantiate(playerConfig);
        characterGameplayObject.transform.position = spawnPosition;
        characterGameplayObject.transform.rotation = Quaternion.identity;
        characterGameplayObject.transform.SetParent(character.transform);
        GameCore.CharacterDatabase.InitialisePlayer(characterGameplayObject, characterConfigId);

        // PlayerBase.Player is read right after InitialisePlayer, so it must be set by then.
        PlayerBase.Player.HandleInitialState();
        UIGameLog.AddDebugMessage("OnClientCreated()");
        GameCoreClient.LoadHUDIfRequired();
    }
}
