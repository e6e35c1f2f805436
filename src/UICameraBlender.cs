/*
 * Moves one camera transform between preset poses. SetCamera takes the current pose as source and
 * a preset as destination, and UpdateCamera adds frame time and smoothsteps between them.
 * SnapToCamera makes one UpdateCamera land directly, while BlendToCamera starts a coroutine that
 * calls UpdateCamera every frame until it reports finished.
 */
using UnityEngine;
using System.Collections;

public class UICameraBlender : MonoBehaviour
{
    public Transform m_MainCamera;
    public Transform[] m_CameraPositions;

    Vector3 m_CamPosSource = Vector3.zero;
    Vector3 m_CamPosDest = Vector3.zero;
    Quaternion m_CamRotSource = Quaternion.identity;
    Quaternion m_CamRotDest = Quaternion.identity;
    /// <summary>
    /// Starts equal to the duration, so the idle state counts as finished.
    /// </summary>
    float m_CamTime = 1.0f;
    float m_Duration = 1.0f;

    public void SnapToCamera(int index)
    {
        SetCamera(index);
        m_Duration = 1.0f;
        // Time reaches the duration, so the single UpdateCamera clamps to 1 and places the camera
        // on the preset.
        m_CamTime = 1.0f;
        UpdateCamera();
    }

    public void BlendToCamera(int index, float time)
    {
        SetCamera(index);
        // The blend starts from wherever the camera is now, even partway through an earlier blend.
        m_CamTime = 0.0f;
        m_Duration = time;
        StartCoroutine(_Blend());
    }

    IEnumerator _Blend()
    {
        while (true)
        {
            bool finished = UpdateCamera();
            if (finished)
                break;
            yield return null;
        }
    }

    public void SetCamera(int index)
    {
        // Handle moving camera's position and rotation
        if (m_MainCamera != null)
        {
            m_CamPosSource = m_MainCamera.position;
            m_CamRotSource = m_MainCamera.rotation;
            m_CamPosDest = m_CameraPositions[index].position;
            m_CamRotDest = m_CameraPositions[index].rotation;
        }
    }

    public bool UpdateCamera()
    {
        // Handle moving camera's position and rotation
        if (m_MainCamera != null)
        {
            bool finished = false;
            m_CamTime += Time.deltaTime;

            if (m_CamTime >= m_Duration)
            {
                m_CamTime = m_Duration;
                finished = true;
            }

            // Example: 0.5 s into a 2 s blend gives 0.25, which smoothsteps to 0.15625.
            float val = UIHelpers.Remap(m_CamTime, 0, m_Duration, 0, 1);

            val = Mathf.Clamp01(val);

            val = Mathf.SmoothStep(0, 1, val);

            m_MainCamera.position = Vector3.Lerp(m_CamPosSource, m_CamPosDest, val);
            m_MainCamera.rotation = Quaternion.Lerp(m_CamRotSource, m_CamRotDest, val);

            return finished;
        }

        // With no camera assigned it reports finished, so the coroutine ends at once.
        return true;
    }
}
