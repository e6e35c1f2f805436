/*
 * Defines a spherical trigger volume that steers the game camera while something is inside it. On
 * Awake it keeps exactly one trigger sphere collider, sized to m_Radius. A DefaultRotationModifier
 * trigger pushes its own rotation and camera distance straight into GameCoreClient.GameCamera on
 * entry and exit. FixedCamera and DistanceModifierBlend triggers only register and deregister
 * themselves; the camera's LateUpdate then reads their radii, distances and offsets and writes
 * back PositionInfluence and LookAtInfluence. The static gizmo helpers draw editor previews of the
 * resulting camera, and DefaultRotationModifier gizmo drawing also syncs the trigger onto a parent
 * CameraSplineTrigger.
 */
using UnityEngine;
using Framework;
using UnityEngine.UI;

public class CameraTrigger : MonoBehaviour
{
    /// <summary>
    /// Corners of the frustum schematic in camera-local space. Indices 0 to 3 form a 2 by 2 square
    /// at z = 0, and 4 to 7 form a 1 by 0.6 rectangle one unit behind it. OnDrawGizmos rotates them
    /// by the camera rotation and joins them as two rectangles plus four connecting edges, so the
    /// order of the points matters.
    /// </summary>
    public static Vector3[] m_CameraHandlePoints =
    {
        new Vector3(-1, -1, 0),
        new Vector3(1, -1, 0),
        new Vector3(1, 1, 0),
        new Vector3(-1, 1, 0),

        new Vector3(-0.5f, -0.3f, -1),
        new Vector3(0.5f, -0.3f, -1),
        new Vector3(0.5f, 0.3f, -1),
        new Vector3(-0.5f, 0.3f, -1),
    };
    /// <summary>
    /// Radius of the trigger sphere collider set in Awake. The camera also passes it as the outer
    /// radius when computing influence, and LinkTriggerToSpline copies it to the parent spline.
    /// </summary>
    [RangeAttribute(5, 200)]
    public float m_Radius = 20;

    /// <summary>
    /// Passed to the camera's influence calculation as the inner radius, and drawn in a darker
    /// shade than m_Radius.
    /// </summary>
    [RangeAttribute(5, 200)]
    public float m_InnerRadius = 10;

    /// <summary>
    /// For DefaultRotationModifier this becomes the camera's zoom distance. For FixedCamera it is
    /// the distance behind the trigger, and for DistanceModifierBlend the distance behind the
    /// target, at which the camera is placed.
    /// </summary>
    [RangeAttribute(5, 50)]
    public float m_CameraDistance = 15;

    /// <summary>
    /// Only FixedCamera uses this; it raises the camera position this many units above the trigger.
    /// </summary>
    public float m_Height = 10;

    public Color m_DebugColour = new Color(0.75f, 0.75f, 0.75f, 1);
    public enum CameraType
    {
        DefaultRotationModifier,
        FixedCamera,
        DistanceModifierBlend
    }

    public CameraType m_CameraType;
    /// <summary>
    /// Added to the trigger's world position without rotation, giving the FixedCamera look-at
    /// point.
    /// </summary>
    public Vector3 m_LookAtOffset = new Vector3();
    /// <summary>
    /// When set, entering a DefaultRotationModifier trigger calls Initialise on the camera, so its
    /// next LateUpdate snaps instead of smoothing.
    /// </summary>
    public bool m_BlendInstantly = false;

    /// <summary>
    /// Written by the camera every frame while this trigger is registered: -1 when the trigger
    /// contributes nothing, otherwise its influence this frame.
    /// </summary>
    private float m_PositionInfluence = 0;
    private float m_LookAtInfluence = 0;

    public float PositionInfluence
    {
        get { return m_PositionInfluence; }
        set { m_PositionInfluence = value; }
    }

    public float LookAtInfluence
    {
        get { return m_LookAtInfluence; }
        set { m_LookAtInfluence = value; }
    }

    /// <summary>
    /// Keeps the first SphereCollider and destroys the rest, or adds one when none exist. It then
    /// forces the collider to be a trigger centred on the object with radius m_Radius. Nothing here
    /// resizes the collider after Awake.
    /// </summary>
    void Awake()
    {
        SphereCollider[] sphereColliders = GetComponents<SphereCollider>();

        if (sphereColliders.Length > 1)
        {
            for (int u = 1; u < sphereColliders.Length; u++)
            {
                DestroyImmediate(sphereColliders[u]);
            }

            Debug.LogError("Camera trigger "+ gameObject.name + " has more than 1 sphere collider. Run: 'Tools -> Environment -> Fix Excess Fog And Camera Trigger Colliders'");
        }

        SphereCollider coll = (sphereColliders.Length == 0 ? gameObject.AddComponent<SphereCollider>() : sphereColliders[0]);

        coll.isTrigger = true;
        coll.radius = m_Radius;
        coll.center = Vector3.zero;

        enabled = true;
    }

