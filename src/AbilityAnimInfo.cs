/*
 * Holds the animation index, state name and parameter name used to play an ability animation.
 */
using UnityEngine;

public class AbilityAnimInfo
{
    public AbilityAnimInfo(int AnimIndex, string AnimState, string AnimParameter)
    {
        m_AnimIndex = AnimIndex;
        m_AnimState = AnimState;
        m_AnimParameter = AnimParameter;
    }

    public int m_AnimIndex;
    public string m_AnimState;
    public string m_AnimParameter;
}
