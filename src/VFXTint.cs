/*
 * Recolours a hit effect made of five particle systems. SetTint selects a colour set by index, and
 * OnEnable starts on set 1.
 */
using UnityEngine;

public class VFXTint : MonoBehaviour
{
    public ParticleSystem[] m_ParticleSystems;

    [System.Serializable]
    public class TintData
    {
        public Color m_col1;
        public Color m_col2;
        public Color m_col3;
        public Color m_col4;
        public Color m_col5;
        public Color m_col6;
        public Color m_col7;
    }

    public TintData[] m_TintData;

    public void OnEnable()
    {
        SetTint(1);
    }

    public void SetTint(int index)
    {
        // Setting properties on the MainModule copy changes the live particle system. Systems 0
        // and 1 get a random colour between two colours; systems 2 to 4 get a single colour.
        ParticleSystem.MainModule PSmain;
        PSmain = m_ParticleSystems[0].main;
        PSmain.startColor = new ParticleSystem.MinMaxGradient(m_TintData[index].m_col1, m_TintData[index].m_col2);
        PSmain = m_ParticleSystems[1].main;
        PSmain.startColor = new ParticleSystem.MinMaxGradient(m_TintData[index].m_col3, m_TintData[index].m_col4);
        PSmain = m_ParticleSystems[2].main;
        PSmain.startColor = m_TintData[index].m_col5;
        PSmain = m_ParticleSystems[3].main;
        PSmain.startColor = m_TintData[index].m_col6;
        PSmain = m_ParticleSystems[4].main;
        PSmain.startColor = m_TintData[index].m_col7;
    }


}
