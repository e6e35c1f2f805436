/*
 * Pauses the game by setting Time.timeScale to zero while at least one GameObject holds a pause
 * request, and restores the saved scale once the last request goes. The requester list and the
 * saved scale are static, so every instance shares them. Update drops requesters reported as
 * destroyed or disabled, and OnDisable drops all of them; both restore time when the list empties.
 */
using Framework;
using UnityEngine;
using System.Collections.Generic;

public class GamePauser : MonoSingleton<GamePauser> {
    private static List<GameObject> pauseRequesters = new List<GameObject>();
    private static float oldTimeScale;

    public void AddReasonToPause(GameObject pauseRequester) {
        if (pauseRequester.IsNullOrDestroyedOrDisabled()) {
            Debug.LogError("Invalid pauseRequester", pauseRequester);
            return;
        }

        // The scale is saved only when the first request arrives, so a later request never
        // overwrites it with zero. For example, with scale 1: add A, add B, remove A (still 0),
        // remove B (back to 1).
        if (pauseRequesters.Count == 0) {
            oldTimeScale = Time.timeScale;
            Time.timeScale = 0.0f;
        }

        if (pauseRequesters.Contains(pauseRequester) == false) {
            pauseRequesters.Add(pauseRequester);
        }
    }

    public void RemoveReasonToPause(GameObject pauseRequester) {
        if (pauseRequester.IsNullOrDestroyedOrDisabled()) {
            Debug.LogError("Invalid pauseRequester", pauseRequester);
            return;
        }

        bool removed = pauseRequesters.Remove(pauseRequester);

        // Time comes back only when this call really removed the last entry, so removing an object
        // that never asked has no effect.
        if (removed && pauseRequesters.Count == 0) {
            Time.timeScale = oldTimeScale;
        }
    }

    void Update() {
        int count = pauseRequesters.Count;
        if (count > 0) {
            int writeIndex = 0;
            for (int index = 0; index < count; ++index) {
                var pauseRequester = pauseRequesters[index];
                // Compacts in place: each survivor is copied down to writeIndex, and the dead tail
                // is cut off with one RemoveRange.
                if (!NullOrDestroyed.IsDestroyedOrDisabled(pauseRequester)) {
                    pauseRequesters[writeIndex++] = pauseRequester;
                }
            }
            pauseRequesters.RemoveRange(writeIndex, count - writeIndex);
            if (pauseRequesters.Count == 0) {
                Time.timeScale = oldTimeScale;
            }
        }
    }

    void OnDisable() {
        if (pauseRequesters.Count > 0) {
            pauseRequesters.Clear();
            Time.timeScale = oldTimeScale;
        }
    }
}
