/*
 * Flips the active state of each listed object whenever SwitchToggleGraphics finds the toggle's
 * value different from the last value seen, which starts as the value read in Start. Calls that
 * find no change do nothing, so repeated calls never flip twice.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToggleGFXSwitch : MonoBehaviour {

    public GameObject[] m_GameObjectsToSwitch;
    public Toggle m_Toggle;


    bool m_CurrentState;
    bool m_OldState;
	// Use this for initialization
	void Start () 
    {
        m_OldState = m_Toggle.isOn;
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}


    public void SwitchToggleGraphics()
    {
        m_CurrentState = m_Toggle.isOn;
        
        if (m_CurrentState !=  m_OldState)
        {
            for (int i = 0; i < m_GameObjectsToSwitch.Length; i++)
            {

                bool bActive = m_GameObjectsToSwitch[i].activeSelf;

                // Each object is inverted rather than set from isOn, so the objects' starting
                // states decide which set is visible for each toggle value.
                m_GameObjectsToSwitch[i].SetActive(!bActive);
            }

            m_OldState = m_CurrentState;
        }
    }
}
