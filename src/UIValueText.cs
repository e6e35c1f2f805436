/*
 * Shows an integer on a Text label, scaled by a 0–1 fraction, either as a plain number or, when
 * isTime is set, as milliseconds formatted minutes:seconds:hundredths. Both setters redraw only
 * when the value changes. The animation callback covers fields that animation changes without
 * going through the setters.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;

public class UIValueText : MonoBehaviour
{
    private int m_Val;

    public int Val
    {
        get { return m_Val; }
        set
        {
            if (m_Val != value)
            {
                m_Val = value;
                UpdateText();
            }
        }
    }

    public bool isTime = false;

    [SerializeField]
    [Range(0f, 1f)]
    private float m_NormalisedVal;

    public float NormalisedVal
    {
        get { return m_NormalisedVal; }

        set
        {
            // Values are clamped before the change test, so setting 1.5 when the value is already
            // 1 does nothing.
            value = Mathf.Clamp(value, 0, 1);
            if (m_NormalisedVal != value)
            {
                m_NormalisedVal = value;
                UpdateText();
            }
        }
    }

    public Text m_Text;

    public void OnEnable()
    {
        UpdateText();
    }

    public void Show(bool bFlag)
    {
        UIHelpers.ShowGameObject(gameObject, bFlag);
    }

    public void UpdateText()
    {
        if (isTime)
        {
            // Example: Val 90500 at fraction 1 gives 90.5 s: minutes 1, seconds 30, hundredths 50,
            // shown as "01:30:50". Minutes wrap at 60.
            float time_sec = (m_Val/1000f); 
            float lerpTime = (float)Mathf.Lerp(0, time_sec, m_NormalisedVal);
            int s = Mathf.FloorToInt((lerpTime*100) % 100);
            int mins = Mathf.FloorToInt(lerpTime / 60 % 60);
            int secs = Mathf.FloorToInt(lerpTime % 60);

            m_Text.text = string.Format("{0:D2}:{1:D2}:{2:D2}", mins,secs,s);
        }
        else
        { 
        // Example: Val 200 at 0.25 shows 50. The cast truncates any fraction.
        int val = (int)Mathf.Lerp(0, Val, m_NormalisedVal);

        m_Text.text = val.ToString();
    }
    }

    public void OnDidApplyAnimationProperties()
    {
        // Needed because the setters are not called when the animation changes the values.
        UpdateText();
    }
}
