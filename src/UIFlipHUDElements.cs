/*
 * Mirrors parts of a HUD horizontally depending on whether this object currently sits under the
 * normal or the flipped parent object, checked at its direct parent or grandparent as set by
 * m_Relationship. FlipElements picks one of two presets (x scale sign, pivot x, text alignment,
 * spline angle offset, spline start and end) and writes them onto the name text, XP text, XP bar,
 * buff grid and the two XP bar effects, then applies the x scale to the other objects. Start
 * caches the needed components and runs it once; calling FlipElements again after reparenting
 * reapplies the matching preset.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFlipHUDElements : MonoBehaviour {

    public enum Relationship
    {
        Parent,
        Grandparent
    }

    public GameObject m_NormalParentObject;
    public GameObject m_FlippedParentObject;

    [Header("Health Bar Objects")]
    public bool m_FlipHealthBar = false;
    public GameObject m_NameTextObject;
    public GameObject m_XPTextObject;
    public GameObject m_XPBarObject;
    public GameObject m_BuffsGridObject;
    public UIFXSprite m_XPBarEffect;
    public UIFXSprite m_XPBarDust;

    [Header("All Other Objects")]
    public bool m_FlipOtherObjects = false;
    public GameObject[] m_OtherObjects;

    [Header("Relationship")]
    public Relationship m_Relationship = Relationship.Parent;

    private Text m_NameText;
    private RectTransform m_NameRect;
    private HorizontalLayoutGroup m_BuffsLayout;
    private UISplineSprite m_XPBarSpline;

    /// <summary>
    /// Resolved afresh on every FlipElements call and compared by reference with the two configured
    /// parent objects.
    /// </summary>
    private GameObject m_CurrentParent;

    /// <summary>
    /// Preset values filled by FlipElements; if the resolved parent matches neither configured
    /// object they keep what the previous call set, or their field defaults on the first call.
    /// </summary>
    private int m_Scale;
    private int m_Pivot = 0;
    private TextAnchor m_Alignment;
    private int m_AngleOffset;
    private float m_SplineStart;
    private float m_SplineEnd;
	
	void Start() {

        // Components are cached only under this flag because FlipElements reads them only inside
        // the same flag check.
        if(m_FlipHealthBar)
        {
            if(m_NameTextObject != null)
            {
                m_NameText = m_NameTextObject.GetComponent<Text>();
                m_NameRect = m_NameTextObject.GetComponent<RectTransform>();
            }
            if(m_BuffsGridObject != null)
            {
                m_BuffsLayout = m_BuffsGridObject.GetComponent<HorizontalLayoutGroup>();
            }
            if(m_XPBarObject != null)
            {
                m_XPBarSpline = m_XPBarObject.GetComponent<UISplineSprite>();
            }
        }
        FlipElements();
    }
	
	void Update() {
	
	}

    public void FlipElements()
    {
        if(m_Relationship == Relationship.Parent)
        {
            m_CurrentParent = this.gameObject.transform.parent.gameObject;
        }

        if(m_Relationship == Relationship.Grandparent)
        {
            // Goes two levels up, for setups where an extra container sits between this object and
            // the normal or flipped parent.
            m_CurrentParent = this.gameObject.transform.parent.parent.gameObject;
        }

        if(m_CurrentParent == m_NormalParentObject)
        {
            m_Scale = 1;
            m_Pivot = 0;
            m_Alignment = TextAnchor.MiddleLeft;
            m_AngleOffset = 329;
            m_SplineStart = 0.12f;
            m_SplineEnd = 0.72f;
        }

        if(m_CurrentParent == m_FlippedParentObject)
        {
            // The flipped preset mirrors the normal one: scale -1, pivot at the right edge and
            // right alignment, and the spline start and end exchange order (0.71 to 0.11 instead
            // of 0.12 to 0.72).
            m_Scale = -1;
            m_Pivot = 1;
            m_Alignment = TextAnchor.MiddleRight;
            m_AngleOffset = 64;
            m_SplineStart = 0.71f;
            m_SplineEnd = 0.11f;
        }

        if(m_FlipHealthBar)
        {
            if (m_NameTextObject != null)
            {
                // Only the x component is replaced, so any y and z scale set in the scene
                // survives; pivot x 0 or 1 anchors the name at its left or right edge to match the
                // alignment.
                m_NameTextObject.transform.localScale = new Vector3(m_Scale, m_NameTextObject.transform.localScale.y, m_NameTextObject.transform.localScale.z);
                m_NameRect.pivot = new Vector2(m_Pivot, m_NameRect.pivot.y);
                m_NameText.alignment = m_Alignment;
            }

            if(m_XPTextObject != null)
            {
                m_XPTextObject.transform.localScale = new Vector3(m_Scale, m_XPTextObject.transform.localScale.y, m_XPTextObject.transform.localScale.z);
            }

            if(m_XPBarObject != null)
            {
                m_XPBarObject.transform.localScale = new Vector3(m_Scale, m_XPBarObject.transform.localScale.y, m_XPBarObject.transform.localScale.z);
                // The spline and the layout below are only set when their host objects are
                // assigned, matching the null checks used when they were cached.
                m_XPBarSpline.AngleOffset = m_AngleOffset;
            }

            if(m_BuffsGridObject != null)
            {
                m_BuffsGridObject.transform.localScale = new Vector3(m_Scale, m_BuffsGridObject.transform.localScale.y, m_BuffsGridObject.transform.localScale.z);
                m_BuffsLayout.childAlignment = m_Alignment;
            }

            if(m_XPBarEffect != null)
            {
                m_XPBarEffect.splinestart = m_SplineStart;
                m_XPBarEffect.splineend = m_SplineEnd;
                // Called after both spline values are set so the particles start from the new
                // range.
                m_XPBarEffect.InitParticles();
            }

            if(m_XPBarDust != null)
            {
                m_XPBarDust.splinestart = m_SplineStart;
                m_XPBarDust.splineend = m_SplineEnd;
                m_XPBarDust.InitParticles();
            }
        }

        if(m_FlipOtherObjects)
        {
            // Null entries are skipped, but the array itself must be assigned whenever
            // m_FlipOtherObjects is on.
            for(int i = 0; i < m_OtherObjects.Length; ++i)
            {
                if(m_OtherObjects[i] != null)
                {
                    m_OtherObjects[i].transform.localScale = new Vector3(m_Scale, m_OtherObjects[i].transform.localScale.y, m_OtherObjects[i].transform.localScale.z);
                }
            }
        }
    }
}
