/*
 * Mirrors a set of tutorial objects by negating each one's x scale, but only when the requested
 * side differs from the stored flag, so repeated calls change nothing.
 */
using UnityEngine;

public class UIFlipTutorials : MonoBehaviour {

    public GameObject[] m_ObjectToFlip;

    public bool flipped;

	void Start () {
	
	}

    public void FlipTutorials(bool side)
    {
        if(side == flipped)
        {
            return;
        }

        flipped = side;

        for(int i = 0; i < m_ObjectToFlip.Length; ++i)
        {
            if (m_ObjectToFlip[i] != null)
            {
                Vector3 _Scale = m_ObjectToFlip[i].transform.localScale;
                _Scale.x *= -1.0f;
                m_ObjectToFlip[i].transform.localScale = _Scale;
            }
        }

    }
}
