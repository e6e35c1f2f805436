/*
 * Sets the scroll content's anchored y to 0 and keeps its x, both on enable and whenever ResetYPos
 * is called.
 */
using UnityEngine;

public class UIScrollViewResetYPos : MonoBehaviour
{
	public RectTransform m_ScrollViewContent;

	void OnEnable()
    {
        ResetYPos();
    }

	public void ResetYPos()
	{
		m_ScrollViewContent.anchoredPosition = new Vector2(m_ScrollViewContent.anchoredPosition.x, 0.0f);
	}
}
