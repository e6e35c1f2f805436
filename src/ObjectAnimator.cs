using System.Collections;
using UnityEngine;

/// <summary>
/// This script swaps between frames of an animation, using random frame seeding and framerate control. 
/// </summary>

public class ObjectAnimator : MonoBehaviour
{
    public GameObject[] m_Frames;

    public int m_FPS;

    private int m_CurrentFrame;
    private int m_NumFrames;

    void OnEnable()
    {
        m_NumFrames = m_Frames.Length;
        // Whichever frame is picked here is the one left visible, since every frame is hidden
        // first and then only this one is enabled.
        m_CurrentFrame = RandomNumber.Range(0, m_NumFrames - 1);

        for (int i = 0; i < m_NumFrames; i++)
        {
            m_Frames[i].SetActive(false);
        }
        SetFrame(m_CurrentFrame);
        StartCoroutine(Animate());
    }

    void OnDisable()
    {
        // Stops the frame loop so that a later OnEnable does not run a second Animate alongside
        // the first.
        StopAllCoroutines();
    }

    //Swap between each frame at the provided framerate.
    IEnumerator Animate()
    {
        // Exactly one frame is active at a time: the current one is hidden before the next is
        // shown, and the index wraps to 0 after the last.
        while (true)
        {
            yield return new WaitForSeconds(1f / m_FPS);
            SetFrame(m_CurrentFrame, false);

            if (++m_CurrentFrame >= m_NumFrames)
            {
                m_CurrentFrame = 0;
            }

            SetFrame(m_CurrentFrame, true);
        }
    }

    void SetFrame(int Frame, bool Enable = true)
    {
        m_Frames[Frame].SetActive(Enable);
    }
}
