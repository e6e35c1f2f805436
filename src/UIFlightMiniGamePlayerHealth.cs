/*
 * Updates one player's HUD every frame. Race games get the speed and ammo bars; other games get a
 * health bar plus a trailing delta bar showing recent damage. Both modes show the item count and
 * icon. The player is found by matching m_PlayerIndex against each target's PlayerIndex; with no
 * match nothing updates. Last-seen values keep text and icon from being rewritten every frame.
 */
using UnityEngine;
using Framework;
using UnityEngine.UI;

public class UIFlightMiniGamePlayerHealth : MonoBehaviour
{
    public int m_PlayerIndex;

    public GameObject m_Parent;

    public UISplineSprite m_HealthDelta;
    public UISplineSprite m_CurrentHealth;

    public UISplineSprite m_SpeedBar;
    public UISplineSprite m_AmmoBar;

    public UISplineSprite m_ItemIcon;
    public Text m_ItemCount;

    [System.Serializable]
    public struct PickupInfo 
    {
        public FlightMiniGameItemType m_Type;
        public Sprite m_PickupIcon;
    }

    public PickupInfo[] m_PickupIcons;

    /// <summary>
    /// Starts at -1 so the first Update always writes the count.
    /// </summary>
    int m_LastItemCount = -1;

    float m_LastHealth;

    FlightMiniGameItemType m_LastItemType;

    Timer m_HealthDrainTimer = new Timer();
 
    public void Reset()
    {
        m_LastHealth = MiniGameManager.Instance.PlayerHealth(m_PlayerIndex);
        m_HealthDrainTimer.Disable ();
    }

    void OnEnable () 
	{
        Reset();
        // Calling Update straight after Reset draws correct bars on the first enabled frame.
        Update();
    }

	void Update () 
	{
        int PlayerIndex = -1;
        FlightMiniGamePlayerControl[] PlayerTargets = MiniGameManager.Instance.PlayerTargets();
        for (int Index = 0; Index < MiniGameManager.MaxPlayers; ++Index)
        {
            if (PlayerTargets[Index] != null)
            {
                if (PlayerTargets[Index].PlayerIndex == m_PlayerIndex)
                {
                    PlayerIndex = Index;
                    break;
                }
            }
        }
        if (PlayerIndex == -1)
        {
            return;
        }
        if (MiniGameManager.Instance.IsRaceGame)
        {
            m_SpeedBar.windowX = PlayerTargets[PlayerIndex].PickupHandler().NormalisedSpeedUpgrade();
            m_AmmoBar.windowX = PlayerTargets[PlayerIndex].PickupHandler().NormalisedAmmoCount();
        }
        else
        {
            float PlayerHealth = MiniGameManager.Instance.PlayerHealth(PlayerIndex);
            // After a hit the delta bar holds for 0.5 s, then drains at 0.5 per second toward the
            // new health. For example, a drop from 0.8 to 0.5 holds for 0.5 s, then takes about
            // 0.6 s to catch up.
            if(PlayerHealth < m_LastHealth)
            {
                if (m_HealthDrainTimer.IsDisabled())
                {
                    m_HealthDrainTimer.Start(0.5f, false);
                }
                if (m_HealthDrainTimer.IsFinished())
                {
                    m_LastHealth -= 0.5F * Time.deltaTime;
                }
            }
            // A rise, or a drain that passed the real value, snaps the delta bar to it and
            // disables the timer, so the next hit waits again.
            if (PlayerHealth > m_LastHealth)
            {
                m_LastHealth = PlayerHealth;
                m_HealthDrainTimer.Disable();
            }
            m_CurrentHealth.windowX = PlayerHealth;
            m_HealthDelta.windowX = m_LastHealth;
        }

        int ItemCount = 0;
        ItemCount = PlayerTargets[PlayerIndex].PickupHandler().CurrentItemCount();


        if (ItemCount != m_LastItemCount)
        {
            // The count text hides at zero and shows again when the count rises from zero.
            if (ItemCount == 0)
            {
                UIHelpers.ShowGameObject(m_ItemCount.gameObject, false);
            }
            else
            {
                if (m_LastItemCount == 0)
                {
                    UIHelpers.ShowGameObject(m_ItemCount.gameObject, true);
                }
                m_ItemCount.text = ItemCount.ToString();
            }
            m_LastItemCount = ItemCount;
        }
        FlightMiniGameItemType ItemType = PlayerTargets[PlayerIndex].PickupHandler().CurrentItem();
        if(ItemType != m_LastItemType)
        {
            // The icon array is indexed by the item type's numeric value, so its entries must
            // follow the enum's order.
            m_ItemIcon.sprite = m_PickupIcons[(int)ItemType].m_PickupIcon;
            m_LastItemType = ItemType;
        }
    }
}
