/*
 * Camera helper that renders m_objects only for itself. Before culling it can snap to the
 * "T_SH_CameraJ" bone, turned 180° about Y with a 30° field of view, and it enables the renderers.
 * Before rendering it swaps in flat 0.75 grey ambient at intensity 1, and after rendering it
 * restores the ambient and disables the renderers again. In render-once mode it also clears the
 * target texture, destroys its parent and calls the callback with true.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class UICharacterCamera : MonoBehaviour
{
	public Renderer[] m_objects = null;
	private Color m_oldcol;
	private float m_oldintensiity;
    public bool m_bUseCameraBone;
    public bool m_bRenderonce;

    // we need to know when we're done rendering so we can cleanup
    private Action<bool> m_RendereredCallback;

    private Transform m_CameraBone;

    public void CacheCameraBone()
    {
        if (m_bUseCameraBone)
        {
            // The bone is looked up on this camera's parent object.
            GameObject mannequin = this.gameObject.transform.parent.gameObject;
            GameObject cameratag = mannequin.FindChildGameObjectByName("T_SH_CameraJ", true);
            if (cameratag != null)
            {
                m_CameraBone = cameratag.transform;
            }
        }
    }

    public void UseCameraBone()
    {
        if (m_bUseCameraBone)
        {
            if (m_CameraBone == null)
            {
                CacheCameraBone();
            }

            this.gameObject.transform.position = m_CameraBone.transform.position;
            this.gameObject.transform.rotation = m_CameraBone.transform.rotation * Quaternion.Euler(0, 180, 0);

            Camera cam = GetComponent<Camera>();
            cam.fieldOfView = 30.0f;
        }
    }

    void OnPreCull()
    {
        UseCameraBone();
        EnableObjects(true);
    }

    void OnPreRender()
    {
		// Saved so OnPostRender can restore the scene's ambient light.
		m_oldcol = RenderSettings.ambientLight;
		m_oldintensiity = RenderSettings.ambientIntensity;

		Color col;
		col.r = 0.75f;
		col.g = 0.75f;
		col.b = 0.75f;
		col.a = 1.0f;
		RenderSettings.ambientLight = col;
		RenderSettings.ambientIntensity = 1;
    }

    public void OnPostRender()
    {
        EnableObjects(false);
		RenderSettings.ambientLight = m_oldcol;
		RenderSettings.ambientIntensity = m_oldintensiity;
        if (m_bRenderonce)
        {
            GetComponent<Camera>().targetTexture = null;
            // Unity defers Destroy to the end of the frame, so the callback below still runs.
            Destroy(transform.parent.gameObject);

            if (m_RendereredCallback != null)
            {
                m_RendereredCallback(true);
            }
        }
    }

	public void EnableObjects(bool bFlag)
	{
		if (m_objects != null) {
			for (int i = 0; i < m_objects.Length; i++) {
				m_objects[i].enabled = bFlag;
			}
		}
	}

    public void SetRenderedCallback(Action<bool> callback)
    {
        m_RendereredCallback = callback;
    }
}
