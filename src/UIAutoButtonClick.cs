/*
 * Sends one pointer click to m_ButtonToClick once m_ClickTimer seconds have passed after enabling;
 * each re-enable restarts the countdown and allows another click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIAutoButtonClick : MonoBehaviour
{
    public GameObject m_ButtonToClick;
    public float m_ClickTimer = 3;

    float m_timer = 0;
    bool m_clicked = false;

	void OnEnable()
	{
        m_clicked = false;
        m_timer = m_ClickTimer;
    }

	void Update()
    {
        m_timer -= Time.deltaTime;
        if( m_timer <= 0 && m_clicked == false )
        {
            m_clicked = true;
            ExecuteEvents.Execute<IPointerClickHandler>( m_ButtonToClick, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler );
        }
	}
}
