using UnityEngine;
using UnityEngine.UI;

public class UIPlayerXP : MonoBehaviour
{
    public UISplineSprite m_xpbar;
    
    public void OnEnable()
    {
        PlayerStateClient playerstate = GameCoreClient.PlayerStateClient;
        if (playerstate == null)
        {
            m_xpbar.windowX = 0.0f;
        }
        else
        {
            playerstate.AddXPModifiedCallback(OnXPModified);
            playerstate.AddLevelModifiedCallback(OnLevelModified);
            OnXPModified(playerstate.PlayerXP());
        }
    }

    public void OnDisable()
    {
        if (GameCoreClient.PlayerStateClient != null)
        {
            GameCoreClient.PlayerStateClient.RemoveXPModifiedCallback(OnXPModified);
            GameCoreClient.PlayerStateClient.RemoveLevelModifiedCallback(OnLevelModified);
        }
    }

    /// <summary>
    /// Fill is XP as a fraction of the level's maximum, clamped to 0..1. For example, 50 of 200
    /// gives 0.25. Overflow just before a level up is shown as full.
    /// </summary>
    private void OnXPModified(float currentXP)
    {
        float maxXP = GameCoreClient.PlayerStateClient.PlayerLevelMaxXP();

        // Don't worry about showing level up state
        float p = Mathf.Clamp(currentXP / maxXP, 0.0f, 1.0f);
        m_xpbar.windowX = p;
    }

    /// <summary>
    /// A new level has a new maximum, so the fill is worked out again from the current XP.
    /// </summary>
    private void OnLevelModified(int level)
    {
        OnXPModified(GameCoreClient.PlayerStateClient.PlayerXP());
    }
}
