/*
 * Shows a target's name and two bars, health and resource, each with a trailing delta bar. Setting
 * a value snaps the main bar to it. The delta bar stays behind for m_BarTimeToWait seconds, then
 * shrinks by m_BarStep per call until it drops below the main bar and snaps to it. The wait is
 * counted with Time.deltaTime, so the setters are meant to be called once per frame. Clicks report
 * the button index through a delegate set by the owner.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITarget : MonoBehaviour
{
    public delegate void    ClickedDelegate(int num);
    public Text             m_Text;

    // new items
    public GameObject       m_Healthbar;
    public UISplineSprite   m_Health;
    public UISplineSprite   m_HealthDelta;
    public UISplineSprite   m_Resource;
    public UISplineSprite   m_ResourceDelta;

    /// <summary>
    /// Holds -1 until SetButtonIndex is called; OnClicked reports this value.
    /// </summary>
    int                     m_buttonIndex = -1;
    public ClickedDelegate  m_clickedDelegate;
    bool                    m_isCurrentTarget;
    bool                    m_HBarWait = true;
    bool                    m_RBarWait = true;
    float                   m_HBarWaitTime;
    float                   m_RBarWaitTime;
    float                   m_BarTimeToWait = 0.5f;
    /// <summary>
    /// The amount a delta bar shrinks per call: closing a gap of 0.5 takes 100 calls after the
    /// wait.
    /// </summary>
    float                   m_BarStep = 0.005f;

    private void Start()
    {
        m_HBarWaitTime = m_BarTimeToWait;
        m_RBarWaitTime = m_BarTimeToWait;
    }

    public void SetIsCurrentTarget(bool bFlag)
    {
        if (m_isCurrentTarget != bFlag)
        {
            m_isCurrentTarget = bFlag;
        }
    }

    public void SetClickedDelegate(ClickedDelegate _clickedDelegate)
    {
        m_clickedDelegate = _clickedDelegate;
    }

    public void OnClicked()
    {
        // SetClickedDelegate must be called first, because invoking a null delegate throws.
        m_clickedDelegate(m_buttonIndex);
    }

    public void SetButtonIndex(int index)
    {
        m_buttonIndex = index;
    }

    //! Health bar stuff:
    public void ShowTargetHealthBar(bool bShow)
    {
        if(m_Healthbar != null)
        {
            m_Healthbar.SetActive(bShow);
        }
    }

    public void SetTargetName(string name)
    {
        if (m_Text != null)
        {
            m_Text.text = name;
        }
    }

    public void SetTargetHealth(float health)
    {
        // NaN is treated as an empty bar, and the delta bar is zeroed so no trail animates toward
        // it.
        if(float.IsNaN(health))
        {
            health = 0.0f;
            m_HealthDelta.windowX = 0.0f;
        }

        if (m_Health != null)
        {
            health = Mathf.Clamp(health, 0.0f, 1.0f);
            if (m_Health.windowX != health)
            {
                m_Health.windowX = health;
            }

            // The trail moves only while it is above the bar, which happens after a drop.
            if (m_HealthDelta.windowX > m_Health.windowX)
            {
                if(m_HBarWait)
                {
                    m_HBarWaitTime -= Time.deltaTime;
                    if (m_HBarWaitTime <= 0.0f)
                    {
                        // Re-arms the timer for the next drop; m_HBarWait stays false, so the
                        // trail keeps shrinking on later calls.
                        m_HBarWaitTime = m_BarTimeToWait;
                        m_HBarWait = false;
                    }
                }

                if(!m_HBarWait)
                {
                    m_HealthDelta.windowX -= m_BarStep;
                }
            }
            // Covers both a rise in health and a shrink step that went past the bar: the trail
            // snaps to the bar and the wait is armed again.
            if (m_HealthDelta.windowX < m_Health.windowX)
            {
                m_HealthDelta.windowX = m_Health.windowX;
                m_HBarWait = true;
            }
        }
    }

    //!resource bar
    public void SetTargetResource(float Value)
    {
        // Uses the same trailing logic as SetTargetHealth, with its own wait flag and timer.
        if (float.IsNaN(Value))
        {
            Value = 0.0f;
            m_ResourceDelta.windowX = 0.0f;
        }

        if (m_Resource != null)
        {
            Value = Mathf.Clamp(Value, 0.0f, 1.0f);
            if (m_Resource.windowX != Value)
            {
                m_Resource.windowX = Value;
            }

            if (m_ResourceDelta.windowX > m_Resource.windowX)
            {
                if (m_RBarWait)
                {
                    m_RBarWaitTime -= Time.deltaTime;
                    if (m_RBarWaitTime <= 0.0f)
                    {
                        m_RBarWaitTime = m_BarTimeToWait;
                        m_RBarWait = false;
                    }
                }

                if (!m_RBarWait)
                {
                    m_ResourceDelta.windowX -= m_BarStep;
                }
            }
            if (m_ResourceDelta.windowX < m_Resource.windowX)
            {
                m_ResourceDelta.windowX = m_Resource.windowX;
                m_RBarWait = true;
            }
        }
    }

    void Update()
    {
    }
}
