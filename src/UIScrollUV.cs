/*
 * Scrolls a RawImage's texture every frame by shifting its uvRect at m_Direction units per second.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Framework;

public class UIScrollUV : MonoBehaviour {
	public Vector2		m_Direction = Vector2.zero;
	RawImage m_graphic;
	// Use this for initialization
	void Start() {
		m_graphic = GetComponent<RawImage>();
	}
	
	// Update is called once per frame
	void Update() {
		float deltaTime = Time.deltaTime;
		Rect uv = m_graphic.uvRect;
		// uvRect is a struct, so the changed copy must be assigned back for the image to update.
		uv.x += (m_Direction.x * deltaTime);
        uv.y += (m_Direction.y * deltaTime);
        m_graphic.uvRect = uv;
	}
}
