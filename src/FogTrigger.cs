/*
 * Defines a spherical fog zone that hands itself to GameCoreClient.EffectsManager. A trigger with
 * m_SetAsDefaultValues gives itself to the manager as the default fog and far clip, then
 * deactivates its GameObject. Any other trigger sizes a single trigger sphere collider to
 * m_OuterRadius. It registers with the manager when something enters, and deregisters on exit or
 * when disabled. Influence is a plain field with no logic here.
 */
using UnityEngine;
using Framework;

public class FogTrigger : MonoBehaviour
{
    public bool m_SetAsDefaultValues = false;
    public Color m_Colour;
    public float m_Start = 5.0f;
    public float m_End = 59.0f;
    public float m_FarClip = 60.0f;
    public float m_InnerRadius = 5.0f;
    public float m_OuterRadius = 20.0f;

    private float m_Influence = 0;

    public float Influence
    {
        get { return m_Influence; }
        set { m_Influence = value; }
    }

    void Awake()
    {
        if (m_SetAsDefaultValues)
        {
            // Default-value triggers never get a collider, so they never register as a zone.
            GameCoreClient.EffectsManager.SetDefaultFogAndFarClip(this);

            gameObject.SetActive(false);
        }
        else
        {
            SphereCollider[] sphereColliders = GetComponents<SphereCollider>();

            if (sphereColliders.Length > 1)
            {
                for (int u = 1; u < sphereColliders.Length; u++)
                {
                    DestroyImmediate(sphereColliders[u]);
                }

                Debug.LogError("Fog trigger " + gameObject.name + " has more than 1 sphere collider. Run: 'Tools -> Environment -> Fix Excess Fog And Camera Trigger Colliders'");
            }

            // Same collider rules as CameraTrigger: the first SphereCollider is kept, extras are
            // destroyed with an error log, and one is added when none exist.
            SphereCollider coll = (sphereColliders.Length == 0 ? gameObject.AddComponent<SphereCollider>() : sphereColliders[0]);

            coll.isTrigger = true;
            coll.radius = m_OuterRadius;
            coll.center = Vector3.zero;

            enabled = true;
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        GameCoreClient.EffectsManager.RegisterFogTrigger(this);
    }

    public void OnTriggerExit(Collider collider)
    {
        GameCoreClient.EffectsManager.DeregisterFogTrigger(this);
    }

    public void OnDisable()
    {
        // Unlike enter and exit, this path checks that EffectsManager exists before deregistering.
        if (GameCoreClient.EffectsManager != null)
        {
            GameCoreClient.EffectsManager.DeregisterFogTrigger(this);
        }
    }

    void OnDrawGizmos()
    {
        // The outer sphere is drawn at half alpha and the inner one opaque.
        Gizmos.color = m_Colour.WithA(0.5f);
        Gizmos.DrawWireSphere(transform.position, m_OuterRadius);

        Gizmos.color = m_Colour.WithA(1);
        Gizmos.DrawWireSphere(transform.position, m_InnerRadius);
    }
}
