/*
 * Shows a player's respawn countdown, rewriting the text only when the manager's integer value
 * changes. While enabled, it asks the manager to respawn that player on every frame the countdown
 * reads 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFlightMiniGamePlayerDeath : MonoBehaviour
{
    public int m_PlayerIndex;

    public GameObject m_Parent;
    public Text m_RespawnText;

    int m_LastRespawnTime;

    void OnEnable()
    {
        m_LastRespawnTime = MiniGameManager.Instance.PlayerRespawnTime(m_PlayerIndex);
        m_RespawnText.text = m_LastRespawnTime.ToString();
    }

    public void Update()
    {
        int RespawnTimer = MiniGameManager.Instance.PlayerRespawnTime(m_PlayerIndex);
        if (RespawnTimer != m_LastRespawnTime)
        {
            m_LastRespawnTime = RespawnTimer;
            m_RespawnText.text = RespawnTimer.ToString();
        }
        if(RespawnTimer==0)
        {
             MiniGameManager.Instance.RespawnPlayer(m_PlayerIndex);
        }
    }
}
