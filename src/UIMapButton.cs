/*
 * Acts as a map marker button: a click is passed to its point of interest only while that point is
 * active, and the map closes if the point reports the click as handled. The button also rescales
 * itself every frame from the screen's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMapButton : MonoBehaviour
{
    public RectTransform m_rt;
    public Button m_Button;
    public Text m_Text;
    
    private IPOI m_POI;

    public void OnPOIClicked()
    {
        if (m_POI != null && m_POI.IsPOIActive)
        {
			if (m_POI.OnPOIClicked())
			{
                UIMap._CloseMapMenu();
			}
		}
	}
	
	public void SetPOI( IPOI poi )
	{
        m_POI = poi;
        if (m_POI != null && m_Text != null)
        {
            m_Text.text = GameCoreClient.TextDatabase.Text(m_POI.Label);
        }
	}

    public void OnEnable()
    {
        m_rt = GetComponent<RectTransform>();
        ScaleOnAspect();
    }

    public void Update()
    {
        ScaleOnAspect();
    }

    private void ScaleOnAspect()
    {
        Vector3 scale = Vector3.one;
        float res = (float)Screen.height / (float)Screen.width;
        // The scale is height over width plus one third of itself; at 1920 by 1080 that is 0.5625
        // plus 0.1875, giving 0.75 on every axis.
        res += 0.33333f * res;
        scale.x = scale.y = scale.z = res;
        m_rt.localScale = scale;
    }
}
