/*
 * Moves a Rigidbody character from a velocity set through Move. It samples the terrain for floor
 * height and slope, pulls the character down to the floor when close and applies gravity
 * otherwise. On steep slopes it turns uphill movement sideways, and it can tilt and turn the body
 * to match the slope. Each FixedUpdate updates the slope and floor first, then grounding, then the
 * velocity it writes. Awake must run first to find the Rigidbody, capsule and slope helper.
 */
using UnityEngine;
using Framework;
using System;

[Serializable]
public class ObjectController : MonoBehaviour
{
    private GameObject m_SlopeObject;
    public bool m_ApplyGravity = false;
    public float m_GravityMult = 2.0f;
    public float m_MaxFloorHeightSnapDistance = 0.25f;
    public float m_SlopeCalcRadius;
    public bool m_CalcFloorHeightSeperately = false;
    private bool m_RotateToFacing;
    public bool m_AlignToSlope = false;
    [Range(0.0f, 1.0f)]
    public float m_AlignPitchWeight = 1.0f;
    [Range(0.0f, 1.0f)]
    public float m_AlignRollWeight = 0.5f;
    public float m_AlignBlendRate = 3.0f;
    public float m_FloorHeightLerp = 15.0f;
    public float m_SlopeLimit = 30.0f;
    public AnimationCurve m_SlopeVelocityCurve;
    public float m_ShadowScalar;

    public GameTriggerList triggers = new GameTriggerList();

    private Rigidbody m_RigidBody;
    private CapsuleCollider m_CapsuleCollider;
    private float m_CapsuleYOffset;
    private bool m_IsGrounded = false;
    private float m_FloorHeight = 0.0f;
    private Vector3 m_Velocity = Vector3.zero;
    private float m_YVelocity = 0.0f;
    private float m_GroundingYVelocity = 0.0f;
    private float m_ForwardRotation = 0.0f;
    private Vector3 m_ModifiedSlopeRotation = Vector3.zero;
    private Vector3 m_SlopeRotation = Vector3.zero;
    private Vector3 m_SlopeNormal = Vector3.zero;
    private Quaternion m_SlopeQ;
    private Vector3 m_PreviousPosition = Vector3.zero;
    private float m_PreviousYRotation = 0.0f;

    public void SetRotateToFacing(bool Value)
    {
        m_RotateToFacing = Value;
    }

    #region Properties

    public bool IsGrounded { get { return m_IsGrounded; } }
    public float ForwardRotation { get { return m_ForwardRotation; } }
    
    #endregion

    public void Awake()
    {
        m_RigidBody = GetComponent<Rigidbody>();
        m_CapsuleCollider = GetComponentInChildren<CapsuleCollider>();

        float radiusHeight;
        if (m_CapsuleCollider.direction == 1) // y direction
            radiusHeight = m_CapsuleCollider.height * 0.5f > m_CapsuleCollider.radius ? m_CapsuleCollider.height * 0.5f : m_CapsuleCollider.radius;
        else
            radiusHeight = m_CapsuleCollider.radius;
        
        // The offset from the pivot to the capsule's lowest point. A Y-axis capsule with center.y
        // 1 and height 2 gives 1 - 1 = 0.
        m_CapsuleYOffset = m_CapsuleCollider.center.y - radiusHeight;

        if (m_SlopeObject == null)
            m_SlopeObject = new GameObject("Slope Helper");
        else
            m_SlopeObject.name = "Slope Helper";

        m_SlopeObject.transform.SetParent(transform);
        m_SlopeObject.transform.localPosition = Vector3.zero;

        // Far-off sentinels make the first CalculateSlope see movement and sample the terrain.
        m_PreviousPosition = Vector3.one * 99999.0f;
        m_PreviousYRotation = 999.0f;
    }

    // turns off all movement - used for character activation, stun etc.
    public void Disable()
    {
        // Turning off this component stops FixedUpdate, so no gravity, grounding or steering
        // applies until it is enabled again.
        this.enabled = false;
        m_CapsuleCollider.enabled = false;
    }

    #region Movement Methods

    public void SetPosition(Vector3 Position)
    {
        m_RigidBody.MovePosition(Position);
    }

    public void SetPositionAndRotation(Vector3 Position, Quaternion Rotation)
    {
        m_RigidBody.MovePosition(Position);
        m_RigidBody.MoveRotation(Rotation);
        // Keeps the stored facing in step so rotate-to-facing does not turn the body back.
        SetForwardRotation(Rotation.eulerAngles.y);
    }

