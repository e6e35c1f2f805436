/*
 * Places a screen-space reticle over a world position and blends its position, scale and colour
 * toward a targeted or untargeted look. Awake caches the Canvas and RectTransform on the same
 * object, and Initialise must then set the camera. SetPositionAndBlend is then called repeatedly,
 * moving the reticle partway on each call.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlightMiniGameReticleHandler : MonoBehaviour
{
    RectTransform m_CanvasRect;
    Canvas m_Canvas;
    public AnimationCurve m_BlendCurve;
    public Image m_ReticleImage;
    public RectTransform m_ReticleTransform;
    public Color m_TargetedColour = Color.green;
    public float m_TargetedScale = 1f;
    public Color m_UntargetedColour = Color.white;
    public float m_UntargetedScale = 2f;

    void Awake()
    {
        m_Canvas = GetComponent<Canvas>();
        m_CanvasRect = GetComponent<RectTransform>();
    }

    public void Initialise(Camera _Camera, float Distance)
    {
        m_Canvas.worldCamera = _Camera;
        m_Canvas.planeDistance = Distance;
    }

    public void SetPositionAndBlend(Vector3 Position, float BlendValue, bool HasTarget)
    {
        // Each call covers only the curved fraction of the distance from the current state: a
        // curved blend of 0.2 closes a fifth of the gap, so repeated calls converge on the target.
        float CurvedBlend = m_BlendCurve.Evaluate(BlendValue);
        Vector2 TargetPos = WorldPosToCanvasPos(Position, m_CanvasRect);

        m_ReticleTransform.anchoredPosition = Vector2.Lerp(m_ReticleTransform.anchoredPosition, TargetPos, CurvedBlend);

        if(HasTarget)
        {
            m_ReticleTransform.localScale = Vector3.Lerp(m_ReticleTransform.localScale, Vector3.one * m_TargetedScale, CurvedBlend);
            m_ReticleImage.color = Color.Lerp(m_ReticleImage.color, m_TargetedColour, CurvedBlend);
        }
        else
        {
            m_ReticleTransform.localScale = Vector3.Lerp(m_ReticleTransform.localScale, Vector3.one * m_UntargetedScale, CurvedBlend);
            m_ReticleImage.color = Color.Lerp(m_ReticleImage.color, m_UntargetedColour, CurvedBlend);
        }
    }

    Vector2 WorldPosToCanvasPos(Vector3 worldpos, RectTransform canvasrect)
    {
        Vector2 pos;
        Vector3 vtp = m_Canvas.worldCamera.WorldToViewportPoint(worldpos);
        // Viewport coordinates run 0–1 from the bottom-left, and subtracting half the canvas size
        // centres them: x 0.75 on a 1920-wide canvas gives 1440−960=480.
        pos.x = (vtp.x * canvasrect.sizeDelta.x) - canvasrect.sizeDelta.x * 0.5f;
        pos.y = (vtp.y * canvasrect.sizeDelta.y) - canvasrect.sizeDelta.y * 0.5f;
        return pos;
    }
}
