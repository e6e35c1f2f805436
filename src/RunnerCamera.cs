/*
 * Moves the player and the camera together sideways across four fixed lanes. The camera keeps
 * looking at the player every LateUpdate. GoLeft and GoRight step one lane and blend there over
 * 0.25 s with a coroutine that calls UpdateCamera each frame until it reports done. SetSpline
 * shows one spline and makes the follower use it.
 */
using UnityEngine;
using System.Collections;

public class RunnerCamera : MonoBehaviour
{
    public Transform m_Player;
	public MeshSpline[] m_splines;
	public SplineFollow m_SplineFollow;

    /// <summary>
    /// Lane x positions indexed 0 to 3; GoLeft and GoRight keep m_curindex inside this range, and
    /// OnEnable snaps to lane 2 (x = -112).
    /// </summary>
    float[] positions = new float[] { -172, -140, -112, -80 };

    public float SourceX = -112;
    public float DestX = 112;

    float m_CamTime = 1;
    float m_Duration = 1;

    int m_curindex = 2;

	/// <summary>
	/// Shows only the spline at index, hides the rest and hands it to the follower; index must be a
	/// valid array index.
	/// </summary>
	public void SetSpline(int index)
	{
		for (int i = 0; i < m_splines.Length; ++i )
		{
			UIHelpers.ShowGameObject (m_splines [i].gameObject, index == i);
		}

		m_SplineFollow.m_spline = m_splines [index];

	}

    void LateUpdate()
    {  
        transform.LookAt(m_Player);
    }

    public void OnEnable()
    {
        // Uses a screen scale of 2/3 when no "screenScale" preference has been saved.
        GraphicsUtil.ScreenScale = PlayerPrefs.GetFloat("screenScale", 2f/3f);
        SetPos(2);
        m_CamTime = 1;
    }

    public void GoLeft()
    {
        if (m_curindex > 0)
        {
            --m_curindex;
            BlendPosition(m_curindex);
        }
    }

    public void GoRight()
    {
        if (m_curindex < 3)
        {
            ++m_curindex;
            BlendPosition(m_curindex);
        }
    }

    public void SetPos(int index)
    {
        SetPosX(positions[index]);
        m_curindex = index;
    }

    /// <summary>
    /// The blend starts from the player's current x, so a new move begun mid-blend starts from
    /// wherever the player is.
    /// </summary>
    public void BlendPosition(int index)
    {
        float Duration = 0.25f;

        SourceX = m_Player.localPosition.x;
        DestX = positions[index];
        m_CamTime = 0;
        m_Duration = Duration;

        StartCoroutine(_Blend());
    }

    IEnumerator _Blend()
    {
        while (true)
        {
            if (UpdateCamera() == true)
            {
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Example: 0.125 s into a 0.25 s blend remaps to 0.5, and SmoothStep keeps that at 0.5, so x
    /// is halfway. Time is clamped to the duration, and the method returns true on the frame it is
    /// reached.
    /// </summary>
    public bool UpdateCamera()
    {
        bool IsDone = false;

        m_CamTime += Time.deltaTime;
        if (m_CamTime >= m_Duration)
        {
            m_CamTime = m_Duration;
            IsDone = true;
        }

        float Speed = UIHelpers.Remap(m_CamTime, 0, m_Duration, 0, 1);
        Speed = Mathf.Clamp01(Speed);

        Speed = Mathf.SmoothStep(0, 1, Speed);
        float NewSource = Mathf.Lerp(SourceX, DestX, Speed);

        SetPosX(NewSource);

        return IsDone;
    }

    /// <summary>
    /// Player and camera always share the same local x; their y and z are left as they are.
    /// </summary>
    public void SetPosX(float x)
    {
        Vector3 pos = m_Player.localPosition;

        pos.x = x;
        m_Player.localPosition = pos;

        pos = transform.localPosition;
        pos.x = x;
        transform.localPosition = pos;
    }

}