    public void Move(Vector3 Velocity)
    {
        m_Velocity = Velocity;
    }
       
    public void SetForwardRotation(float ForwardRotation)
    {
        m_ForwardRotation = ForwardRotation;
    }

    #endregion

    public void FixedUpdate()
    {
        CalculateSlope();

        DoGrounding();

        if (!IsGrounded)
            m_YVelocity += Physics.gravity.y * m_GravityMult * Time.fixedDeltaTime;
        else
            m_YVelocity = 0;

        // Slope Magic
        Vector3 gravDirection = Vector3.Cross(m_SlopeNormal, (-m_SlopeNormal).WithY(m_SlopeNormal.y)); // orientation vector for slope based on normals, and the normal to gravity
        Vector3 slideDirection = Vector3.Cross(m_SlopeNormal, gravDirection);

        float VelLerp = 0.0f;

        // change character velocity based on slope
        float angle = Mathf.Acos(Vector3.Dot(m_SlopeNormal, Vector3.up)) * Mathf.Rad2Deg;
        // Slope steepness relative to the limit. A 15° slope with a 30° limit gives 0.5, which is
        // fed through m_SlopeVelocityCurve as the blend weight.
        VelLerp = Mathf.Clamp01(angle / m_SlopeLimit);

        // slope direction in world space, used for angle delta below
        float ang = Mathf.Atan2(slideDirection.x, slideDirection.z) * Mathf.Rad2Deg;

        // angle between current velocity and slope vector
        float delta = Mathf.DeltaAngle(ang, m_ForwardRotation);

        // >90 means player is facing against the slope (90 - 180, -90 - 180) range
        if (Mathf.Abs(delta) > 90.0f)
        {
            // velocity on slope
            Vector3 newVel = slideDirection.WithY(0.0f).normalized;

            // turn 90 degrees towards the target delta
            float deltaSign = Mathf.Sign(delta) < 0.0f ? -90.0f : 90.0f;
            Quaternion targetRotation = Quaternion.Euler(0, deltaSign, 0);
            newVel = targetRotation * newVel;

            // how hard the player is pushing against the slope based on its facing direction
            float slopeVelLerp = 1.0f - (Mathf.Abs(delta) - 90.0f) / 90.0f;

            m_Velocity = Vector3.Lerp(m_Velocity, newVel * slopeVelLerp * m_Velocity.MagnitudeXZ(), m_SlopeVelocityCurve.Evaluate(VelLerp));
        }

        // Vertical speed is the gravity term plus the grounding correction, and horizontal speed
        // comes from Move or the slope adjustment.
        m_RigidBody.velocity = m_Velocity.WithY(m_YVelocity + m_GroundingYVelocity);

        if (m_AlignToSlope)
        {
            AlignToSlope(VelLerp);
        }

        if (m_RotateToFacing)
            m_RigidBody.MoveRotation(Quaternion.Euler(m_RigidBody.rotation.eulerAngles.WithY(m_ForwardRotation)));
    }

    private void DoGrounding()
    {
        float Diff = m_RigidBody.position.y - m_FloorHeight;
        // Grounded when the body is no higher above the floor than the capsule offset plus the
        // snap distance.
        m_IsGrounded = Diff <= m_CapsuleYOffset + m_MaxFloorHeightSnapDistance;
        if (m_IsGrounded)
        {
            float YPos = Mathf.Lerp(m_RigidBody.position.y, m_FloorHeight, m_FloorHeightLerp * Time.fixedDeltaTime);
            // Converts a lerp step into a velocity. With a rate of 15 and a 0.02 step, t = 0.3, so
            // 0.1 above the floor gives a 0.03 drop, or -1.5 per second.
            m_GroundingYVelocity = (YPos - m_RigidBody.position.y) / Time.fixedDeltaTime;
        }
        else
        {
            m_GroundingYVelocity = 0;
        }

    }