    /// <summary>
    /// The entering collider is not inspected, so anything that fires the trigger counts. For
    /// FixedCamera and DistanceModifierBlend, the camera rejects a duplicate registration with an
    /// error log.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        switch (m_CameraType)
        {
            case CameraType.DefaultRotationModifier:
                {
                    GameCoreClient.GameCamera.SetCameraTargetRotation(transform.rotation.eulerAngles);
                    GameCoreClient.GameCamera.SetCurrentZoomDistance(m_CameraDistance);

                    if (m_BlendInstantly)
                    {
                        // Clears the camera's initialised flag, so the next LateUpdate copies the
                        // new pose directly.
                        GameCoreClient.GameCamera.Initialise();
                    }
                    break;
                }

            case CameraType.DistanceModifierBlend:
            case CameraType.FixedCamera:
                {
                    GameCoreClient.GameCamera.RegisterCameraTrigger(this);
                    break;
                }
        }
    }

    /// <summary>
    /// On exit, DefaultRotationModifier repeats the rotation and distance but has no instant-blend
    /// branch. The other types are removed from the camera's list, so they stop blending.
    /// </summary>
    void OnTriggerExit(Collider collider)
    {
        switch (m_CameraType)
        {
            case CameraType.DefaultRotationModifier:
                {
                    GameCoreClient.GameCamera.SetCameraTargetRotation(transform.rotation.eulerAngles);
                    GameCoreClient.GameCamera.SetCurrentZoomDistance(m_CameraDistance);
                    break;
                }

            case CameraType.DistanceModifierBlend:
            case CameraType.FixedCamera:
                {
                    GameCoreClient.GameCamera.DeregisterCameraTrigger(this);
                    break;
                }
        }
    }

    void OnDrawGizmos()
    {
        // Both blended types show their inner and outer spheres; the inner one uses the debug
        // colour moved a quarter of the way toward black.
        if (m_CameraType == CameraType.FixedCamera || m_CameraType == CameraType.DistanceModifierBlend)
        {
            Gizmos.color = Color.Lerp(m_DebugColour, Color.black, 0.25f);
            Gizmos.DrawWireSphere(transform.position, m_InnerRadius);

            Gizmos.color = m_DebugColour;
            Gizmos.DrawWireSphere(transform.position, m_Radius);

            if (m_CameraType == CameraType.FixedCamera)
            {
                // draw cross to denote look target
                Vector3 LookAt = transform.position + m_LookAtOffset;
                Gizmos.DrawLine(LookAt - Vector3.up, LookAt + Vector3.up);
                Gizmos.DrawLine(LookAt - Vector3.right, LookAt + Vector3.right);
                Gizmos.DrawLine(LookAt - Vector3.forward, LookAt + Vector3.forward);

                // render schematic of where camera will be
                Quaternion PlrCamRotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);

                // This is the same placement the camera uses for a FixedCamera trigger:
                // m_CameraDistance back along the trigger's yaw-only forward, then m_Height up.
                // Example: yaw 0, distance 15 and height 10 put the camera at position + (0, 10,
                // -15).
                Vector3 PlrCamPos = transform.position - PlrCamRotation * Vector3.forward * m_CameraDistance + Vector3.up * m_Height;

                Quaternion CamRotation = Quaternion.LookRotation(LookAt - PlrCamPos);

                // Drawn at the look-at point with the camera's view rotation, so its prongs open
                // back toward the camera.
                DrawArrowHandle(LookAt, CamRotation, 0.5f, m_DebugColour);

                // line between the 'target' (lookat) and the camera position
                Gizmos.DrawLine(LookAt, PlrCamPos);

                // render the camera's frustum
                Vector3[] frustumPoints = new Vector3[8];

                const int NUM_FRUST_POINTS = 8;
                for (int u = 0; u < NUM_FRUST_POINTS; u++)
                {
                    // Each frustum corner is an offset from the camera position, rotated into the
                    // view direction; both arrays must hold 8 points.
                    frustumPoints[u] = PlrCamPos + CamRotation * m_CameraHandlePoints[u];
                }

                Gizmos.DrawLine(frustumPoints[0], frustumPoints[1]);
                Gizmos.DrawLine(frustumPoints[1], frustumPoints[2]);
                Gizmos.DrawLine(frustumPoints[2], frustumPoints[3]);
                Gizmos.DrawLine(frustumPoints[3], frustumPoints[0]);

                Gizmos.DrawLine(frustumPoints[4], frustumPoints[5]);
                Gizmos.DrawLine(frustumPoints[5], frustumPoints[6]);
                Gizmos.DrawLine(frustumPoints[6], frustumPoints[7]);
                Gizmos.DrawLine(frustumPoints[7], frustumPoints[4]);

                Gizmos.DrawLine(frustumPoints[4], frustumPoints[0]);
                Gizmos.DrawLine(frustumPoints[5], frustumPoints[1]);
                Gizmos.DrawLine(frustumPoints[6], frustumPoints[2]);
                Gizmos.DrawLine(frustumPoints[7], frustumPoints[3]);
            }
        }
        else // DefaultRotationModifier
        {
            DrawCameraRotation(transform.position, transform.rotation.eulerAngles, m_DebugColour, m_Radius, true);
        }

        if (m_CameraType == CameraType.DefaultRotationModifier)
        {
            LinkTriggerToSpline();
        }
    }

    /// <summary>
    /// Draws five lines from Position. Each is the vector (0, -1, -4) scaled by Size and spun about
    /// the rotation's local z axis in 72 degree steps (360 / 5), forming a cone that opens backward
    /// from Position. Size 0.5 gives prongs about 2.06 long.
    /// </summary>
    public static void DrawArrowHandle(Vector3 Position, Quaternion Rotation, float Size, Color Colour)
    {
        Vector3 Prong = new Vector3(0, -1, -4) * Size;

        Gizmos.color = Colour;

        int NumProngs = 5;
        for (int u = 0; u < NumProngs; u++)
        {
            Quaternion ProngRot = Rotation * Quaternion.Euler(0, 0, 360 / NumProngs * u);
            Vector3 ProngPos = Position + ProngRot * Prong;

            Gizmos.DrawLine(Position, ProngPos);
        }
    }

    /// <summary>
    /// Shows pitch and yaw (roll is discarded) as a cross with unit arms, a line of length Radius +
    /// 4 along the facing direction, and a six-prong cone at its end. With DrawSphere set, the
    /// sphere is drawn first and the marker sits one Radius above Position, on top of it. With
    /// Radius 20 the line is 24 units long.
    /// </summary>
    public static void DrawCameraRotation(Vector3 Position, Vector3 Rotation, Color Colour, float Radius, bool DrawSphere)
    {
        Gizmos.color = Colour.WithA(1);

        Quaternion r = Quaternion.Euler(Rotation.x, Rotation.y, 0);

        if (DrawSphere)
        {
            Gizmos.DrawWireSphere(Position, Radius);
            Position += Vector3.up * Radius;
        }

        // draw cross at centre of sphere
        Vector3 DownAmount = r * Vector3.up;
        Vector3 RightAmount = r * Vector3.right;

        Gizmos.DrawLine(Position + DownAmount, Position - DownAmount);
        Gizmos.DrawLine(Position + RightAmount, Position - RightAmount);

        Vector3 ArrowEnd = Position + r * Vector3.forward * (Radius + 4);

        Gizmos.DrawLine(Position, ArrowEnd);

        Vector3 Direction = (ArrowEnd - Position).normalized;

        // render block representing up-ness
        Vector3 ProngPos = new Vector3(0, -1, -4) * 0.5f;
        Quaternion PositionRot = Quaternion.LookRotation(Direction);

        int NumProngs = 6;

        Vector3 Start = ArrowEnd + PositionRot * ProngPos;
        Vector3 Previous = Start;

        for (int u = 0; u < NumProngs; u++)
        {
            // Reuses r for each prong rotation; the cross has already been drawn, so the original
            // value is no longer needed. 360 / 6 gives 60 degree steps.
            r = PositionRot * Quaternion.Euler(0, 0, 360 / NumProngs * u);

            Vector3 ProngVector = r * ProngPos;

            Gizmos.DrawLine(ArrowEnd, ArrowEnd + ProngVector);
            // Each prong end is also joined to the previous one, and the DrawLine after the loop
            // closes the ring back to Start. The first of these lines has zero length, because
            // prong 0 ends at Start.
            Gizmos.DrawLine(Previous, ArrowEnd + ProngVector);

            Previous = ArrowEnd + ProngVector;
        }

        Gizmos.DrawLine(Previous, Start);
    }

    /// <summary>
    /// Acts only when the parent has an automated DefaultRotationModifier CameraSplineTrigger with
    /// an initialised player spline. This trigger counts as end 0 if it is the first entry of
    /// m_CameraRotationTriggers, otherwise as end 1. Both ends and the spline radius then take this
    /// trigger's m_Radius, and the spline updates its point for that end. Because OnDrawGizmos
    /// calls this method, it runs on every editor redraw.
    /// </summary>
    public void LinkTriggerToSpline()
    {
        if (transform.parent != null)
        {
            CameraSplineTrigger SplineTrigger = transform.parent.GetComponent<CameraSplineTrigger>();

            if (SplineTrigger != null && SplineTrigger.m_CameraType == CameraSplineTrigger.CameraType.DefaultRotationModifier && SplineTrigger.m_Automate)
            {
                int SplineRotTriggerIndex = (this == SplineTrigger.m_CameraRotationTriggers[0] ? 0 : 1);

                if (SplineTrigger.m_PlayerSpline != null && SplineTrigger.m_PlayerSpline.IsInitialised())
                {
                    // Both ends take the radius of whichever trigger was drawn last, which keeps
                    // them equal.
                    SplineTrigger.m_CameraRotationTriggers[0].m_Radius = SplineTrigger.m_CameraRotationTriggers[1].m_Radius = m_Radius;

                    SplineTrigger.m_SplineRadius = m_Radius;

                    SplineTrigger.m_PlayerSpline.UpdateCameraSplinePoint(this, SplineRotTriggerIndex);
                }
            }
        }
    }
}
