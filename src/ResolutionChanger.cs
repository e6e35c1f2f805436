/*
 * Switches to full screen at the native resolution, half of it or a quarter of it, and shows the
 * chosen size in an optional Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResolutionChanger : MonoBehaviour
{
	public Text m_text;
	private int m_nativeWidth = 640;
	private int m_nativeHeight = 480;

	void Start ()
	{
		m_nativeWidth = Screen.currentResolution.width;
		m_nativeHeight = Screen.currentResolution.height;
		// Width and height are swapped when needed so the width is always the larger side.
		if (m_nativeHeight > m_nativeWidth)
		{
			m_nativeHeight = Screen.currentResolution.width;
			m_nativeWidth = Screen.currentResolution.height;
		}
		SetText(m_nativeWidth, m_nativeHeight);
    }


	void SetText(int w, int h)
	{
		if (m_text != null)
		{
			m_text.text = string.Format("{0}x{1}", w, h);
		}
    }
	void Update () {
	
	}

	public void SetResolution1()
	{
		Screen.SetResolution(m_nativeWidth, m_nativeHeight, true);
		SetText(m_nativeWidth, m_nativeHeight);
	}

	public void SetResolution2()
	{
		// The shifts halve each side: 1920 x 1080 becomes 960 x 540, and SetResolution3 gives 480
		// x 270.
		Screen.SetResolution((m_nativeWidth >> 1), (m_nativeHeight >> 1), true);
		SetText((m_nativeWidth >> 1), (m_nativeHeight >> 1));
	}

	public void SetResolution3()
	{
		Screen.SetResolution((m_nativeWidth >> 2), (m_nativeHeight >> 2), true);
		SetText((m_nativeWidth >> 2), (m_nativeHeight >> 2));
	}
}
