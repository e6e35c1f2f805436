/*
 * Turns the dev mode toggle on at start and hides its own object when StartGame is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPressStartScreen : MonoBehaviour {
    public Toggle m_DevModeToggle;
    public void Start()
    {
        m_DevModeToggle.isOn = true;
    }
    public void StartGame()
    {
        gameObject.SetActive(false);
    }
}
