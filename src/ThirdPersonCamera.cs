/*
 * Moves and aims the camera in LateUpdate to follow a target, using the mode in m_CameraType.
 * FixedRotation eases toward the target's position and rotation and only follows vertically when
 * the target leaves a dead band. It also adds scroll-wheel zoom along the base offset's direction
 * and an extra offset that it moves toward gradually. FreeRotation eases at a fixed rate and uses
 * only the look-at and base offsets, while Cutscene copies the pose of the child found by
 * EnterCutscene. Clearing m_Initialised through OnEnable or Initialise makes the next frame snap
 * to the target instead of easing.
 */
using UnityEngine;
using Framework;

public class ThirdPersonCamera : MonoBehaviour
{
    public enum CameraType
    {
        FixedRotation,
        FreeRotation,
        Cutscene
    }

    public CameraType m_CameraType = CameraType.FreeRotation;

    private GameObject m_TargetObject;
    public Vector3 m_LookAtOffset;
    public Vector3 m_BaseCameraOffset;
    public Vector3 m_DestinationCameraOffset;
    public Vector3 m_CurrentCameraOffset;
    [Range(1, 20)]
    public float m_CameraZoom;
    Vector3 m_CameraZoomVector;

    public float m_MaxYMovement = 0.4f;
    float m_CurrentYPos;
    float m_DestinationYPos;
    public float m_YMovementSmoothing = 1;
    public float m_OffsetSmoothing = 2;
    public float m_TargetSmoothing = 2;
    public float m_MaxOffsetDeltaMove = 5;

    CameraType m_PreCutsceneCameraType;
    public GameObject m_CutsceneTarget;

    Quaternion m_LastTargetRotation;
    Vector3 m_LastTargetPosition;

    bool m_Initialised = false;

    /// <summary>
    /// This is the only place that assigns the follow target, so both follow modes leave the
    /// transform alone until it has been called. It searches by name on every call and creates an
    /// empty object with that name if none exists.
    /// </summary>
    public GameObject TargetObject()
    {
        m_TargetObject = GameObject.Find( "Camera Target" );
        if (m_TargetObject == null)
        {
            m_TargetObject = new GameObject( "Camera Target" );
        }

        return m_TargetObject;
    }

	private void OnEnable()
	{
        m_Initialised = false;
    }

    public void Initialise()
	{
        m_Initialised = false;
    }

    private void Awake()
    {
        m_DestinationCameraOffset = m_CurrentCameraOffset = Vector3.zero;
    }

    /// <summary>
    /// The offset's direction becomes the axis along which m_CameraZoom pushes the camera in
    /// FixedRotation. Until this is called, or if the offset is zero, the zoom vector is zero and
    /// zooming has no effect.
    /// </summary>
    public void OverrideBaseOffset(Vector3 Offset)
    {
        m_BaseCameraOffset = Offset;
        m_CameraZoomVector = Offset.normalized;
    }

