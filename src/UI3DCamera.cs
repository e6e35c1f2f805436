using UnityEngine;

/// <summary>
/// Marks the camera that renders a 3D view shown in the UI.
/// </summary>
public class UI3DCamera : MonoBehaviour
{
    public Camera m_camera;
}
