/*
 * Shows or hides one effect object from an inspector-set list by index. A null list or an index at
 * or past the end is ignored.
 */
using UnityEngine;

public class VFXEnabler : MonoBehaviour
{
    public GameObject[] m_VFX;

    public void EnableVFX(int index)
    {
        if(m_VFX != null)
        {
            if(index < m_VFX.Length)
            {
                UIHelpers.ShowGameObject(m_VFX[index], true);
            }
        }
    }

    public void DisableVFX(int index)
    {
        if (m_VFX != null)
        {
            if (index < m_VFX.Length)
            {
                UIHelpers.ShowGameObject(m_VFX[index], false);
            }
        }
    }
}
