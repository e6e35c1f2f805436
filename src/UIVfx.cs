/*
 * Keeps pools of pre-instantiated HUD effect objects for health, mana and XP, and switches on
 * groups of bar effect objects. Static wrappers forward each call to the instance stored in Awake.
 * OnEnable builds eight objects per pool under m_VFXRoot. DoHUDVFX then hands each request to the
 * first inactive object, so effects are recycled rather than created and destroyed. A pooled
 * object counts as free while it is inactive in the hierarchy.
 */
using UnityEngine;

public class UIVfx : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and not cleared here, so static calls reach the most recently awakened
    /// instance. Before any Awake, they do nothing.
    /// </summary>
    static UIVfx m_Instance = null;

    void Awake()
    {
        m_Instance = this;
    }

    public GameObject m_HealthVFXPrefab;
    public GameObject m_ManaVFXPrefab;
    public GameObject m_XPVFXPrefab;

    public GameObject m_VFXRoot; // this is a parent object that'll make management easier
    public RectTransform m_HealthAnchor;
    public RectTransform m_ManaAnchor;
    public RectTransform m_XPAnchor;

    public GameObject[] m_XPBarVfx;
    public GameObject[] m_HealthBarVfx;
    public GameObject[] m_ManaBarVfx;

    private UIHUDVFXEnable[] m_vfxObjectsHealth;
    private UIHUDVFXEnable[] m_vfxObjectsMana;
    private UIHUDVFXEnable[] m_vfxObjectsXP;

    /// <summary>
    /// Pool sizes: at most eight effects of one kind play at once, and further requests are
    /// dropped.
    /// </summary>
    private const int MaxHealthVFX = 8;
    private const int MaxManaVFX = 8;
    private const int MaxXPVFX = 8;

    /// <summary>
    /// Runs on every enable, so all three pools are rebuilt and the arrays are replaced each time.
    /// </summary>
    void OnEnable()
    {
        // Create the VFX that we'll use for the HUD, instead of constantly creating/destroying things
        CreateHUDVFX();
    }

    void CreateHUDVFX()
    {
        m_vfxObjectsHealth = CreateVFXObjects(m_HealthVFXPrefab, m_HealthAnchor, MaxHealthVFX, "HealthVFX");
        m_vfxObjectsMana = CreateVFXObjects(m_ManaVFXPrefab, m_ManaAnchor, MaxManaVFX, "ManaVFX");
        m_vfxObjectsXP = CreateVFXObjects(m_XPVFXPrefab, m_XPAnchor, MaxXPVFX, "XPVFX");
    }

    /// <summary>
    /// The prefab must carry UIHUDVFXEnable, and each copy is initialised before it is stored.
    /// Names get an index suffix, such as HealthVFX0 to HealthVFX7.
    /// </summary>
    UIHUDVFXEnable[] CreateVFXObjects(GameObject prefab, RectTransform anchor, int count, string name)
    {
        UIHUDVFXEnable[] array = new UIHUDVFXEnable[count];
        for (int i = 0; i < count; i++)
        {
            GameObject go = (GameObject)Instantiate(prefab);
            go.transform.SetParent(m_VFXRoot.transform);
            // SetParent keeps world transforms by default, so the local scale is reset to stop the
            // root's scale from distorting each copy.
            go.transform.localScale = Vector3.one;
            go.name = name + i;
            UIHUDVFXEnable uhv = go.GetComponent<UIHUDVFXEnable>();
            uhv.InitVFX();
            array[i] = uhv;
        }
        return array;
    }

    /// <summary>
    /// Linear scan. The first inactive object receives the effect. If all are active, the request
    /// is silently dropped.
    /// </summary>
    public void DoHUDVFX(UIHUDVFXEnable[] fxarray, Vector3 worldpos, RectTransform anchor)
    {
        for (int i = 0; i < fxarray.Length; i++)
        {
            if (fxarray[i].gameObject.activeInHierarchy == false)
            {
                fxarray[i].EnableVFX(worldpos, anchor);
                return;
            }
        }
    }

    public void DoHUDHealthVFX(Vector3 worldpos)
    {
        DoHUDVFX(m_vfxObjectsHealth, worldpos, m_HealthAnchor);
    }

    public void DoHUDManaVFX(Vector3 worldpos)
    {
        DoHUDVFX(m_vfxObjectsMana, worldpos, m_ManaAnchor);
    }

    public void DoHUDXPVFX(Vector3 worldpos)
    {
        DoHUDVFX(m_vfxObjectsXP, worldpos, m_XPAnchor);
    }

    /// <summary>
    /// Only switches the bar effects on; nothing here hides them again.
    /// </summary>
    public void DoHealthbarVFX()
    {
        for (int i = 0; i < m_HealthBarVfx.Length; i++)
        {
            UIHelpers.ShowGameObject(m_HealthBarVfx[i], true);
        }
    }

    public void DoManabarVFX()
    {
        for (int i = 0; i < m_ManaBarVfx.Length; i++)
        {
            UIHelpers.ShowGameObject(m_ManaBarVfx[i], true);
        }
    }

    public void DoXPbarVFX()
    {
        for (int i = 0; i < m_XPBarVfx.Length; i++)
        {
            UIHelpers.ShowGameObject(m_XPBarVfx[i], true);
        }
    }

    /// <summary>
    /// Static entry points do nothing when no instance has awakened.
    /// </summary>
    public static void _DoHUDHealthVFX(Vector3 pos)
    {
        if(m_Instance != null)
        {
            m_Instance.DoHUDHealthVFX(pos);
        }
    }
    
    public static void _DoHUDManaVFX(Vector3 pos)
    {
        if (m_Instance != null)
        {
            m_Instance.DoHUDManaVFX(pos);
        }
    }
    
    public static void _DoHUDXPVFX(Vector3 pos)
    {
        if (m_Instance != null)
        {
            m_Instance.DoHUDXPVFX(pos);
        }
    }

    public static void _DoHealthbarVFX()
    {
        if (m_Instance != null)
        {
            m_Instance.DoHealthbarVFX();
        }
    }

    public static void _DoManabarVFX()
    {
        if (m_Instance != null)
        {
            m_Instance.DoManabarVFX();
        }
    }

    public static void _DoXPbarVFX()
    {
        if (m_Instance != null)
        {
            m_Instance.DoXPbarVFX();
        }
    }
}