    private void CalculateSlope()
    {
        // check for movement
        if ((m_PreviousPosition - m_RigidBody.position).sqrMagnitude < 0.010000001f)
        {
            // Resamples only after moving about 0.1 units or turning at least 5°, which saves six
            // raycasts per step when standing still.
            if (Mathf.Abs((m_RigidBody.rotation.eulerAngles.y - m_PreviousYRotation).ConstrainSignedAngle()) < 5f)
                return;
        }

        m_PreviousPosition = m_RigidBody.position;
        m_PreviousYRotation = m_RigidBody.rotation.eulerAngles.y;

        Vector3 curPos = (m_RigidBody.position + (Vector3.up * m_CapsuleYOffset));

        // Samples two points behind on the left and right diagonals and one ahead, along world
        // axes.
        Vector3 raycastPos1 = PhysicsUtil.GetSlopeRaycastPosition(curPos, -Vector3.forward - Vector3.right, Layers.TerrainMask | Layers.NavMeshWallsMask, m_SlopeCalcRadius);
        Vector3 raycastPos2 = PhysicsUtil.GetSlopeRaycastPosition(curPos, -Vector3.forward + Vector3.right, Layers.TerrainMask | Layers.NavMeshWallsMask, m_SlopeCalcRadius);
        Vector3 raycastPos3 = PhysicsUtil.GetSlopeRaycastPosition(curPos, Vector3.forward, Layers.TerrainMask | Layers.NavMeshWallsMask, m_SlopeCalcRadius);

        float floorHeight1 = PhysicsUtil.GetFloorHeight(raycastPos1, (int)Layers.TerrainMask, 20.0f);
        float floorHeight2 = PhysicsUtil.GetFloorHeight(raycastPos2, (int)Layers.TerrainMask, 20.0f);
        float floorHeight3 = PhysicsUtil.GetFloorHeight(raycastPos3, (int)Layers.TerrainMask, 20.0f);

        // find axis
        float center = (floorHeight1 + floorHeight2) * 0.5f;
        // With a radius of 0.5, a back average of 0.2 and a front of 0.7, the pitch is atan(-0.5 /
        // 1) ≈ -26.6°.
        float pitch = Mathf.Atan((center - floorHeight3) / (m_SlopeCalcRadius * 2.0f)) * Mathf.Rad2Deg;
        float roll = Mathf.Atan((floorHeight2 - floorHeight1) / (m_SlopeCalcRadius * 2.0f)) * Mathf.Rad2Deg;

        m_SlopeRotation = new Vector3(pitch, 0.0f, roll);

        m_SlopeQ = Quaternion.Euler(m_SlopeRotation);
        m_SlopeNormal = m_SlopeQ * Vector3.up;

        if (m_CalcFloorHeightSeperately)
        {
            m_FloorHeight = PhysicsUtil.GetFloorHeight(m_RigidBody.position + (Vector3.up * 1.0f), (int)Layers.TerrainMask, 5.0f);
        }
        else
        {
            // Because center already averages samples 1 and 2, this weights the front sample 0.25
            // and each back sample 0.375.
            m_FloorHeight = (floorHeight3 + center + floorHeight1 + floorHeight2) * 0.25f;
        }

        // calculate slope dummy
        
        SetupSlopeObjectRotations();
    }

    private void AlignToSlope(float SlopeVelLerp)
    {
        // Keeps the current yaw and blends only the pitch and roll toward the weighted slope tilt.
        Quaternion targetRotation = Quaternion.Euler(m_ModifiedSlopeRotation.WithY(transform.rotation.eulerAngles.y));

        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, FloatExt.FrameCompensatedInterpRate(m_AlignBlendRate));
    }
    
    private void SetupSlopeObjectRotations()
    {
        m_SlopeObject.transform.rotation = Quaternion.Euler(m_SlopeRotation);
        // Spinning the helper about the slope normal by the facing turns the world-axis tilt into
        // the tilt along the character's heading.
        m_SlopeObject.transform.Rotate(m_SlopeNormal, m_ForwardRotation);

        // Converts to signed angles before weighting, so a small tilt such as 355° scales as -5°
        // and not as 355°.
        m_ModifiedSlopeRotation = m_SlopeObject.transform.rotation.eulerAngles.ConstrainSignedAngle();
        m_ModifiedSlopeRotation.x *= m_AlignPitchWeight;
        m_ModifiedSlopeRotation.z *= m_AlignRollWeight;
    }
    
    // used for scripted movement or anything that resets the character to a position where they have already been snapped to ground etc
    

    public void SetPositionAndStopMotion(Vector3 Position)
    {
        // Sets the position directly instead of through MovePosition, so the body jumps there
        // without moving through the space between.
        m_RigidBody.position = Position;
        m_RigidBody.velocity = Vector3.zero;
    }
}
