/*
 * Fades a CanvasGroup in each time the object is enabled, reading alpha from a curve until curve
 * time reaches 1, then holds alpha at exactly 1.
 */
using UnityEngine;

public class UIAlphaFade : MonoBehaviour
{

    private CanvasGroup m_CanvasGroup;

    public float m_AnimationSpeed = 2f;

    private float m_CurveTime;  

    void Awake()
    {
        m_CanvasGroup = gameObject.GetComponent< CanvasGroup>();
    }

    void OnEnable()
    {
        m_CurveTime = 0f;
        m_CanvasGroup.alpha = 0f;
    }
    void OnDisable()
    {
        m_CanvasGroup.alpha = 0f;
    }

    public AnimationCurve m_Alpha;  

    void Update() {

        if( m_CurveTime < 1f)
        {
            // Curve time advances by m_AnimationSpeed per second, so the default of 2 finishes the
            // fade in half a second.
            m_CurveTime += Time.deltaTime * m_AnimationSpeed;

            m_CanvasGroup.alpha = m_Alpha.Evaluate(m_CurveTime);
        }
        else
        {
            if( m_CanvasGroup.alpha != 1f)
            {
                m_CanvasGroup.alpha = 1f;
            }
        }
    }

}
