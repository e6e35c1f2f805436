/*
 * Registers every prefab in clientNetworkPrefabs on each client created by the factory on the same
 * GameObject, by subscribing to its OnClientCreated event in Awake.
 */
using UnityEngine;

namespace Framework {

    [RequireComponent(typeof(NetworkClientFactory))]
    public class NetworkClientPrefabRegistry : MonoBehaviour {

        public GameObject[] clientNetworkPrefabs;

        public NetworkClientPrefabRegistry() {

        }

        public void Awake() {
            GetComponent<NetworkClientFactory>().OnClientCreated += RegisterPrefabs;
        }

        public void RegisterPrefabs(NetworkClient netClient) {
            foreach (GameObject prefab in clientNetworkPrefabs) {
                netClient.RegisterPrefab(prefab);
            }
        }
    }
}
