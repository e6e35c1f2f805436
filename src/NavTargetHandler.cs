/*
 * Drives a projector ping over a target point. SetTargetPoint shows or hides it. Each LateUpdate
 * spins it, raises it as it fades and narrows or widens its field of view. The fade only falls
 * after SetFadeOverride, and the object turns itself off once the fade drops to 0.1.
 */
using System;
using Framework;
using UnityEngine;

public class NavTargetHandler : MonoBehaviour
{
    [Range(5.0f, 60.0f)]
    public float m_InitialFOV;
    [Range(5.0f, 60.0f)]
    public float m_EndFOV;

    public float m_FOVLerpRate = 10.0f;
    public float m_FadeLerpRate = 10.0f;

    private float m_FOVLerp = 0.0f;
    private float m_FadeVal = 0.0f;
    private bool m_OverrideFade;

    private Vector3 m_TargetPoint;

    private Projector m_Projector;
    private Material m_Material;

	// Use this for initialization
	void Awake ()
    {
        m_Projector = GetComponent<Projector>();
        // Uses a copy of the material so SetColour tints only this ping and not others sharing the
        // asset.
        m_Material = new Material(m_Projector.material);
        m_Projector.material = m_Material;
        m_FOVLerp = 1.0f;
        m_FadeVal = 0.0f;
    }

    public void SetFadeOverride()
    {
        m_OverrideFade = true;
    }

    public void SetTargetPoint(Vector3 TargetPoint, bool ShowNow, bool RestartFade = true)
    {
        m_TargetPoint = TargetPoint;

        if (ShowNow) // show ping
        {
            if (RestartFade)
            {
                m_FOVLerp = 0.0f;
                m_FadeVal = 1.0f;
            }

            gameObject.SetActive(true);
        }
        else
        {
            m_FadeVal = 0.0f;
            gameObject.SetActive(false);
        }

        // A new target always cancels an earlier fade override, so a fresh ping stays visible
        // until SetFadeOverride is called again.
        m_OverrideFade = false;
    }

    void LateUpdate ()
    {
        transform.Rotate(Vector3.up, 1.0f);

        // At full fade the projector sits 1 unit above the target. As the fade falls, it rises by
        // up to farClipPlane, pulling the projection away.
        transform.position = (m_TargetPoint + Vector3.up * (1.0f + m_Projector.farClipPlane * (1.0f - m_FadeVal)));

        if (m_OverrideFade)
        {
            m_FadeVal = Mathf.Lerp(m_FadeVal, 0.0f, FloatExt.FrameCompensatedInterpRate(m_FadeLerpRate));
        }

        // Mathf.Lerp clamps t to [0, 1]. With the FOV lerp at 0.9 and the fade at 0.5, t = 0.4.
        m_Projector.fieldOfView = Mathf.Lerp(m_InitialFOV, m_EndFOV, m_FOVLerp - (1.0f - m_FadeVal));
        m_FOVLerp = Mathf.Lerp(m_FOVLerp, 1.0f, FloatExt.FrameCompensatedInterpRate(m_FOVLerpRate));

        if (m_FadeVal <= 0.1f)
            gameObject.SetActive(false);
    }

    public void SetColour(Color Colour)
    {
        m_Material.color = Colour;
    }
}
