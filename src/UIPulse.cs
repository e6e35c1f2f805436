using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Framework;

public class UIPulse : MonoBehaviour {
	public Gradient m_ColourGradient = new Gradient();
	public float timemult = 1f;
	Graphic m_graphic;
	float m_time;
	// Use this for initialization
	void Start() {
		m_time = 0.0f;
		m_graphic = GetComponent<Graphic>();
	}
	
	// Update is called once per frame
	void Update() {
		// repeat pulse every timemult seconds
		m_time += Time.deltaTime;
		// The time wraps into [0, timemult) and is scaled to 0..1 along the gradient. With
		// timemult 2, after 2.5 s it samples 0.25.
		m_time = Mathf.Repeat(m_time, timemult);
		float fTime = UIHelpers.Remap(m_time, 0f, timemult, 0f, 1f); 
		m_graphic.color = m_ColourGradient.Evaluate(fTime);
	}
}
