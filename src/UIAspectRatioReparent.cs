using UnityEngine;


/// <summary>
/// Behaviour that will do an aspectratio check and will reparent it's gameobject depending the aspect ratio.
/// </summary>
public class UIAspectRatioReparent : MonoBehaviour
{


    public Transform m_ParentForNormalAspect;
    public Transform m_ParentForWideAspect;

    private float m_OldAspectRatio;
    private float m_CurrentAspectRatio;
    public float m_AspectRatioTreshold = 1.5f;

    //Do this once in the awake function.
    void Awake()
    {
        // Screen shape is sampled once, e.g. 1920/1080 ≈ 1.78 is wide against the 1.5 threshold;
        // later resizes are ignored.
        m_CurrentAspectRatio = ((float)Screen.width / (float)Screen.height);
        ReparentGameobject();
    }

    void Update()
    {
    }

    private void ReparentGameobject()
    {
        
        if (m_CurrentAspectRatio > m_AspectRatioTreshold)
        {
            // Passing false keeps local values, so the widget sits in its new parent's layout.
            gameObject.transform.SetParent(m_ParentForWideAspect, false);
        }
        else
        {
            gameObject.transform.SetParent(m_ParentForNormalAspect, false);
        }
        m_OldAspectRatio = m_CurrentAspectRatio;
    }
}
