/*
 * Keeps a text showing the player's level: it writes the current level on enable, or 0 when no
 * player state exists, and rewrites it on each level change until disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerLevel : MonoBehaviour
{
    public Text m_levelText;

    public void OnEnable()
    {
        PlayerStateClient playerstate = GameCoreClient.PlayerStateClient;
        if (playerstate == null)
        {
            OnLevelModified(0);
        }
        else
        {
            playerstate.AddLevelModifiedCallback(OnLevelModified);
            OnLevelModified(playerstate.PlayerLevel);
        }
    }

    public void OnDisable()
    {
        if (GameCoreClient.PlayerStateClient != null)
        {
            GameCoreClient.PlayerStateClient.RemoveLevelModifiedCallback(OnLevelModified);
        }
    }

    private void OnLevelModified(int val)
    {
        m_levelText.text = val.ToString();
    }
}
