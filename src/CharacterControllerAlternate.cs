/*
 * Moves a character's rigidbody by setting its velocity directly, with its own gravity instead of
 * the physics engine's. Callers set horizontal velocity with Move and heading with
 * SetForwardRotation. FixedUpdate adds accumulated fall speed and a grounding correction, then
 * writes the result to the rigidbody. Floor height and slope come from downward raycasts in
 * CalculateSlope, which runs at most once between LateUpdate calls and is skipped while the
 * character has barely moved or turned. LateUpdate blends the reference bone toward the slope and
 * places the blob shadow. Push and pull moves override velocity and heading inside FixedUpdate
 * until the distance is covered and the speed decays.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework;

[System.Serializable]
public class CharacterControllerAlternate
{
    /// <summary>
    /// Child object whose world rotation is the slope rotation turned about the slope normal by the
    /// heading. SetupSlopeObjectRotations reads it back to get the pitch and roll used for bone
    /// alignment.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public GameObject m_SlopeObject = null;
    private CharacterControllerConfig m_CharacterControllerConfig = null;
    private Rigidbody m_RigidBody = null;
    private CapsuleCollider m_CapsuleCollider = null;
    /// <summary>
    /// Set only by ScaleCollider, so it stays zero until that method has run.
    /// </summary>
    private Vector3 m_CapsuleTop = Vector3.zero;
    /// <summary>
    /// Added to the snap distance in DoGrounding, so a larger value lets the body count as grounded
    /// from higher above the floor.
    /// </summary>
    private float m_CapsuleYOffset = 0.0f;
    [Newtonsoft.Json.JsonIgnore]
    public GameTriggerList triggers = new GameTriggerList();

    private bool m_IsGrounded = false;
    private float m_FloorHeight = 0.0f;
    private Vector3 m_Velocity = Vector3.zero;
    /// <summary>
    /// Accumulated vertical speed from gravity or a launch arc. It is zeroed while grounded.
    /// </summary>
    private float m_YVelocity = 0.0f;
    /// <summary>
    /// Per-step vertical correction that eases the body toward m_FloorHeight. It is added on top of
    /// m_YVelocity.
    /// </summary>
    private float m_GroundingYVelocity = 0.0f;
    private float m_ForwardRotation = 0.0f;
    /// <summary>
    /// Slope pitch and roll after the alignment weights are applied. It is the target rotation for
    /// the reference bone.
    /// </summary>
    private Vector3 m_ModifiedSlopeRotation = Vector3.zero;
    private Vector3 m_SlopeRotation = Vector3.zero;
    private Vector3 m_SlopeNormal = Vector3.zero;
    private Quaternion m_SlopeQ = Quaternion.identity;
    /// <summary>
    /// Position and yaw at the last full slope calculation, used to skip recalculation when the
    /// character has hardly changed.
    /// </summary>
    private Vector3 m_PreviousPosition = Vector3.zero;
    private float m_PreviousYRotation = 0.0f;
    private ControllableCharacterBase m_CharacterBase = null;
    private GameObject m_BlobShadowInstance;
    private Projector m_BlobShadowProjector = null;
    /// <summary>
    /// When true, the next CalculateSlope skips the movement check and AlignToSlope snaps instead
    /// of blending.
    /// </summary>
    private bool m_WasOffScreen = false;
    private List<Transform> m_BoneExtentConsiderList = null;
    private Vector3 m_BoneExtents = Vector3.zero;
    /// <summary>
    /// Limits CalculateSlope to one run per FixedUpdate between LateUpdate calls. LateUpdate clears
    /// it.
    /// </summary>
    private bool m_SlopeCalculated = false;
    private float m_CapsuleRadius = 0.0f;
    private float m_CapsuleHeight = 0.0f;
    private Vector3 m_CapsuleCentre = Vector3.zero;
    /// <summary>
    /// Sum of absolute heading changes per physics step, decayed in AlignToSlope. Sharp turns make
    /// the slope blend faster.
    /// </summary>
    private float m_SlopeLerpRateMult = 0.0f;
    private Quaternion m_LastReferenceBoneRotation = Quaternion.identity;
    private Transform m_ReferenceBone = null;
    public PushPullInfo m_PushPullInfo = null;

    public Collider Collider()
    {
        return m_CapsuleCollider;
    }

    public Vector3 CapsuleTop()
    {
        return m_CapsuleTop;
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsGrounded
    {
        get { return m_IsGrounded; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float ForwardRotation
    {
        get { return m_ForwardRotation; }
    }

    public Vector3 CapsuleCentre()
    {
        return m_CapsuleCentre;
    }

    /// <summary>
    /// Must run before Initialise. The CapsuleCollider must already exist, because its height,
    /// radius and centre are read without a null check and cached as the base for ScaleCollider.
    /// </summary>
    public void Create(ControllableCharacterBase _CharacterBase)
    {
        m_CharacterBase = _CharacterBase;
        m_BoneExtentConsiderList = new List<Transform>(8);

        m_RigidBody = _CharacterBase.GetComponent<Rigidbody>();
        if (m_RigidBody == null)
        {
            m_RigidBody = _CharacterBase.gameObject.AddComponent<Rigidbody>();
        }

        // Rotation is frozen so that collisions cannot spin the body; heading changes only through
        // MoveRotation in FixedUpdate. Gravity is off because FixedUpdate integrates its own
        // scaled gravity.
        m_RigidBody.constraints = RigidbodyConstraints.FreezeRotation;
        m_RigidBody.useGravity = false;
        m_RigidBody.interpolation = RigidbodyInterpolation.Interpolate;

        m_CapsuleCollider = _CharacterBase.GetComponent<CapsuleCollider>();

        m_CapsuleHeight = m_CapsuleCollider.height;
        m_CapsuleRadius = m_CapsuleCollider.radius;
        m_CapsuleCentre = m_CapsuleCollider.center;

        // An existing child named Slope Helper is reused. Otherwise a serialized object is
        // renamed, or a new one is made; Initialise parents it either way.
        GameObject SlopeHelper = _CharacterBase.gameObject.FindChildGameObjectByName("Slope Helper");
        if (SlopeHelper != null)
        {
            m_SlopeObject = SlopeHelper;
        }
        else
        {
            if (m_SlopeObject == null)
            {
                m_SlopeObject = new GameObject("Slope Helper");
            }
            else
            {
                m_SlopeObject.name = "Slope Helper";
            }
        }

        m_BlobShadowInstance = GameObject.Instantiate(Resources.Load(@"CharacterBlobShadow")) as GameObject;
        m_BlobShadowInstance.transform.SetParent(m_CharacterBase.transform);
        m_BlobShadowProjector = m_BlobShadowInstance.GetComponent<Projector>();
        m_BlobShadowProjector.farClipPlane = 2.0f;
        
        // Matched by partial name. AlignToSlope and ClearReferenceRotation write to this bone.
        m_ReferenceBone = _CharacterBase.gameObject.FindChildTransformContaining("Reference");

        // Push Pull Stuff
        m_PushPullInfo = new PushPullInfo();
    }

    public void Initialise(ControllableCharacterBase _CharacterBase)
    {
        m_CharacterControllerConfig = _CharacterBase.m_CharacterConfig.controller;
        // A far-away position and an out-of-range yaw make the first CalculateSlope see movement,
        // so it cannot take its early return.
        m_PreviousPosition = Vector3.one * 99999;
        m_PreviousYRotation = 999f;

        m_SlopeObject.transform.SetParent(m_CharacterBase.transform);
        m_SlopeObject.transform.localPosition = Vector3.zero;
        // The list is filled only once, so calling Initialise again does not add duplicate bones.
        SetupBoneExtentConsiderList();
        m_SlopeCalculated = false;

        m_RigidBody.velocity = Vector3.zero;
        m_RigidBody.isKinematic = false;

        m_YVelocity = m_GroundingYVelocity = 0.0f;

        // Push Pull Stuff
        m_PushPullInfo.m_IsActive = false;

        m_CapsuleCollider.isTrigger = false;
        m_CapsuleCollider.direction = (int)PhysicsUtil.CapsuleDirection.YAxis;
    }

    /// <summary>
    /// Makes the collider solid and hides the shadow until EnableBlobShadowProjector turns it on.
    /// </summary>
    public void InitialiseBlobShadowAndCollider()
    {
        m_CapsuleCollider.enabled = true;
        m_BlobShadowProjector.enabled = false;
        FixedUpdate(); // Required to get the correct ground height and slope
    }
    
    /// <summary>
    /// Bones named in the race config but missing from the hierarchy are skipped without error.
    /// </summary>
    private void SetupBoneExtentConsiderList()
    {
        if (m_BoneExtentConsiderList.Count > 0)
        {
            return;
        }

        int NumBoneExtents = m_CharacterBase.m_RaceConfig.boneExtents.Length;
        for (int i = 0; i < NumBoneExtents; i++)
        {
			Transform FoundTransform = m_CharacterBase.gameObject.FindChildTransformContaining(m_CharacterBase.m_RaceConfig.boneExtents[i]);
            if (FoundTransform != null)
            {
                m_BoneExtentConsiderList.Add(FoundTransform);
            }
        }
    }

    public void OnEnable()
    {
        // Registers the collider with the game's trigger list. OnDisable removes it again and
        // hides the shadow.
        GameCoreClient.Register(m_CapsuleCollider, triggers);
    }

    public void OnDisable()
    {
        GameCoreClient.UnRegister(m_CapsuleCollider);
        if (m_BlobShadowProjector != null)
        {
            m_BlobShadowProjector.enabled = false;
        }
    }

    /// <summary>
    /// Scales height by Scale.y and radius by Scale.x; a Y-axis capsule's height is kept at least
    /// one diameter. Example: height 2, radius 0.5, Scale.y 0.4 gives height 0.8, raised to 1.0, so
    /// the capsule top is at y 1.3.
    /// </summary>
    public void ScaleCollider(Vector3 Scale)
    {
        float ColliderHeight = m_CapsuleHeight * Scale.y;
        float ColliderRadius = m_CapsuleRadius * Scale.x;
        if (m_CapsuleCollider.direction == (int)PhysicsUtil.CapsuleDirection.YAxis)
        {
            ColliderHeight = ColliderHeight > (ColliderRadius * 2.0f) ? ColliderHeight : ColliderRadius * 2.0f;
        }
        else
        {
            ColliderHeight = ColliderRadius;
        }

        // With Scale.y 0.4 the local centre y rises by 0.45, since -0.3 + 0.3 / 0.4 = 0.45. With
        // Scale.y 1 the centre is unchanged.
        m_CapsuleCollider.center = m_CapsuleCentre.WithY(m_CapsuleCentre.y - 0.3f + (0.3f / Scale.y));
        m_CapsuleYOffset = 0.3f;
        m_CapsuleTop = Vector3.zero.WithY(ColliderHeight + 0.3f);
    }

    public void DisableCollisions()
    {
        m_CapsuleCollider.enabled = false;
    }

    public float CharacterRadius()
    {
        // Uses only the x scale, which matches the radius scaling in ScaleCollider.
        return m_CapsuleCollider.radius * m_CharacterBase.transform.localScale.x;
    }

    public void Teleport(Vector3 position)
    {
        // Send the trigger teleport call, this will push the PC out of any triggers
        triggers.Teleport(m_CapsuleCollider, position);
    }

    /// <summary>
    /// Clears velocity so no motion carries over. Setting m_WasOffScreen makes CalculateSlope
    /// bypass its movement check, and makes AlignToSlope snap rather than blend from the old pose.
    /// </summary>
    public void SetPositionAndRotation(Vector3 Position, Quaternion Rotation)
    {
        m_RigidBody.transform.position = Position;
        m_RigidBody.transform.rotation = Rotation;

        SetForwardRotation(Rotation.eulerAngles.y);
        m_CharacterBase.transform.position = Position;
        m_CharacterBase.transform.rotation = Rotation;

        m_YVelocity = 0.0f;
        m_Velocity = Vector3.zero;

        m_SlopeCalculated = false;
        m_WasOffScreen = true;
        CalculateSlope();
    }

    public void Move(Vector3 Velocity)
    {
        m_Velocity = Velocity;
    }

    public void SetForwardRotation(float ForwardRotation)
    {
        m_ForwardRotation = ForwardRotation;
    }

    /// <summary>
    /// With CheckDistanceReached, this reports false once the target distance is covered, even
    /// while the move is still decelerating.
    /// </summary>
    public bool IsPushedPulled(bool CheckDistanceReached = false)
    {
        if (m_PushPullInfo.m_IsActive == false)
        {
            return false;
        }

        if (CheckDistanceReached)
        {
            if (m_PushPullInfo.m_DistanceReached)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Push-pull runs first so its velocity and heading are used this step. Grounding runs before
    /// gravity so that a grounded body has its fall speed cleared.
    /// </summary>
    public void FixedUpdate()
    {
        if (IsPushedPulled())
        {
            HandlePushPull();
        }

        DoGrounding();

        if (IsGrounded == false)
        {
            // Example: gravity -9.81, gravityMult 2 and a step of 0.02 add -0.3924 per step while
            // airborne.
            m_YVelocity += (Physics.gravity.y * m_CharacterControllerConfig.gravityMult) * Time.fixedDeltaTime;
        }
        else
        {
            m_YVelocity = 0.0f;
        }

        m_RigidBody.velocity = m_Velocity.WithY(m_YVelocity + m_GroundingYVelocity);
        // Example: a current yaw of 350 and a target of 10 add 20, because DeltaAngle takes the
        // short way round.
        m_SlopeLerpRateMult += Mathf.Abs(Mathf.DeltaAngle(m_RigidBody.rotation.eulerAngles.y, m_ForwardRotation));
        m_RigidBody.MoveRotation(Quaternion.Euler(m_RigidBody.rotation.eulerAngles.WithY(m_ForwardRotation)));

        if (m_SlopeCalculated == false)
        {
            m_SlopeCalculated = true;
            CalculateSlope();
        }
    }

    /// <summary>
    /// Bone offsets from the root are rotated into character space, so z runs along the facing.
    /// Only z is tracked, and it starts at 1, so the result is never below 1.
    /// </summary>
    public void CalcBoneExtents()
    {
        int NumBoneExtents = m_BoneExtentConsiderList.Count;

        Vector3 Root = m_CharacterBase.VFXAttachBone(VFXAttachPoints.Root).position;
        Quaternion InvRotation = Quaternion.Inverse(m_CharacterBase.transform.rotation);
        m_BoneExtents = Vector3.one;

        for (int i = 0; i < NumBoneExtents; i++)
        {
            Vector3 LocalBonePosition = InvRotation * (m_BoneExtentConsiderList[i].position - Root);

            if (Mathf.Abs(LocalBonePosition.z) > m_BoneExtents.z)
            {
                m_BoneExtents.z = Mathf.Abs(LocalBonePosition.z);
            }
        }
    }

    private void UpdateBlobShadow()
    {
        CalcBoneExtents();
        float SizeOfCharacter = m_BoneExtents.z;

        if (m_BlobShadowProjector.enabled == true)
        {
            m_BlobShadowProjector.farClipPlane = m_CharacterBase.BlobShadowFarClipFade();
            m_BlobShadowProjector.fieldOfView = m_CharacterControllerConfig.shadowFOV;
            // The target is 0.75 plus the scale-normalised length times shadowLengthScalar. For
            // example, length 2, scale 1 and scalar 0.5 give a target of 1.75, approached at a
            // frame-compensated rate of 10.
            m_BlobShadowProjector.aspectRatio = Mathf.Lerp(m_BlobShadowProjector.aspectRatio, 0.75f + ((SizeOfCharacter / m_CharacterBase.transform.localScale.x) * m_CharacterControllerConfig.shadowLengthScalar), FloatExt.FrameCompensatedInterpRate(10.0f));
            // A pitch of 90 aims the projector straight down. The yaw follows the character,
            // offset by 90 degrees.
            m_BlobShadowInstance.transform.rotation = Quaternion.Euler(90.0f, m_CharacterBase.transform.rotation.eulerAngles.y + 90.0f, 0.0f);
            m_BlobShadowInstance.transform.position = m_CharacterBase.VFXAttachBone(VFXAttachPoints.Root).position.WithY(m_CharacterBase.transform.position.y + 1.0f + m_CharacterBase.BlobShadowYOffset());
        }
    }

    public void LateUpdate()
    {
        // Clearing the flag allows the next FixedUpdate to recalculate the slope.
        m_SlopeCalculated = false;
        UpdateBlobShadow();

        if (m_CharacterControllerConfig.alignToSlope)
        {
            AlignToSlope();
        }
    }

    /// <summary>
    /// Grounding is tested only while not rising; any upward velocity, such as a knockback arc, counts
    /// as airborne.
    /// </summary>
    private void DoGrounding()
    {
        if (m_YVelocity <= 0.0f)
        {
            // A body below the floor gives a negative height. That counts as grounded, and the
            // correction below then pushes it up.
            float Height = m_RigidBody.position.y - m_FloorHeight;
            m_IsGrounded = Height <= (m_CapsuleYOffset + m_CharacterControllerConfig.maxFloorHeightSnapDistance);

            if (m_IsGrounded)
            {
                // Example: y 1.0, floor 0.8, floorHeightLerp 10, step 0.02 give a lerp factor of
                // 0.2. NextHeight is 0.96, so the grounding velocity is -2 per second.
                float NextHeight = Mathf.Lerp(m_RigidBody.position.y, m_FloorHeight, m_CharacterControllerConfig.floorHeightLerp * Time.fixedDeltaTime);
                m_GroundingYVelocity = (NextHeight - m_RigidBody.position.y) / Time.fixedDeltaTime;
            }
            else
            {
                m_GroundingYVelocity = 0.0f;
            }
        }
        else
        {
            m_IsGrounded = false;
            m_GroundingYVelocity = 0.0f;
        }
    }

    private void CalculateSlope()
    {
        // Off screen, no slope is computed. The floor height is refreshed only if the config asks
        // for it; otherwise the last value stays.
        if (m_CharacterBase.IsOnScreen() == false)
        {
            if (m_CharacterControllerConfig.calcFloorHeightSeparately)
            {
                m_FloorHeight = PhysicsUtil.GetFloorHeight(m_RigidBody.position + (Vector3.up * 2.0f), Layers.TerrainMask, 5.0f, -1);
            }

            m_WasOffScreen = true;
            return;
        }

        // The calculation is skipped when the body moved less than 0.1 units and turned less than
        // 5 degrees, unless it was just off screen or has a jetpack equipped.
        if (m_WasOffScreen == false && m_CharacterBase.IsJetpackEquipped() == false)
        {
            Vector3 Delta = m_PreviousPosition - m_RigidBody.position;
            if (Delta.sqrMagnitude < 0.1f * 0.1f)
            {
                if (Mathf.Abs(FloatExt.ConstrainSignedAngle(m_RigidBody.rotation.eulerAngles.y - m_PreviousYRotation)) < 5.0f)
                {
                    return;
                }
            }
        }

        m_WasOffScreen = false;
        m_PreviousPosition = m_RigidBody.position;
        m_PreviousYRotation = m_RigidBody.rotation.eulerAngles.y;

        // Flat case: identity rotation, an up normal, and one floor probe under the body.
        if (m_CharacterBase.JetpackNoAlignToSlope() == true || m_CharacterControllerConfig.alignToSlope == false)
        {
            m_SlopeQ = Quaternion.identity;
            m_SlopeRotation = Vector3.zero;
            m_SlopeNormal = m_SlopeQ * Vector3.up;
            m_FloorHeight = PhysicsUtil.GetFloorHeight(m_RigidBody.position + (Vector3.up * 2.0f), Layers.TerrainMask, 5.0f, -1);
        }
        else
        {
            // The three probes sit 2 units above the body at world-axis offsets (back-left,
            // back-right, front) set by slopeCalcRadius. They do not depend on the character's
            // facing.
            Vector3 Point = m_RigidBody.position + (Vector3.up * 2.0f);

            Vector3 Bottom = PhysicsUtil.GetSlopeRaycastPosition(Point, -Vector3.forward + -Vector3.right, Layers.TerrainMask | Layers.NavMeshWallsMask, m_CharacterControllerConfig.slopeCalcRadius);
            Vector3 Top = PhysicsUtil.GetSlopeRaycastPosition(Point, -Vector3.forward + Vector3.right, Layers.TerrainMask | Layers.NavMeshWallsMask, m_CharacterControllerConfig.slopeCalcRadius);
            Vector3 Front = PhysicsUtil.GetSlopeRaycastPosition(Point, Vector3.forward, Layers.TerrainMask | Layers.NavMeshWallsMask, m_CharacterControllerConfig.slopeCalcRadius);

			// These raycasts are performed from a height of 2 units. The max distance is therefore set at at least 20 units
			// because on n64 ramps it is possible to load up 11 units up them. Ending up with required raycasts of max 2 + 11 + 7, so 20 should be plenty.
			float BottomHeight = PhysicsUtil.GetFloorHeight(Bottom, Layers.TerrainMask, 20.0f, -1);
            float TopHeight = PhysicsUtil.GetFloorHeight(Top, Layers.TerrainMask, 20.0f, -1);
            float FrontHeight = PhysicsUtil.GetFloorHeight(Front, Layers.TerrainMask, 20.0f, -1);

            // Calculate 3 heights
            // Compute the X and Z angle based on the results of the 'slope triangle'.
            float BackHeight = (BottomHeight + TopHeight) * 0.5f;

            // Example: back height 1.0, front 0.5, slopeCalcRadius 0.5 give atan(0.5 / 1) ≈ 26.6
            // degrees of pitch. Roll uses the right probe minus the left probe in the same way.
            float SlopeAngleX = Mathf.Atan((BackHeight - FrontHeight) / (m_CharacterControllerConfig.slopeCalcRadius * 2)) * Mathf.Rad2Deg;
            float SlopeAngleZ = Mathf.Atan((TopHeight - BottomHeight) / (m_CharacterControllerConfig.slopeCalcRadius * 2)) * Mathf.Rad2Deg;

            m_SlopeRotation = new Vector3(SlopeAngleX, 0.0f, SlopeAngleZ);
            m_SlopeQ = Quaternion.Euler(m_SlopeRotation);
            m_SlopeNormal = m_SlopeQ * Vector3.up;

            if (m_CharacterControllerConfig.calcFloorHeightSeparately)
            {
                // Raycast for the ground height at the centre of the capsule
                // This keeps it from sticking to the floor where possible, keeping the enemy further away from walls
                m_FloorHeight = PhysicsUtil.GetFloorHeight(m_RigidBody.position + (Vector3.up * 2.0f), Layers.TerrainMask, 5.0f, -1);
            }
            else
            {
                // Performed the original way, using the slope calculation heights
                m_FloorHeight = (FrontHeight + BackHeight + BottomHeight + TopHeight) * 0.25f;
            }
        }

        SetupSlopeObjectRotations();
    }

    private void AlignToSlope()
    {
        if (m_CharacterBase.IsOnScreen()) 
        {
            // Only pitch and roll are applied to the bone; yaw is dropped.
            Quaternion SlopeRotation = Quaternion.Euler(m_ModifiedSlopeRotation.WithY(0.0f));

            if (m_WasOffScreen == false)
            {
                // The boost starts after 20 degrees of accumulated turning. Example: 40 gives (40
                // - 20) / 10 = 2, so the blend runs at three times alignBlendRate.
                float mult = Mathf.Max((m_SlopeLerpRateMult - 20.0f) / 10.0f, 0.0f);
                mult = m_CharacterControllerConfig.alignBlendRate * (1.0f + mult);
                SlopeRotation = Quaternion.Lerp(m_LastReferenceBoneRotation, SlopeRotation, FloatExt.FrameCompensatedInterpRate(mult));
            }

            m_ReferenceBone.localRotation = m_LastReferenceBoneRotation = SlopeRotation;
        }

        // The decay runs even off screen, so turns made while hidden fade out.
        m_SlopeLerpRateMult = Mathf.Lerp(m_SlopeLerpRateMult, 0.0f, FloatExt.FrameCompensatedInterpRate(20.0f));
    }

    public void ClearReferenceRotation()
    {
        // Also resets the stored rotation, so the next blend starts from identity.
        m_ReferenceBone.localRotation = m_LastReferenceBoneRotation = Quaternion.identity;
    }

    private void SetupSlopeObjectRotations()
    {
        // Set the slope objects rotation
        m_SlopeObject.transform.rotation = Quaternion.Euler(m_SlopeRotation);
        // Yawing about the slope normal, not world up, keeps the heading in the slope's plane.
        m_SlopeObject.transform.Rotate(m_SlopeNormal, m_ForwardRotation, Space.World);
        m_ModifiedSlopeRotation = Vector3Ext.ConstrainSignedAngle(m_SlopeObject.transform.rotation.eulerAngles);
        // The weights scale the tilt; for example, alignPitchWeight 0.5 halves the pitch the bone
        // receives.
        m_ModifiedSlopeRotation.x *= m_CharacterControllerConfig.alignPitchWeight;
        m_ModifiedSlopeRotation.z *= m_CharacterControllerConfig.alignRollWeight;

    }

    public void EnableBlobShadowProjector(bool enable)
    {
        m_BlobShadowProjector.enabled = enable;
    }

    public void OnWillRenderObject()
    {
        // Show the shadow only while this character is being rendered, if the projector is enabled
        if (m_BlobShadowProjector.enabled)
        {
            m_BlobShadowInstance.SetActive(true);
        }
    }

    public void OnRenderObject()
    {
        m_BlobShadowInstance.SetActive(false);
    }

    /// <summary>
    /// Dead characters are ignored. Knockback always uses a speed of 15, and the final true marks
    /// the move as a knockback.
    /// </summary>
    public void InitiateKnockBack(Vector3 Origin, float Distance, ControllableCharacterBase Source, int OnCollideModule, int NoCollideModule)
    {
        // Prevent dead characters from being moved
        if (m_CharacterBase.IsDead())
        {
            return;
        }

        float Velocity = 15.0f;

        m_PushPullInfo.Setup(m_RigidBody.position, Origin, Velocity, Distance, Source, OnCollideModule, NoCollideModule, true);

        float T = Distance / Velocity;
        // Only the y part is used: 0.5 * g * gravityMult * T, which returns the body to launch
        // height after T. Example: distance 6 gives T 0.4; with g 9.81 and mult 2 the launch speed
        // is 3.924.
        Vector3 InitialYVelocity = (Vector3.forward * Distance + 0.5f*(Vector3.up * -Physics.gravity.y * m_CharacterControllerConfig.gravityMult) * T*T) / T;
        m_YVelocity = InitialYVelocity.y;

        m_CharacterBase.HandlePushPullInitiate(true);
    }

    public void InitiatePull(
        Vector3 Origin, 
        float Velocity, 
        float DistancePercentage, 
        ControllableCharacterBase Source, 
        int OnCollideModule, 
        int NoCollideModule, 
        float MinAnchorDelta,
        bool SubtractSourceWeaponRange,
        bool ApplyYVelocity)
    {
        // Prevent dead characters from being moved
        if (m_CharacterBase.IsDead())
        {
            return;
        }

        Vector3 Delta = Origin - m_RigidBody.position;
        // The full distance to Origin is scaled by DistancePercentage through Percent().
        float Distance = Delta.magnitude * DistancePercentage.Percent();

        float TotalRange = 0.0f;
        if (SubtractSourceWeaponRange && Source != null)
        {
            TotalRange = Source.CharacterAttachmentHandler().GetWeaponRange();
        }
        if (Source != null)
        {
            // If this char has a range modifier, then we need to take this into account
            TotalRange += Source.m_CharacterConfig.rangeModifier;
        }
        TotalRange += m_CharacterBase.m_CharacterConfig.rangeModifier;

        // The stop short of Origin is the sum of weapon range and both range modifiers, with a
        // floor of MinAnchorDelta + 0.8. Example: 10 units, range 1.5, MinAnchorDelta 0.5 give
        // max(1.5, 1.3) = 1.5, so the travel is 8.5.
        TotalRange = Mathf.Max(TotalRange, MinAnchorDelta + 0.8f);
        // The 0.001 floor keeps the distance, and so the arc time T, above zero.
        Distance = Mathf.Max(Distance - TotalRange, 0.001f);

        m_PushPullInfo.Setup(m_RigidBody.position, Origin, Velocity, Distance, Source, OnCollideModule, NoCollideModule, false);

        if (ApplyYVelocity)
        {
            float T = Distance / Velocity;
            Vector3 InitialYVelocity = (Vector3.forward * Distance + 0.5f*(Vector3.up * -Physics.gravity.y * m_CharacterControllerConfig.gravityMult) * T*T) / T;
            m_YVelocity = InitialYVelocity.y;
        }

        m_CharacterBase.HandlePushPullInitiate(false);
    }

    public void CancelPushPull()
    {
        // Vertical speed is left alone, so an airborne body keeps falling.
        m_PushPullInfo.m_IsActive = false;
        m_CharacterBase.HandlePushPullEnd();
        m_Velocity = Vector3.zero;
        // rigidbody velocity is set in next fixed update  
    }

    private void HandlePushPull()
    {
        // While paused, m_Velocity keeps its last value.
        if (GameCoreClient.IsGamePaused())
        {
            return;
        }

        Vector3 Delta = m_PushPullInfo.m_StartPosition - m_RigidBody.position;
        // Travel is measured horizontally, so a launch arc does not count toward the distance.
        float DistanceTravelled = Delta.MagnitudeXZ();

        if (m_PushPullInfo.m_DistanceReached == false)
        {
            // Arrival is within 0.1 units. Setting m_DistanceReached makes the no-collide module
            // fire at most once.
            if (DistanceTravelled >= (m_PushPullInfo.m_Distance - 0.1f))
            {
                if (m_PushPullInfo.m_NoCollideModule != 0)
                {
                    m_CharacterBase.AbilityEffectHandler().AddModuleExternal(null,
                        m_PushPullInfo.m_Source,
                        m_PushPullInfo.m_Origin,
                        Quaternion.identity,
                        m_PushPullInfo.m_NoCollideModule,
                        null,
                        -1);
                }

                m_PushPullInfo.m_DistanceReached = true;
            }
        }
        else
        {
            // After arrival the speed decays: slowly (rate 10) for knockback, quickly (rate 30)
            // for pulls. Below 0.5 the move ends.
            if (m_PushPullInfo.m_IsKnockBack)
            {
                // Enforce Velocity lerp to nothing
                m_PushPullInfo.m_Velocity = Mathf.Lerp(m_PushPullInfo.m_Velocity, 0.0f, FloatExt.FrameCompensatedInterpRate(10.0f));
            }
            else
            {
                m_PushPullInfo.m_Velocity = Mathf.Lerp(m_PushPullInfo.m_Velocity, 0.0f, FloatExt.FrameCompensatedInterpRate(30.0f));
            }

            if (Mathf.Abs(m_PushPullInfo.m_Velocity) < 0.5f)
            {
                CancelPushPull();
                return;
            }
        }

        Delta = m_PushPullInfo.m_Origin - m_RigidBody.position;
        // Heading is recomputed each step to face Origin; Atan2(x, z) makes +Z a yaw of 0. The
        // sign of the push-pull speed decides whether the body moves toward or away from Origin.
        m_ForwardRotation = Mathf.Atan2(Delta.x, Delta.z) * Mathf.Rad2Deg;

        Quaternion rot = Quaternion.Euler(0.0f, m_ForwardRotation, 0.0f);
        if (m_PushPullInfo.m_IsKnockBack)
        {
            m_Velocity = rot * Vector3.forward * m_PushPullInfo.m_Velocity;
        }
        else
        {
            // The speed is capped so that a step cannot overshoot. Example: distance 8.5,
            // travelled 8.3, step 0.02 give a cap of 10, so a speed of 20 becomes 10.
            float MaxVelocityToFit = (m_PushPullInfo.m_Distance - DistanceTravelled) / Time.fixedDeltaTime;
            float AppliedVelocity = Mathf.Min(m_PushPullInfo.m_Velocity, MaxVelocityToFit);
            m_Velocity = rot * Vector3.forward * AppliedVelocity;
        }
    }
}
