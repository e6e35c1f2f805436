/*
 * Shows or hides one stat row; the texts are written only when showing, so hiding leaves the
 * previous name and value in place.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStatEntry : MonoBehaviour
{
    public Text m_StatNameText;
    public Text m_StatValueText;

    public void SetStat(bool bShow, string statname, string statvalue)
    {
        if (bShow)
        {
            m_StatNameText.text = statname;
            m_StatValueText.text = statvalue;
        }

        UIHelpers.ShowGameObject(this.gameObject, bShow);
    }
}
