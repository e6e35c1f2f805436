/*
 * Test harness for UI effects. Start allocates particles for a UIFXSprite on m_vfx if one is
 * there. The public handlers move m_vfx to the mouse and start its effect toward m_dest, fade to
 * or from black with the chosen fade type, or open a one-button popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UITest : MonoBehaviour 
{

	public RectTransform m_vfx;
	public RectTransform m_dest;
    private UIFader.FadeType m_FadeType = UIFader.FadeType.Wibble;

	[System.Serializable]
	public class CockSuckedEvent: UnityEvent<bool> { }
	public CockSuckedEvent onCockSucked = new CockSuckedEvent();

	// Use this for initialization
	void Start () 
	{

		bool res = GameCoreClient.InputHub.IsTouchOverUI();
		if (m_vfx != null)
		{
		UIFXSprite sprite = m_vfx.GetComponent<UIFXSprite>();
		if (sprite != null)
		{
			sprite.AllocateParticles();
		}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnClickMe()
	{
		UIHUDVFXEnable vfx = m_vfx.GetComponent<UIHUDVFXEnable>();
		m_vfx.transform.position = Input.mousePosition;
		RectTransform rtrans = m_vfx.GetComponent<RectTransform>();
		vfx.EnableVFX(rtrans, m_dest);

	}

    public void FadeToBlack()
    {
        UIFader.FadeToBlack(m_FadeType, null);
    }

    public void FadeFromBlack()
    {
        UIFader.FadeFromBlack(m_FadeType, null);
    }

    public void SetFadeType(Dropdown dropdown)
    {
        // The dropdown's option index is cast straight to FadeType, so the option order must match
        // the enum order.
        m_FadeType = (UIFader.FadeType)dropdown.value;
    }

    public void ShowPopup()
    {
        UIPopupDialog.ShowDialogOneButton("test heading", "test body", "OK", null);
    }

}
