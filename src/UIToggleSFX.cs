/*
 * Plays m_Audio on request, but only while this object is active in the hierarchy.
 */
using UnityEngine;

public class UIToggleSFX : MonoBehaviour {

    public AudioSource m_Audio;

    public void PlayButtonSound()
    {
        if( this.gameObject.activeInHierarchy)
            m_Audio.Play();
    }
}
