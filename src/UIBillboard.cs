/*
 * Each LateUpdate turns this object to face the same way as m_Camera, or the main camera if none
 * is set, with the camera's up; OnEnable runs it once so it is aligned at once.
 */
using UnityEngine;

public class UIBillboard : MonoBehaviour
{
    public Camera m_Camera;

    void OnEnable()
    {
        LateUpdate();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        Camera cam = (m_Camera != null) ? m_Camera : Camera.main;
        if (cam != null)
        {
            // -Vector3.back is forward, so the object aligns with the camera's view direction
            // rather than pointing at the camera's position.
            transform.LookAt(transform.position + cam.transform.rotation * -Vector3.back, cam.transform.rotation * Vector3.up);
        }
    }
}
