using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A sprite drawn along a spline as a bar of the given thickness; windowX and fillAmount set how much
/// of it shows.
/// </summary>
public class UISplineSprite : MaskableGraphic
{
    [SerializeField] Sprite m_Sprite;
    [SerializeField] float m_WindowX = 1f;
    [SerializeField] float m_FillAmount = 1f;
    [SerializeField] float m_Thickness = 16f;
    [SerializeField] float m_AngleOffset;
    [SerializeField] bool m_DisableRender;

    public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }
    public float windowX { get { return m_WindowX; } set { m_WindowX = value; SetVerticesDirty(); } }
    public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
    public float thickness { get { return m_Thickness; } set { m_Thickness = value; SetVerticesDirty(); } }
    public float AngleOffset { get { return m_AngleOffset; } set { m_AngleOffset = value; SetVerticesDirty(); } }
    public bool disableRender { get { return m_DisableRender; } set { m_DisableRender = value; SetVerticesDirty(); } }
}
