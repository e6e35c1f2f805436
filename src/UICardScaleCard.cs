/*
 * On enable, scales the trading card evenly so its base width fills the scale node. A 512-wide
 * node gives scale 2; later resizes don't rescale it.
 */
using UnityEngine;

public class UICardScaleCard : MonoBehaviour
{
    public RectTransform m_ScaleNode;
    public RectTransform m_TradingCard;

    public int m_CardBaseWidth = 256;

    void OnEnable()
    {
        ChangeCardScale();
    }

    void ChangeCardScale()
    {
        float width = 0, scale = 1;

        width = m_ScaleNode.rect.width;

        scale = width / m_CardBaseWidth;

        Vector3 newScale = Vector3.one * scale;

        m_TradingCard.localScale = newScale;
    }
}
