/*
 * Plays the AudioSource on the m_sounds entry chosen by index, skipping a null array, an index at
 * or past the end, or an empty slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Framework;

public class UIPlaySound : MonoBehaviour {
	public GameObject[] m_sounds;

	public void PlaySound(int index) {
		if(m_sounds != null && index < m_sounds.Length && m_sounds[index] != null) {
			m_sounds[index].GetComponent<AudioSource>().Play();
		}
	}
}