    public void LateUpdate()
    {
        // A positive scroll axis reduces zoom, moving the camera closer. Each frame the zoom
        // changes by twice the axis value and stays within the slider's 1 to 20 range.
        m_CameraZoom = Mathf.Clamp( m_CameraZoom - ( Input.GetAxis( "Mouse ScrollWheel" ) * 2 ), 1, 20 );
        
        switch ( m_CameraType )
        {
            case CameraType.FixedRotation:
                {
                    if ( !m_Initialised )
                    {
                        m_CurrentCameraOffset = m_DestinationCameraOffset;
                    }
                    else
                    {
                        Vector3 CamOffsetDiff = m_DestinationCameraOffset - m_CurrentCameraOffset;
                        // Gaps of 0.25 units or less are not closed, so the current offset can
                        // settle up to that distance from the destination.
                        if ( CamOffsetDiff.magnitude > 0.25f )
                        {
                            // The step is a frame-compensated fraction of the gap, capped at
                            // m_MaxOffsetDeltaMove per second. For example, with a cap of 5 at 60
                            // fps, a 10-unit gap moves at most about 0.083 units this frame.
                            float MoveAmount = CamOffsetDiff.magnitude * FloatExt.FrameCompensatedInterpRate( m_OffsetSmoothing );
                            float MaxMoveDelta = m_MaxOffsetDeltaMove * Time.deltaTime;
                            m_CurrentCameraOffset += CamOffsetDiff.normalized * ( MoveAmount > MaxMoveDelta ? MaxMoveDelta : MoveAmount );
                        }
                    }

                    if ( m_TargetObject != null )
                    {
                        if ( !m_Initialised )
                        {
                            m_LastTargetPosition = m_TargetObject.transform.position;
                            m_LastTargetRotation = m_TargetObject.transform.rotation;
                            m_CurrentYPos = m_DestinationYPos = m_TargetObject.transform.position.y;
                        }
                        else
                        {
                            // The Y destination moves only when the target leaves the band of plus
                            // or minus m_MaxYMovement, and then just far enough to put the target
                            // on the band's edge. For example, with 0.4, a target rising from
                            // destination 0 to 1.0 pulls the destination to 0.6.
                            float DistanceFromTarget = m_TargetObject.transform.position.y - m_DestinationYPos;
                            if ( DistanceFromTarget > m_MaxYMovement )
                                m_DestinationYPos = m_TargetObject.transform.position.y - m_MaxYMovement;
                            else if ( DistanceFromTarget < -m_MaxYMovement )
                                m_DestinationYPos = m_TargetObject.transform.position.y + m_MaxYMovement;

                            m_CurrentYPos = Mathf.Lerp( m_CurrentYPos, m_DestinationYPos, m_YMovementSmoothing.FrameCompensatedInterpRate() );
                            m_LastTargetPosition = Vector3.Lerp( m_LastTargetPosition, m_TargetObject.transform.position, m_TargetSmoothing.FrameCompensatedInterpRate() );
                            m_LastTargetRotation = Quaternion.Lerp( m_LastTargetRotation, m_TargetObject.transform.rotation, m_TargetSmoothing.FrameCompensatedInterpRate() );

                            // Overwriting the lerped height makes vertical motion follow the dead
                            // band rather than the target smoothing.
                            m_LastTargetPosition.y = m_CurrentYPos;
                        }

                        // The look-at, base and zoom offsets are rotated by the smoothed target
                        // rotation, but m_CurrentCameraOffset is added in world space. The look
                        // point leaves out the base and zoom terms.
                        transform.position = m_LastTargetPosition + ( m_LastTargetRotation * m_LookAtOffset ) + ( m_LastTargetRotation * m_BaseCameraOffset ) + ( m_LastTargetRotation * m_CameraZoomVector * m_CameraZoom ) + m_CurrentCameraOffset;
                        transform.LookAt( m_LastTargetPosition + ( m_LastTargetRotation * m_LookAtOffset ) + m_CurrentCameraOffset );
                    }
                }
                break;

            case CameraType.FreeRotation:
                {
                    if ( m_TargetObject != null )
                    {
                        if ( !m_Initialised )
                        {
                            m_LastTargetPosition = m_TargetObject.transform.position;
                            m_LastTargetRotation = m_TargetObject.transform.rotation;
                            m_Initialised = true;
                        }
                        else
                        {
                            // A fixed rate of 10 is used instead of m_TargetSmoothing, and neither
                            // the Y dead band nor zoom applies in this mode.
                            m_LastTargetPosition = Vector3.Lerp( m_LastTargetPosition, m_TargetObject.transform.position, 10.0f.FrameCompensatedInterpRate() );
                            m_LastTargetRotation = Quaternion.Lerp( m_LastTargetRotation, m_TargetObject.transform.rotation, 10.0f.FrameCompensatedInterpRate() );
                        }

                        transform.position = m_LastTargetPosition + ( m_LastTargetRotation * m_LookAtOffset ) + ( m_LastTargetRotation * m_BaseCameraOffset );
                        transform.LookAt( m_LastTargetPosition + ( m_LastTargetRotation * m_LookAtOffset ) );
                    }
                }
                break;

            case CameraType.Cutscene:
                {
                    // If no tagged child was found, the camera stays wherever it was.
                    if ( m_CutsceneTarget != null )
                    {
                        transform.position = m_CutsceneTarget.transform.position;
                        transform.rotation = m_CutsceneTarget.transform.rotation;
                    }
                }
                break;
        }

        // This is set after every mode, including Cutscene. As a result, the first follow frame
        // after a cutscene eases from the last-target values stored before it rather than
        // snapping.
        m_Initialised = true;
    }

    /// <summary>
    /// Stores the current mode for ExitCutscene, then activates the child of target found by
    /// FindChildGameObjectByTag with the "Cutscene" tag.
    /// </summary>
    public void EnterCutscene( GameObject target )
    {
        m_PreCutsceneCameraType = m_CameraType;
        m_CameraType = CameraType.Cutscene;
        m_CutsceneTarget = target.FindChildGameObjectByTag( "Cutscene", true );
        if ( m_CutsceneTarget != null )
        {
            m_CutsceneTarget.SetActive( true );
        }
    }

    /// <summary>
    /// Restores the saved mode and hides the cutscene child, but m_CutsceneTarget is kept rather
    /// than cleared.
    /// </summary>
    public void ExitCutscene()
    {
        m_CameraType = m_PreCutsceneCameraType;
        if ( m_CutsceneTarget != null )
        {
            m_CutsceneTarget.SetActive( false );
        }
    }
}
