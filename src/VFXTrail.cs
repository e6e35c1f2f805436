using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weapon swing trail on a weapon model. While active, the position of m_Tip is sampled every frame
/// into a world-space line tinted with the colour given to Activate; each sample lives m_Lifetime
/// seconds, so after Deactivate the trail shrinks away and its line goes back to a pool shared by
/// all trails.
/// </summary>
public class VFXTrail : MonoBehaviour
{
    public Transform    m_Tip;
    public float        m_Lifetime      = 0.15f;
    public float        m_Width         = 0.2f;
    public Material     m_Material;

    // Lines are parented to the instanced object root, so they go with the scene; ResetPools forgets them.
    private static Stack<LineRenderer> s_LinePool = new Stack<LineRenderer>();

    private LineRenderer    m_Line;
    private bool            m_Active;
    private List<Vector3>   m_Points    = new List<Vector3>();
    private List<float>     m_Times     = new List<float>();

    public static void ResetPools()
    {
        s_LinePool.Clear();
    }

    public void Activate(Color TrailColor)
    {
        if (m_Line == null)
        {
            m_Line = (s_LinePool.Count > 0) ? s_LinePool.Pop() : CreateLine();
            m_Line.gameObject.SetActive(true);
            m_Points.Clear();
            m_Times.Clear();
        }

        m_Line.sharedMaterial = m_Material;
        m_Line.widthMultiplier = m_Width;

        // The oldest end of the trail is transparent, the newest end has the full colour.
        Gradient _Gradient = new Gradient();
        _Gradient.SetKeys(new GradientColorKey[] { new GradientColorKey(TrailColor, 0.0f), new GradientColorKey(TrailColor, 1.0f) },
                          new GradientAlphaKey[] { new GradientAlphaKey(0.0f, 0.0f), new GradientAlphaKey(TrailColor.a, 1.0f) });
        m_Line.colorGradient = _Gradient;

        m_Active = true;
    }

    public void Deactivate()
    {
        m_Active = false;
    }

    void LateUpdate()
    {
        if (m_Line == null)
        {
            return;
        }

        float Now = Time.time;

        if (m_Active)
        {
            m_Points.Add((m_Tip != null ? m_Tip : transform).position);
            m_Times.Add(Now);
        }

        int Expired = 0;
        while (Expired < m_Times.Count && Now - m_Times[Expired] > m_Lifetime)
        {
            ++Expired;
        }
        m_Points.RemoveRange(0, Expired);
        m_Times.RemoveRange(0, Expired);

        if (!m_Active && m_Points.Count == 0)
        {
            ReleaseLine();
            return;
        }

        m_Line.numPositions = m_Points.Count;
        m_Line.SetPositions(m_Points.ToArray());
    }

    void OnDisable()
    {
        m_Active = false;
        ReleaseLine();
    }

    private LineRenderer CreateLine()
    {
        GameObject _Object = new GameObject("VFXTrail Line");
        _Object.transform.SetParent(GameCoreClient.InstancedObjectRoot, false);
        return _Object.AddComponent<LineRenderer>();
    }

    private void ReleaseLine()
    {
        m_Points.Clear();
        m_Times.Clear();

        if (m_Line != null)
        {
            m_Line.numPositions = 0;
            m_Line.gameObject.SetActive(false);
            s_LinePool.Push(m_Line);
        }
        m_Line = null;
    }
}
