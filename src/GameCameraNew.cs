/*
 * Drives a third-person camera from a target object each LateUpdate. The position starts
 * m_CurrentZoomDistance behind the target along its rotation, scaled by the zoom table and the
 * player camera config, with a smoothed pan offset and a vertical dead zone. That pose is then
 * pulled toward registered CameraTrigger volumes, and then toward registered CameraSplineTrigger
 * splines, each stage weighted by influence. Awake publishes the component as
 * GameCoreClient.GameCamera and disables it, so LateUpdate runs only once something enables it,
 * and it also needs m_TargetObject, m_CameraConfig and a player. The first active frame, and the
 * frame after Initialise, snap to the computed pose; later frames smooth toward it.
 */
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class GameCameraNew : MonoBehaviour
{
    /// <summary>
    /// Half-height of the vertical dead zone: the tracked height only moves when the target leaves
    /// this band around it.
    /// </summary>
    public float m_MaxYMovement = 0.4f;
    public float m_OffsetSmoothing = 2.0f;
    /// <summary>
    /// Caps, in units per second, how far the pan offset may move in a frame.
    /// </summary>
    public float m_MaxOffsetDeltaMove = 5.0f;
    public float m_CameraSmoothing = 5.0f;

    /// <summary>
    /// Scales zoom distance and pan offset; ChangeZoom steps through the entries.
    /// </summary>
    public float[] m_ZoomTable = { 1.0f, 0.8f, 0.6f };

    public GameObject m_TargetObject;

    Vector3 m_DestinationCameraPanOffset;
    Vector3 m_CurrentCameraPanOffset;

    int m_ZoomIndex;
    float m_CurrentZoomDistance;

    bool m_Initialised;
    /// <summary>
    /// Smoothed height that replaces the target's y in all camera calculations.
    /// </summary>
    float m_DestinationYPos;

    /// <summary>
    /// Hold the triggers currently registered by their own enter and exit events.
    /// </summary>
    List<CameraSplineTrigger> m_CameraSplineTriggers;
    List<CameraTrigger> m_CameraTriggers;

    FlyCam m_FlyCamera;
    public CameraConfig m_CameraConfig;

    Quaternion m_CurrentRotation;
    Camera m_Camera;
    AudioListener m_AudioListener;

    public void SetDestinationCameraPanOffset(Vector3 PanOffset)
    {
        m_DestinationCameraPanOffset = PanOffset;
    }

    public void SetCurrentZoomDistance(float Value)
    {
        m_CurrentZoomDistance = Value;
    }

    /// <summary>
    /// Needs the AudioListener found among this object's children, inactive ones included, in
    /// Awake.
    /// </summary>
    public void SetAudioListenerPosition(Vector3 Position)
    {
        m_AudioListener.transform.position = Position;
    }

    public Camera GetCamera()
    {
        return m_Camera;
    }

    /// <summary>
    /// Looks up the object named "Camera Target" on every call, creates one if none exists, and
    /// stores it as m_TargetObject. Calling SetCameraTargetRotation therefore also sets the target.
    /// </summary>
    public GameObject TargetObject()
    {
        m_TargetObject = GameObject.Find("Camera Target");

        if (m_TargetObject == null)
        {
            m_TargetObject = new GameObject("Camera Target");
        }

        return m_TargetObject;
    }

    void Awake()
    {
        m_Camera = GetComponent<Camera>();

        m_Initialised = false;
        m_DestinationCameraPanOffset = m_CurrentCameraPanOffset = Vector3.zero;

        m_CameraSplineTriggers = new List<CameraSplineTrigger>(8);
        m_CameraTriggers = new List<CameraTrigger>(8);

        // Triggers reach the camera through this static, so this must run before any trigger's
        // OnTriggerEnter calls into it.
        GameCoreClient.GameCamera = this;

        m_FlyCamera = GetComponent<FlyCam>();

        m_AudioListener = GetComponentInChildren<AudioListener>(true);

        // LateUpdate does nothing until something re-enables this component.
        enabled = false;
    }

    /// <summary>
    /// Duplicates are rejected with an error log, so one trigger never gets double weight in the
    /// influence sums.
    /// </summary>
    public void RegisterCameraSplineTrigger(CameraSplineTrigger _CameraSplineTrigger)
    {
        if (m_CameraSplineTriggers.Contains(_CameraSplineTrigger))
        {
            Debug.LogError("Re-registering spline camera " + _CameraSplineTrigger.ToString() + "");
            return;
        }

        m_CameraSplineTriggers.Add(_CameraSplineTrigger);
    }

    public void DeregisterCameraSplineTrigger(CameraSplineTrigger _CameraSplineTrigger)
    {
        m_CameraSplineTriggers.Remove(_CameraSplineTrigger);
    }

    public void RegisterCameraTrigger(CameraTrigger _CameraTrigger)
    {
        if (m_CameraTriggers.Contains(_CameraTrigger))
        {
            Debug.LogError("Re-registering camera " + _CameraTrigger.ToString() + "");
            return;
        }

        m_CameraTriggers.Add(_CameraTrigger);
    }

    public void DeregisterCameraTrigger(CameraTrigger _CameraTrigger)
    {
        m_CameraTriggers.Remove(_CameraTrigger);
    }

    /// <summary>
    /// Empties both lists without resetting the triggers' stored influence values.
    /// </summary>
    public void DeregisterAllCameraTriggers()
    {
        m_CameraSplineTriggers.Clear();
        m_CameraTriggers.Clear();
    }

    /// <summary>
    /// The index wraps around: with the three-entry default table it goes 0, 1, 2, 0.
    /// </summary>
    public void ChangeZoom()
    {
        m_ZoomIndex = (m_ZoomIndex + 1) % m_ZoomTable.Length;
    }

    /// <summary>
    /// With the flag cleared, the next LateUpdate copies the pan offset, resets the tracked height,
    /// and snaps position and rotation.
    /// </summary>
    public void Initialise()
    {
        m_Initialised = false;
    }

    public void SetPlayerCameraConfig(CameraConfig _CameraConfig)
    {
        m_CameraConfig = _CameraConfig;
    }

    /// <summary>
    /// Finds the nearest spline parameter to the target; a negative value means there is none.
    /// Influence is 1 within m_SplineRadius and is remapped from 1 toward 0 across the next
    /// m_BlendRange units, then shaped by m_TransitionCurve. Returns -1 whenever the result is not
    /// positive, so callers test for greater than 0.
    /// </summary>
    float CalculateSplineCameraInfluence(CameraSplineTrigger _CameraTrigger, CameraSpline _CameraSpline, Vector3 TargetPosition, out float ClosestTPos)
    {
        ClosestTPos = _CameraSpline.GetClosestTPosOnSpline(TargetPosition);

        if (ClosestTPos >= 0)
        {
            Vector3 ClosestPosOnSpline = _CameraSpline.GetPosition(ClosestTPos);

            float Distance = (ClosestPosOnSpline - TargetPosition).magnitude;

            float Influence = 1;

            if (Distance > _CameraTrigger.m_SplineRadius)
            {
                Influence = FloatExt.RemapValueInRange(Distance, _CameraTrigger.m_SplineRadius, _CameraTrigger.m_SplineRadius + _CameraTrigger.m_BlendRange, 1, 0);
            }

            if (Influence > 0) // calculate influence curve
            {
                Influence = _CameraTrigger.m_TransitionCurve.Evaluate(Influence);

                if (Influence > 0)
                {
                    return Influence;
                }
            }
        }

        return -1.0f;
    }

    public void LateUpdate()
    {
        // When any dependency is missing, skips the whole frame, including the player's
        // PositionCamera call and the m_Initialised update.
        if (m_TargetObject == null || Camera.main == null || PlayerBase.Player == null)
        {
            return;
        }

        // RENDER PIP

        PlayerBase.Player.PositionCamera();

        // CALCULATE THE DESIRED CAMERA POSITION, ROTATION AND OPTIONALLY PAN OFFSET

        Vector3 CameraTargetPos = m_TargetObject.transform.position;

        // interpolate offset

        if (!m_Initialised)
        {
            m_CurrentCameraPanOffset = m_DestinationCameraPanOffset;
        }
        else
        {
            Vector3 CamOffsetSub = m_DestinationCameraPanOffset - m_CurrentCameraPanOffset;

            // The pan offset step is the smaller of the smoothed step and m_MaxOffsetDeltaMove *
            // deltaTime. Example: with 10 units left, a cap of 5 per second and deltaTime 0.02,
            // the step is capped at 0.1 units.
            float OffsetMovementThisFrameC = CamOffsetSub.magnitude * FloatExt.FrameCompensatedInterpRate(m_OffsetSmoothing);
            float OffsetMovementThisFrameDelta = m_MaxOffsetDeltaMove * Time.deltaTime;

            m_CurrentCameraPanOffset += CamOffsetSub.normalized * (OffsetMovementThisFrameC > OffsetMovementThisFrameDelta ? OffsetMovementThisFrameDelta : OffsetMovementThisFrameC);
        }

        // calculate position with vertical 'defensive' smoothing

        if (!m_Initialised)
        {
            m_DestinationYPos = CameraTargetPos.y;
        }

        // Dead zone example: with m_MaxYMovement 0.4 and tracked height 0, a target at y = 1 gives
        // a delta of 1, so the tracked height becomes 0.6. A target at y = 0.3 leaves it at 0.
        float DeltaPosWithCurrentCamera = CameraTargetPos.y - m_DestinationYPos;

        if (DeltaPosWithCurrentCamera > m_MaxYMovement)
        {
            m_DestinationYPos = CameraTargetPos.y - m_MaxYMovement;
        }
        else if (DeltaPosWithCurrentCamera < -m_MaxYMovement)
        {
            m_DestinationYPos = CameraTargetPos.y + m_MaxYMovement;
        }

        CameraTargetPos.y = m_DestinationYPos;

        // calculate camera position from target

        Quaternion PlayerRotation = m_TargetObject.transform.rotation;

        // Default pose: move back along the target's rotation by zoom distance times zoom factor
        // times cameraZoomScale. Then add the pan offset, scaled by the zoom factor only. The
        // look-at point gets the same scaled pan offset.
        Vector3 CameraFarAwayPos = (CameraTargetPos + PlayerRotation * Vector3Ext.WithZ(Vector3.zero, -m_CurrentZoomDistance) * m_ZoomTable[m_ZoomIndex] * m_CameraConfig.cameraZoomScale) + m_CurrentCameraPanOffset * m_ZoomTable[m_ZoomIndex];
        Vector3 CameraLookAtPos = CameraTargetPos + m_CurrentCameraPanOffset * m_ZoomTable[m_ZoomIndex];

        // INFLUENCE : CAMERA TRIGGERS (colour boxes)

        // go through camera triggers, calculate influences
        int NumCameraTriggers = m_CameraTriggers.Count;

        float AllPositionInfluence = 0.0f;
        float SummedPositionInfluence = 0.0f;

        float AllLookAtInfluence = 0.0f;
        float SummedLookAtInfluence = 0.0f;

        for (int u = 0; u < NumCameraTriggers; u++)
        {
            CameraTrigger Trigger = m_CameraTriggers[u];

            // Reset to -1 so that the blend loop below, and any reader of these properties, skips
            // triggers outside their radius this frame.
            Trigger.PositionInfluence = -1.0f;
            Trigger.LookAtInfluence = -1.0f;

            if (Trigger.m_CameraType == CameraTrigger.CameraType.DistanceModifierBlend ||
                Trigger.m_CameraType == CameraTrigger.CameraType.FixedCamera)
            {
                float Influence = MathUtil.CalculateInnerOuterRadiusInfluence(CameraTargetPos, Trigger.transform.position, Trigger.m_InnerRadius, Trigger.m_Radius);

                if (Influence > 0)
                {
                    if (Trigger.m_CameraType == CameraTrigger.CameraType.DistanceModifierBlend)
                    {
                        // DistanceModifierBlend only moves the position, while FixedCamera moves
                        // both position and look-at. For each, the strongest influence sets how
                        // far the result moves, and the sum normalises the weighted average.
                        AllPositionInfluence = Mathf.Max(AllPositionInfluence, Influence);
                        SummedPositionInfluence += Influence;
                        Trigger.PositionInfluence = Influence;
                    }
                    else
                    {
                        AllPositionInfluence = Mathf.Max(AllPositionInfluence, Influence);
                        SummedPositionInfluence += Influence;
                        AllLookAtInfluence = Mathf.Max(AllLookAtInfluence, Influence);
                        SummedLookAtInfluence += Influence;
                        Trigger.PositionInfluence = Influence;
                        Trigger.LookAtInfluence = Influence;
                    }
                }
            }
        }

        Vector3 sumPosition = Vector3.zero;
        Vector3 sumLookAtPosition = Vector3.zero;

        // go through and blend them

        for (int le = 0; le < NumCameraTriggers; le++)
        {
            CameraTrigger Trigger = m_CameraTriggers[le];

            if (Trigger.PositionInfluence > 0)
            {
                if (Trigger.m_CameraType == CameraTrigger.CameraType.DistanceModifierBlend)
                {
                    Vector3 TriggerCameraFarAwayPos = (CameraTargetPos + PlayerRotation * Vector3Ext.WithZ(Vector3.zero, -Trigger.m_CameraDistance) * m_ZoomTable[m_ZoomIndex] * m_CameraConfig.cameraZoomScale) + m_CurrentCameraPanOffset * m_ZoomTable[m_ZoomIndex];

                    // Dividing by the summed influence makes the weights add to 1. Example:
                    // influences 0.5 and 0.25 sum to 0.75, weighting the two targets 2/3 and 1/3;
                    // the final blend below then uses the maximum, 0.5.
                    sumPosition += TriggerCameraFarAwayPos * Trigger.PositionInfluence / SummedPositionInfluence;
                }
                else
                {
                    Vector3 TriggerLookAtPos = Trigger.transform.position + Trigger.m_LookAtOffset;

                    Quaternion Rot = Quaternion.Euler(0, Trigger.transform.rotation.eulerAngles.y, 0);

                    Vector3 PlrCamPos = Trigger.transform.position - Rot * Vector3.forward * Trigger.m_CameraDistance + Vector3.up * Trigger.m_Height;

                    sumPosition += PlrCamPos * Trigger.PositionInfluence / SummedPositionInfluence;
                    sumLookAtPosition += TriggerLookAtPos * Trigger.LookAtInfluence / SummedLookAtInfluence;
                }
            }
        }

        float InvPositionInf = 1.0f - AllPositionInfluence;
        float InvLookAtInf = 1.0f - AllLookAtInfluence;

        // With no active trigger both maxima are 0, and the default pose passes through unchanged.
        CameraFarAwayPos = CameraFarAwayPos * InvPositionInf + sumPosition * AllPositionInfluence;
        CameraLookAtPos = CameraLookAtPos * InvLookAtInf + sumLookAtPosition * AllLookAtInfluence;

        // calculate the camera influence from the spline points, and transitioning first to the third person view.

        float OverallSplineInfluence = 0;
        float SummedSplineInfluence = 0;
        // Reuses the counter for the spline list. The spline pass blends on top of the
        // trigger-blended pose using the same max-and-normalised-sum scheme.
        NumCameraTriggers = m_CameraSplineTriggers.Count;

        for (int u = 0; u < NumCameraTriggers; u++)
        {
            CameraSplineTrigger Trigger = m_CameraSplineTriggers[u];

            Trigger.Influence = -1.0f;
            float ClosestTpos;
            float Influence = CalculateSplineCameraInfluence(Trigger, Trigger.m_PlayerSpline, CameraTargetPos, out ClosestTpos);

            if (Influence > 0)
            {
                OverallSplineInfluence = Mathf.Max(OverallSplineInfluence, Influence);
                SummedSplineInfluence += Influence;
                Trigger.Influence = Influence;
                Trigger.ClosestTpos = ClosestTpos;
            }
        }

        sumPosition = sumLookAtPosition = Vector3.zero;

        // go through and blend them

        for (int u = 0; u < NumCameraTriggers; u++)
        {
            CameraSplineTrigger Trigger = m_CameraSplineTriggers[u];

            if (Trigger.Influence > 0)
            {
                switch (Trigger.m_CameraType)
                {
                    case CameraSplineTrigger.CameraType.DefaultRotationModifier:
                        {
                            Vector3 TargetPlayerCamPosition;

                            float zoomDistance;

                            // Overwrites PlayerRotation with the spline's rotation. The camera's
                            // own zoom distance is then lerped toward the spline's by this
                            // trigger's influence.
                            Trigger.m_PlayerSpline.CalculateCameraRotationAndDistance(Trigger.ClosestTpos, out PlayerRotation, out zoomDistance);

                            // distance could also be interpolated from every spline point
                            zoomDistance = Mathf.Lerp(m_CurrentZoomDistance, zoomDistance, Trigger.Influence);

                            TargetPlayerCamPosition = (CameraTargetPos + PlayerRotation * Vector3Ext.WithZ(Vector3.zero, -zoomDistance) * m_ZoomTable[m_ZoomIndex] * m_CameraConfig.cameraZoomScale) + m_CurrentCameraPanOffset * m_ZoomTable[m_ZoomIndex];

                            sumPosition += TargetPlayerCamPosition * Trigger.Influence / SummedSplineInfluence;

                            TargetPlayerCamPosition = CameraTargetPos + m_CurrentCameraPanOffset * m_ZoomTable[m_ZoomIndex];

                            sumLookAtPosition += TargetPlayerCamPosition * Trigger.Influence / SummedSplineInfluence;
                        }
                        break;

                    case CameraSplineTrigger.CameraType.TrackTarget:
                        {
                            // track enemies
                            Vector3 TargetPlayerCamPosition;

                            // Maps the player's spline parameter through m_ProgressCurve to a
                            // parameter on the camera spline.
                            float ClosestT = Trigger.m_ProgressCurve.Evaluate(Trigger.ClosestTpos);

                            Vector3 TargetPos = Trigger.m_CameraSpline.GetPosition(ClosestT);

                            Vector3 LookAtDirection = TargetPos - CameraTargetPos;

                            // The camera sits at the target plus the direction to the
                            // camera-spline point, scaled by the zoom factor, and keeps looking at
                            // the target.
                            TargetPlayerCamPosition = CameraTargetPos + LookAtDirection * m_ZoomTable[m_ZoomIndex] + m_CurrentCameraPanOffset * m_ZoomTable[m_ZoomIndex];

                            sumPosition += TargetPlayerCamPosition * Trigger.Influence / SummedSplineInfluence;

                            TargetPlayerCamPosition = CameraTargetPos + m_CurrentCameraPanOffset * m_ZoomTable[m_ZoomIndex];

                            sumLookAtPosition += TargetPlayerCamPosition * Trigger.Influence / SummedSplineInfluence;
                        }

                        break;

                    case CameraSplineTrigger.CameraType.TrackTargetSpline:
                        {
                            // track spline
                            float ClosestT = Trigger.m_ProgressCurve.Evaluate(Trigger.ClosestTpos);

                            // The camera is placed on the camera spline and looks at the player's
                            // nearest point on the player spline.
                            Vector3 TargetPlayerCamPosition = Trigger.m_CameraSpline.GetPosition(ClosestT);

                            sumPosition += TargetPlayerCamPosition * Trigger.Influence / SummedSplineInfluence;

                            TargetPlayerCamPosition = Trigger.m_PlayerSpline.GetPosition(Trigger.ClosestTpos);

                            sumLookAtPosition += TargetPlayerCamPosition * Trigger.Influence / SummedSplineInfluence;
                        }
                        break;
                }
            }
        }

        // As in the trigger pass, zero spline influence leaves the pose untouched.
        float InvSplineInfluence = 1.0f - OverallSplineInfluence;

        CameraFarAwayPos = CameraFarAwayPos * InvSplineInfluence + sumPosition * OverallSplineInfluence;
        CameraLookAtPos = CameraLookAtPos * InvSplineInfluence + sumLookAtPosition * OverallSplineInfluence;

        // CALCULATE EFFECT DATA (CAMERA CAN AFFECT THIS)

        // calculate what the fog values are this frame
        GameCoreClient.EffectsManager.SetFogAndFarClipFromCurrentValues(m_Camera);

        // CALCULATE CAMERA POSITION AND ROTATION

        Quaternion DirQuat = Quaternion.LookRotation(CameraLookAtPos - CameraFarAwayPos);

        // interpolate position and rotation for camera
        if (m_Initialised)
        {
            // The rotation is aimed from the unsmoothed pose; then position and rotation each move
            // toward their goals by the same frame-compensated rate.
            CameraFarAwayPos = Vector3.Lerp(transform.position, CameraFarAwayPos, FloatExt.FrameCompensatedInterpRate(m_CameraSmoothing));
            m_CurrentRotation = Quaternion.Lerp(m_CurrentRotation, DirQuat, FloatExt.FrameCompensatedInterpRate(m_CameraSmoothing));
        }
        else
        {
            m_CurrentRotation = DirQuat;
        }

        transform.position = CameraFarAwayPos;
        transform.rotation = m_CurrentRotation;

        // CAMERA SHAKE

        if (!GameCoreClient.IsGamePaused())
        {
            // Shake is applied after the final transform is written, so it offsets the smoothed
            // pose; it is skipped while the game is paused.
            GameCoreClient.EffectsManager.ApplyCameraShake(transform, 0);
        }

        // Set last, so the first frame after enabling or after Initialise snaps all the smoothed
        // state.
        m_Initialised = true;
    }

    public void SetCameraTargetRotation(Vector3 Rotation)
    {
        // Roll is zeroed, and pitch and yaw become the target object's rotation, which places the
        // default camera.
        TargetObject().transform.rotation = Quaternion.Euler(Rotation.WithZ(0));
    }
}
