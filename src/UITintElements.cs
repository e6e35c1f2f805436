/*
 * Applies one colour to every Graphic in m_UIElements, replacing each one's own colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITintElements : MonoBehaviour {

    public Graphic[] m_UIElements;

    public void SetColor(Color col)
    {
        for (int i = 0; i < m_UIElements.Length; i++)
        {
            m_UIElements[i].color = col;
        }
    }
}
