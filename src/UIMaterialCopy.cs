/*
 * On Awake, creates m_NumberOfCopies separate copies each of a normal and a grey material and
 * publishes them through static arrays that any code can read. The arrays are cleared when this
 * object is destroyed.
 */
using UnityEngine;

public class UIMaterialCopy : MonoBehaviour
{
    public Material m_Material;
    public Material m_MaterialGrey;
    public int m_NumberOfCopies = 1;

    /// <summary>
    /// Awake on a later instance replaces these arrays.
    /// </summary>
    public static Material[] m_MatCopy = null;
    public static Material[] m_MatCopyGrey = null;

    public void Awake()
    {
        m_MatCopy = new Material[m_NumberOfCopies];
        m_MatCopyGrey = new Material[m_NumberOfCopies];
        for (int i = 0; i < m_NumberOfCopies; ++i)
        {
            m_MatCopy[i] = new Material(m_Material);
            m_MatCopyGrey[i] = new Material(m_MaterialGrey);
        }
    }

    public void OnDestroy()
    {
        m_MatCopy = null;
        m_MatCopyGrey = null;
    }
}
