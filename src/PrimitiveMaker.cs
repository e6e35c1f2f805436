/*
 * Builds a procedural primitive mesh from the public settings, and rebuilds it whenever an
 * inspector value changes. CreateMesh picks a builder by m_type. Ring and Circle come straight
 * from MeshHelpers. The other types sample a 2D profile (a line, a box side or a circular
 * outline), sweep it along an array of OrientedPoint samples with SplineExtruder, and merge the
 * pieces with CombineMeshes into m_mesh. Every builder ends in UpdateMeshFilter. It copies m_mesh,
 * rotates the copy by m_rot, shifts it to the chosen pivot, optionally flips normals, and gives
 * the copy to the MeshFilter.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;
[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class PrimitiveMaker : MonoBehaviour
{
    /// <summary>
    /// Build-space result of the last build. UpdateMeshFilter gives the filter a transformed copy
    /// rather than this mesh, so rotation and pivot offsets never pile up across rebuilds.
    /// </summary>
    private Mesh m_mesh;
    /// <summary>
    /// Profile built most recently by ExtrudeLine or CreateSimpleExtrusion. Each call overwrites
    /// it, so it only holds the last strip or outline.
    /// </summary>
    private UIExtrudeShape m_shape;

    public enum PrimitiveType
    {
        Plane,
        Box,
        Pyramid,
        Cylinder,
        Cone,
        Ring,
        Circle,
        Tube,
        Torus,
        Sphere
    }
    /// <summary>
    /// Selects the builder that CreateMesh runs. Pyramid and Cone reuse the Box and Cylinder
    /// builders with a taper from 1 to 0.
    /// </summary>
    public PrimitiveType m_type = PrimitiveType.Box;

    public enum PivotTypeX
    {
        Left,
        Centre,
        Right
    }
    public enum PivotTypeY
    {
        Bottom,
        Centre,
        Top
    }
    public enum PivotTypeZ
    {
        Back,
        Centre,
        Front
    }
    /// <summary>
    /// GetPivotTranslation reads these after the m_rot rotation, so they refer to the rotated
    /// bounds.
    /// </summary>
    public PivotTypeX m_pivotX = PivotTypeX.Centre;
    public PivotTypeY m_pivotY = PivotTypeY.Centre;
    public PivotTypeZ m_pivotZ = PivotTypeZ.Centre;

    /// <summary>
    /// Inner radius of a partial sphere. CreateMesh clamps it to m_SphereRadius, and ExtrudeSphere
    /// ignores it once m_SphereAngle reaches 180.
    /// </summary>
    [Range(0.0f, 10.0f)]
    public float m_SphereInner = 0;

    /// <summary>
    /// Sweep in degrees from the bottom pole. A value of 180 closes the sphere at the top pole;
    /// smaller values stop at a lower latitude.
    /// </summary>
    [Range(0.0f, 180)]
    public float m_SphereAngle = 180;
    [Range(0.01f, 10)]
    public float m_SphereRadius = 1.0f;
    /// <summary>
    /// Used as the number of profile divisions around the axis. CreateSphereExtrudePath halves it
    /// for the number of latitude steps.
    /// </summary>
    [Range(3, 100)]
    public int m_SphereSegments = 16;
    /// <summary>
    /// Applied last in UpdateMeshFilter, to the pivoted copy only.
    /// </summary>
    public bool m_FlipNormals = false;
    /// <summary>
    /// Passed to every SplineExtruder.Extrude call in this class.
    /// </summary>
    public bool m_RecalcNormals = true;
    public bool m_SaveNormals = true;
    
    /// <summary>
    /// Box and plane extents. m_ysize is also the straight length of tubes, cylinders and cones.
    /// </summary>
    [Range(0.0f, 2048.0f)]
    public float m_xsize = 1.0f;
    [Range(0.0f, 2048.0f)]
    public float m_ysize = 1.0f;
    [Range(0.0f, 2048.0f)]
    public float m_zsize = 1.0f;
    /// <summary>
    /// Segment counts per axis. m_yseg is also the number of path steps for tubes, cylinders and
    /// cones, giving m_yseg + 1 rings.
    /// </summary>
    [Range(1.0f, 100)]
    public int m_xseg = 1;
    [Range(1.0f, 100)]
    public int m_yseg = 1;
    [Range(1.0f, 100)]
    public int m_zseg = 1;
    /// <summary>
    /// Euler rotation in degrees, applied to the finished mesh in UpdateMeshFilter before the pivot
    /// offset is measured.
    /// </summary>
    public Vector3 m_rot = Vector3.zero;
    /// <summary>
    /// Radius of the circle that the torus section travels around.
    /// </summary>
    [Range(0.0f, 50.0f)]
    public float m_torusradius = 0.5f;
    /// <summary>
    /// Radius of the torus section; ExtrudeTorus uses it as the outer radius.
    /// </summary>
    [Range(0.001f, 10.0f)]
    public float m_coneradius = 0.1f;
    /// <summary>
    /// Number of steps along the torus sweep.
    /// </summary>
    [Range(1.0f, 100)]
    public int m_torussegments = 32;
    /// <summary>
    /// Number of profile divisions around the torus section.
    /// </summary>
    [Range(3.0f, 100)]
    public int m_conesegments = 8;
    /// <summary>
    /// Torus sweep in degrees. Below 360, ExtrudeTorus adds end caps.
    /// </summary>
    [Range(0.5f, 360.0f)]
    public float m_torusangle = 360.0f;

    /// <summary>
    /// When false, Box, Tube, Cylinder and Torus use the constant curve m_LinearScaleCurve_1_1
    /// instead of m_UserScaleCurve.
    /// </summary>
    public bool m_UseScaleCurve = false;
    /// <summary>
    /// Evaluated at t from 0 to 1 along the path. Its value becomes the uniform scale of each
    /// profile ring.
    /// </summary>
    public AnimationCurve m_UserScaleCurve = AnimationCurve.Linear(0, 1, 1, 1);
    /// <summary>
    /// Falls from 1 at the path start to 0 at its end. With it, Pyramid and Cone collapse to a
    /// point at the far end and their cap there is cleared.
    /// </summary>
    private AnimationCurve m_LinearScaleCurve_1_0 = AnimationCurve.Linear(0, 1, 1, 0);
    private AnimationCurve m_LinearScaleCurve_1_1 = AnimationCurve.Linear(0, 1, 1, 1);
    /// <summary>
    /// Bend in degrees for Tube, Cylinder and Cone paths; zero keeps the path straight.
    /// </summary>
    [Range(-360.0f, 360.0f)]
    public float m_BendAngle = 0.0f;

    /// <summary>
    /// Arc in degrees covered by the circular profile. Below 360, _ExtrudeTube builds an open,
    /// wedge-shaped outline.
    /// </summary>
    [Range(0.0f, 360.0f)]
    public float m_Angle = 360.0f;
    [Range(0.0f, 360.0f)]
    public float m_AngleOffset = 0.0f;
    /// <summary>
    /// Profile divisions for Ring, Circle, Tube, Cylinder and Cone.
    /// </summary>
    [Range(3, 100)]
    public int m_Divisions = 16;

    /// <summary>
    /// Stretches the circular profile per axis, which gives elliptical sections.
    /// </summary>
    [Range(0.0f, 10.0f)]
    public float m_ScaleX = 1;

    [Range(0.0f, 10.0f)]
    public float m_ScaleY = 1;

    /// <summary>
    /// Inner radius for Ring and Tube. CreateMesh clamps it to at most m_Outer.
    /// </summary>
    [Range(0.0f, 10.0f)]
    public float m_Inner = 0.5f;
  
    [Range(0.0f, 10.0f)]
    public float m_Outer = 1.0f;

    /// <summary>
    /// Passed to every shape-creation call in this class.
    /// </summary>
    private float m_HardEdgeAngleTolerance = 45.0f;

    /// <summary>
    /// Adds end rings to Tube, Cylinder, Cone and Sphere. The torus decides its caps from
    /// m_torusangle instead.
    /// </summary>
    public bool m_Caps = true;

    // Start is called before the first frame update
    void     Start()
    {
    }
 
    /// <summary>
    /// Unity calls this when a value changes in the inspector, so each edit rebuilds the mesh at
    /// once.
    /// </summary>
    public void OnValidate()
    {
        CreateMesh(false);
    }
    public void CreateMesh(bool FinalBake)
    {
        // Clamping happens before any builder runs and is written back to the fields. For example,
        // inner 1.5 with outer 1 becomes 1.
        if(m_Inner> m_Outer)
        {
            m_Inner = m_Outer;
        }
        if(m_SphereInner > m_SphereRadius)
        {
            m_SphereInner = m_SphereRadius;
        }
        // The user curve applies only when enabled. Otherwise a constant scale of 1 keeps every
        // ring full size.
        AnimationCurve cc = m_UseScaleCurve?m_UserScaleCurve: m_LinearScaleCurve_1_1;
       
        // Plane matches none of the later branches, so only ExtrudePlane runs for it.
        if(m_type == PrimitiveType.Plane)
        {
            ExtrudePlane();
        }
        if (m_type == PrimitiveType.Box)
        {

            ExtrudeBox(cc);

        }
        else if(m_type == PrimitiveType.Pyramid)
        {
            // A box whose rings shrink from full size at the bottom to nothing at the top.
            ExtrudeBox(m_LinearScaleCurve_1_0);
        }
        else
        if(m_type == PrimitiveType.Ring)
        {
            // Ring and Circle are flat meshes built in one call, with no path or scale curve.
            m_mesh = MeshHelpers.CreateRingMesh(m_Inner, m_Outer, false, m_Divisions, m_AngleOffset, m_Angle, m_ScaleX, m_ScaleY);
            UpdateMeshFilter();
        }
        else if (m_type == PrimitiveType.Circle)
        {
            m_mesh = MeshHelpers.CreateCircleMesh(m_Outer, false, m_Divisions, m_AngleOffset, m_Angle, m_ScaleX, m_ScaleY);
            UpdateMeshFilter();
        }
        else if(m_type == PrimitiveType.Tube)
        {
            ExtrudeTube(m_Inner,m_Outer, cc);
        }
        else if(m_type == PrimitiveType.Cylinder)
        {
            // A zero inner radius makes _ExtrudeTube build a solid outline with no inner wall.
            ExtrudeTube(0, m_Outer, cc);

        }
        else if (m_type == PrimitiveType.Cone)
        {
            // Same as the cylinder, but the rings taper to zero at the path end.
            ExtrudeTube(0, m_Outer, m_LinearScaleCurve_1_0);

        }
        else if(m_type == PrimitiveType.Torus)
        {
            ExtrudeTorus(cc);
        }
        else if(m_type == PrimitiveType.Sphere)
        {
            ExtrudeSphere(cc);
        }
    }

        /// <summary>
        /// Sweeps one straight strip, from (+x/2, 0) to (-x/2, 0), along a z path of m_zseg steps.
        /// The path has no rotation and scale 1, giving a single-sided grid of m_xseg by m_zseg
        /// segments.
        /// </summary>
        public void ExtrudePlane()
        {
            Vector2[] VertsArray = new Vector2[4];
            VertsArray[0] = new Vector2(-m_xsize * 0.5f, -m_zsize*0.5f);
            VertsArray[1] = new Vector2(+m_xsize*0.5f, -m_zsize*0.5f);
            VertsArray[2] = new Vector2(+m_xsize * 0.5f, 0);
            VertsArray[3] = new Vector2(-m_xsize * 0.5f, 0);
        Vector3 Start = new Vector3(0, 0, -m_zsize * 0.5f);
        Vector3 End = new Vector3(0, 0, m_zsize * 0.5f);
        

        OrientedPoint[] YPath = CreateExtrudePath(m_zseg, Start, End, new Vector3(0, 0, 0), null); 
         if (m_mesh == null)
            {
                m_mesh = new Mesh();
            }
            m_mesh.Clear();
        m_mesh = ExtrudeLine(VertsArray[2], VertsArray[3], m_xseg, YPath);
        UpdateMeshFilter();
    }

    /// <summary>
    /// Builds a box from four side strips swept up the y axis plus two flat caps, each its own
    /// mesh, and merges the six. The scale curve shrinks the side rings along y, which is how
    /// Pyramid tapers.
    /// </summary>
    public void ExtrudeBox(AnimationCurve ScaleCurve)
    {
        Vector3 Start = new Vector3(0, -m_ysize*0.5f, 0);
        Vector3 End = new Vector3(0, m_ysize*0.5f, 0);


        // The (270,0,0) rotation turns the profile plane so the rings stack along y. Each ring
        // takes the curve's value at its fraction of the height.
        OrientedPoint[] YPath = CreateExtrudePath(m_yseg, Start, End, new Vector3(270, 0, 0), ScaleCurve);
        Vector2[] VertsArray = new Vector2[4];
        VertsArray[0] = new Vector2(-m_xsize*0.5f, -m_zsize*0.5f);
        VertsArray[1] = new Vector2(+m_xsize*0.5f, -m_zsize*0.5f);
        VertsArray[2] = new Vector2(+m_xsize*0.5f, m_zsize*0.5f);
        VertsArray[3] = new Vector2(-m_xsize*0.5f, m_zsize*0.5f);
        int num_meshes = 6;
        Mesh[] cache = new Mesh[num_meshes];
        CombineInstance[] cinstance = new CombineInstance[num_meshes];

        // Sides run corner to corner in the order 0-1-2-3-0. Edges along x are split m_xseg times
        // and edges along z m_zseg times.
        cache[0] = ExtrudeLine(VertsArray[0], VertsArray[1], m_xseg, YPath);
        cache[1] = ExtrudeLine(VertsArray[1], VertsArray[2], m_zseg, YPath);
        cache[2] = ExtrudeLine(VertsArray[2], VertsArray[3], m_xseg, YPath);
        cache[3] = ExtrudeLine(VertsArray[3], VertsArray[0], m_zseg, YPath);

        // The top cap has to match the last ring, so its strip is sized by the curve at t = 1. A
        // pyramid gives 0 here.
        float scale = ScaleCurve.Evaluate(1);
        Start = new Vector3(0, 0, -m_zsize*0.5f * scale);
        End = new Vector3(0, 0, m_zsize*0.5f * scale);
        OrientedPoint[] YPath2 = CreateExtrudePath(m_zseg, Start, End, new Vector3(0, 0, 0), null);
        Vector2 Start2 = new Vector2(m_xsize*0.5f * scale, m_ysize*0.5f);
        Vector2 End2 = new Vector2(-m_xsize*0.5f * scale, m_ysize*0.5f);
        cache[4] = ExtrudeLine(Start2, End2, m_xseg, YPath2);
        // A zero or negative scale gives a degenerate cap. The cap is emptied but kept, so the
        // combine count stays at six.
        if (scale <= 0)
        {
            cache[4].Clear();
        }
        // The bottom cap uses t = 0 and runs in the opposite x direction to the top strip.
        scale = ScaleCurve.Evaluate(0);
        Start = new Vector3(0, 0, -m_zsize*0.5f * scale);
        End = new Vector3(0, 0, m_zsize*0.5f * scale);
        OrientedPoint[] YPath3 = CreateExtrudePath(m_zseg, Start, End, new Vector3(0, 0, 0), null);
        Start2 = new Vector2(-m_xsize*0.5f * scale, -m_ysize*0.5f);
        End2 = new Vector2(m_xsize*0.5f * scale, -m_ysize*0.5f);
        cache[5] = ExtrudeLine(Start2, End2, m_xseg, YPath3);
        if (scale <= 0)
        {
            cache[5].Clear();
        }

        for (int i = 0; i < num_meshes; i++)
        {
            cinstance[i].mesh = cache[i];
            // Identity transforms, because every piece is already built in the box's own space.
            cinstance[i].transform = Matrix4x4.identity;
        }
        // Combine meshes into 1
        if (m_mesh == null)
            {
                m_mesh = new Mesh();
            }
            m_mesh.Clear();
            // With default arguments, all six pieces merge into a single submesh.
            m_mesh.CombineMeshes(cinstance);
            UpdateMeshFilter();
        

    }


        /// <summary>
        /// Samples ndiv + 1 evenly spaced points from Start to End, both ends included. It turns
        /// them into an open line shape and sweeps it along path into a new mesh for the caller.
        /// For example, ndiv 2 from (0,0) to (2,0) gives points at x 0, 1 and 2.
        /// </summary>
        public Mesh ExtrudeLine(Vector2 Start, Vector2 End, int ndiv, OrientedPoint[] path)
        {
            Mesh temp = new Mesh();
            temp.Clear();
            List<Vector2> VertsList = new List<Vector2>();
            for (int i = 0; i < ndiv + 1; i++)
            {
                float tt = 1.0f / ndiv * i;
                Vector2 pos = Vector2.Lerp(Start, End, tt);
                VertsList.Add(pos);
            }
            bool fromcentre = false;
            float weighting = 0.0f;
            float minnormdot = 1;
            float uscale = 1.0f;
            m_shape = UIExtrudeShape.CreateShapeFromLine(VertsList.ToArray(), m_HardEdgeAngleTolerance, weighting, minnormdot, fromcentre);
            SplineExtruder.Extrude(temp, m_shape, path, true, uscale, m_RecalcNormals);
            return temp;
        }

        public Vector2[] GetVertsArray()
        {
            Vector2[] VertsArray = CreateBoxShape(m_xsize, m_zsize, m_xseg, m_zseg);
            return VertsArray;
        }

        /// <summary>
        /// Walks the rectangle counterclockwise from the (-x, -z) corner and leaves off each edge's
        /// end point, so every corner appears once. The result has 2*xseg + 2*zseg points, for
        /// example 4 with one segment per edge.
        /// </summary>
        public Vector2[] CreateBoxShape(float xsize, float zsize, int xseg, int zseg)
        {
            List<Vector2> VertsList = new List<Vector2>();
            // create corner points of starting shape
            Vector2[] Vertcache = new Vector2[4];
            Vertcache[0] = new Vector2(-xsize * 0.5f, -zsize * 0.5f);
            Vertcache[1] = new Vector2(+xsize * 0.5f, -zsize * 0.5f);
            Vertcache[2] = new Vector2(+xsize * 0.5f, zsize * 0.5f);
            Vertcache[3] = new Vector2(-xsize * 0.5f, zsize * 0.5f);
            // create verts between corners with specified seg counts
            AddLine(VertsList, Vertcache[0], Vertcache[1], xseg, true);
            AddLine(VertsList, Vertcache[1], Vertcache[2], zseg, true);
            AddLine(VertsList, Vertcache[2], Vertcache[3], xseg, true);
            AddLine(VertsList, Vertcache[3], Vertcache[0], zseg, true);

            return VertsList.ToArray();
        }
        /// <summary>
        /// Adds ndiv + 1 interpolated points, or only the first ndiv when skiplast is set, so
        /// consecutive edges can share their joining point.
        /// </summary>
        public void AddLine(List<Vector2> VertsList, Vector2 Start, Vector2 End, int ndiv, bool skiplast)
        {
            for (int i = 0; i < ndiv + 1; i++)
            {
                if (skiplast && i == ndiv)
                {
                    return;
                }

                float tt = 1.0f / ndiv * i;
                Vector2 pos = Vector2.Lerp(Start, End, tt);
                VertsList.Add(pos);
            }
        }


        /// <summary>
        /// Returns ndiv + 1 samples from End to Start, either on a straight line or on a circular
        /// arc. Scale comes from the curve at each sample's fraction, or stays 1 when the curve is
        /// null.
        /// </summary>
        public static OrientedPoint[] CreateBentExtrudePath(int ndiv, Vector3 Start, Vector3 End, AnimationCurve ScaleCurve, float BendAngle)
        {
            OrientedPoint[] OrientedPoints = new OrientedPoint[ndiv + 1];

            float angleinradians = BendAngle * Mathf.Deg2Rad;
            float distbetween = Mathf.Abs(Start.y - End.y);
            // The radius makes the arc's length equal the straight distance. For example, length 2
            // bent 90 degrees gives 2 / (pi/2), about 1.27.
            float radius =  distbetween / angleinradians;
            float angdelta = angleinradians / ndiv;
            // use to offset point so rotation happens around start
            Vector3 centre = new Vector3(radius, distbetween*0.5f, 0);
            
            for (int i = 0; i < ndiv + 1; i++)
            {
                float tt = 1.0f / ndiv * i;
                if (BendAngle == 0)
                {
                    // This straight bit gets around NaN problem with casclulating tangent on circle later
                    OrientedPoints[i].position = Vector3.Lerp(End, Start, tt);
                    // Forward follows travel from End to Start. Up is perpendicular to both
                    // forward and world z, and side serves as the LookRotation up hint. With
                    // ExtrudeTube's arguments the path rises from -y/2 to +y/2.
                    Vector3 forward = (Start - End).normalized;
                    Vector3 up = Vector3.Cross(Vector3.forward, forward).normalized;
                    Vector3 side = Vector3.Cross(forward, up);
                    Quaternion orientation = Quaternion.LookRotation(forward, side);   
                    OrientedPoints[i].rotation = orientation;
                    
                }
                else
                {
                    Vector3 CirclePos = Vector3.zero;
                    // Sample i sits angdelta * i radians along the circle. The ref argument
                    // receives the direction used as forward below.
                    Vector3 pos = MeshHelpers.GetCirclePosAndTan(angdelta * i, radius, ref CirclePos);
                    pos -= centre;
                    OrientedPoints[i].position = pos;

                    // get orientation from tangent
                    Vector3 forward = CirclePos;
                    Vector3 up = Vector3.Cross(Vector3.forward, forward).normalized;
                    Vector3 side = Vector3.Cross(forward, up);
                    Quaternion orientation = Quaternion.LookRotation(forward, side);

                    OrientedPoints[i].rotation = orientation;
                }
                OrientedPoints[i].scale = 1.0f;
                if (ScaleCurve != null)
                {
                    OrientedPoints[i].scale = ScaleCurve.Evaluate(tt);
                }
            }

            return OrientedPoints;
        }



        /// <summary>
        /// Builds a straight path of ndiv + 1 samples that all share the orientation Euler(rot).
        /// For example, ndiv 2 from y -0.5 to 0.5 gives samples at -0.5, 0 and 0.5, with curve t
        /// values 0, 0.5 and 1.
        /// </summary>
        public OrientedPoint[] CreateExtrudePath(int ndiv, Vector3 Start, Vector3 End, Vector3 rot, AnimationCurve ScaleCurve)
        {
            OrientedPoint[] OrientedPoints = new OrientedPoint[ndiv + 1];
            Quaternion orientation = Quaternion.Euler(rot);
            for (int i = 0; i < ndiv + 1; i++)
            {
                float tt = 1.0f / ndiv * i;
                OrientedPoints[i].position = Vector3.Lerp(Start, End, tt);
                OrientedPoints[i].rotation = orientation;
                OrientedPoints[i].scale = 1.0f;
                if (ScaleCurve != null)
                {
                    OrientedPoints[i].scale = ScaleCurve.Evaluate(tt);
                }
            }

            return OrientedPoints;
        }


        /// <summary>
        /// Sweeps the closed box outline from GetVertsArray up the y axis in one piece, straight
        /// into m_mesh, with no caps and no scale curve.
        /// </summary>
        void CreateSimpleExtrusion()
        {
            // create shape for extruding
            Vector2[] VertsArray = GetVertsArray();
            bool fromcentre = false;
            float weighting = 0.0f;
            float minnormdot = 1;
            m_shape = UIExtrudeShape.CreateShapeFromNGon(VertsArray, m_HardEdgeAngleTolerance, weighting, minnormdot, fromcentre);
            Vector3 Start = new Vector3(0, -m_ysize*0.5f, 0);
            Vector3 End = new Vector3(0, m_ysize*0.5f, 0);


            OrientedPoint[] YPath = CreateExtrudePath(m_yseg, Start, End, new Vector3(270, 0, 0), null);
            if (m_mesh == null)
            {
                m_mesh = new Mesh();
            }
            m_mesh.Clear();
            float uscale = 1.0f;
            SplineExtruder.Extrude(m_mesh, m_shape, YPath, true, uscale, m_RecalcNormals);
            UpdateMeshFilter();

        }

        /// <summary>
        /// Does nothing when the GameObject has no MeshFilter.
        /// </summary>
        void UpdateMeshFilter()
        {
            MeshFilter m_filter = GetComponent<MeshFilter>();
            if (m_filter != null)
            {
                // this feels really cheesy but is the easiest way to set the pivot point
                // yay for CombineMeshes!

                // need to remember original m_mesh because we're about to use it
                // and we need to be able to re-use after
                CombineInstance[] combine = new CombineInstance[1];
                combine[0].mesh = m_mesh;
                Mesh mesh2 = new Mesh();
                Mesh mesh3 = new Mesh();
                // we need to rotate to the pivot position first
                combine[0].transform = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(m_rot), Vector3.one);
                // Both flags are true, so mesh2 is a single submesh with m_rot baked into its
                // vertices.
                mesh2.CombineMeshes(combine, true, true);
                // reusing combine after
                // get centre position, after rotation fun..
                mesh2.RecalculateBounds();
                combine[0].mesh = mesh2;                
                // The offset is measured on the rotated bounds, so changing m_rot can change how
                // far the pivot moves.
                Vector3 vpivot = GetPivotTranslation(mesh2.bounds, m_pivotX, m_pivotY, m_pivotZ);
                combine[0].transform = Matrix4x4.TRS(vpivot, Quaternion.identity, Vector3.one);
                mesh3.CombineMeshes(combine, true, true);
                if (m_FlipNormals)
                {
                    // Flipping happens after pivoting, so it affects only the copy given to the
                    // filter.
                    mesh3 = MeshHelpers.FlipMeshNormals(mesh3);
                }

                // all that for that!
                m_filter.sharedMesh = mesh3;
            }
        }
        /// <summary>
        /// Returns half the bounds size per axis: positive for Left, Bottom and Back, negative for
        /// Right, Top and Front, and zero for Centre. It reads only the size, not bounds.center.
        /// For example, width 2 with Left gives x +1, which puts the left edge at the origin for a
        /// mesh spanning -1 to 1.
        /// </summary>
        public Vector3 GetPivotTranslation(Bounds bounds, PrimitiveMaker.PivotTypeX pivotX, PrimitiveMaker.PivotTypeY pivotY, PrimitiveMaker.PivotTypeZ pivotZ)
        {
            Vector3 pivot = Vector3.zero;
            Vector3 size = bounds.size;
            if (pivotX == PivotTypeX.Left)
            {
                pivot.x = size.x * 0.5f;
            }
            else if (pivotX == PivotTypeX.Right)
            {
                pivot.x = -size.x * 0.5f;
            }
            if (pivotY == PivotTypeY.Bottom)
            {
                pivot.y = size.y * 0.5f;
            }
            else if (pivotY == PivotTypeY.Top)
            {
                pivot.y = -size.y * 0.5f;
            }
            if (pivotZ == PivotTypeZ.Back)
            {
                pivot.z = size.z * 0.5f;
            }
            else if (pivotZ == PivotTypeZ.Front)
            {
                pivot.z = -size.z * 0.5f;
            }
            return pivot;
        }
        /// <summary>
        /// Sweeps a circular profile along a vertical path whose ring scales trace a semicircle.
        /// The outer radius 1 therefore becomes m_SphereRadius times the sine of each latitude.
        /// </summary>
        public void ExtrudeSphere(AnimationCurve ScaleCurve)
        {
            OrientedPoint[] YPath = CreateSphereExtrudePath(m_SphereSegments, ScaleCurve);
            bool caps = m_Caps;
            float inner = m_SphereInner;
            float radius = m_SphereRadius;
            // A full sphere has no inner shell. Otherwise inner is divided by the radius, because
            // the path scale already multiplies by it; for example, inner 1 with radius 2 becomes
            // 0.5.
            if (m_SphereAngle >= 180.0f)
            {                
                inner = 0;
            }
            else
            {
                
                inner /= radius;
            }
            _ExtrudeTube(inner, 1.0f, ScaleCurve, YPath, m_SphereSegments, caps);
        }
        /// <summary>
        /// Halves the division count, rounding up, for the latitude steps: 16 becomes 8 and 17
        /// becomes 9. Sample i sits at angle i * angdelta from the bottom pole, at height -cos
        /// times the radius, with ring scale radius * sin. With 180 degrees and 8 steps, the end
        /// rings have scale 0 and ring 4 sits at height 0 with full radius.
        /// </summary>
        public OrientedPoint[] CreateSphereExtrudePath(int ndiv, AnimationCurve ScaleCurve)
        {

            ndiv = (ndiv+1) / 2;
            float angleinradians = m_SphereAngle * Mathf.Deg2Rad;
            float angdelta = angleinradians / ndiv;

            OrientedPoint[] OrientedPoints = new OrientedPoint[ndiv + 1];

            Vector3 Start = new Vector3(0, -m_SphereRadius * 0.5f, 0);
            Vector3 End = new Vector3(0, m_SphereRadius * 0.5f, 0);
            // Start and End only set the shared +y forward direction; positions come from the
            // cosine below.
            Vector3 forward = (End - Start).normalized;
            for (int i = 0; i < ndiv + 1; i++)
            {
                Vector3 pos = Vector3.zero;


                pos.y = -Mathf.Cos(angdelta * i);
                pos.y *= m_SphereRadius;
                OrientedPoints[i].position = pos;
                Vector3 up = Vector3.Cross(Vector3.forward, forward).normalized;
                Vector3 side = Vector3.Cross(forward, up);
                Quaternion orientation = Quaternion.LookRotation(forward, side);
                OrientedPoints[i].rotation = orientation;
                
                float height = Mathf.Sin(angdelta * i);
                OrientedPoints[i].scale = m_SphereRadius * height;
                
            }
             
            return OrientedPoints;
        }

        /// <summary>
        /// Sweeps a solid circular section of radius m_coneradius around the torus path. Caps are
        /// added only when the sweep stops short of a full turn.
        /// </summary>
        public void ExtrudeTorus(AnimationCurve ScaleCurve)
        {
            float inner = 0;
            float outer = m_coneradius;
            OrientedPoint[] YPath = CreateCircleExtrudePath(m_torussegments, ScaleCurve);
            bool caps = false;
            if (m_torusangle < 360)
            {
                caps = true;
            }
            _ExtrudeTube(inner, outer, ScaleCurve, YPath, m_conesegments, caps);
        }

        public OrientedPoint[] CreateCircleExtrudePath(int ndiv, AnimationCurve ScaleCurve)
        {
            // Places ndiv + 1 samples on a circle of radius m_torusradius, angdelta radians apart,
            // each oriented along the direction returned through the ref argument.
            float TorusAngleRadians = m_torusangle * Mathf.Deg2Rad;
            float radius = m_torusradius;
            float angdelta = TorusAngleRadians / ndiv;
            Vector3 centre = Vector3.zero;

            OrientedPoint[] OrientedPoints = new OrientedPoint[ndiv + 1];
            for (int i = 0; i < ndiv + 1; i++)
            {
                float tt = 1.0f / ndiv * i;
                Vector3 CirclePos = Vector3.zero;
                Vector3 pos = MeshHelpers.GetCirclePosAndTan(angdelta * i, radius, ref CirclePos);
                pos -= centre;
                OrientedPoints[i].position = pos;

                // get orientation from tangent
                Vector3 forward = CirclePos;
                Vector3 up = Vector3.Cross(Vector3.forward, forward).normalized;
                Vector3 side = Vector3.Cross(forward, up);
                Quaternion orientation = Quaternion.LookRotation(forward, side);

                OrientedPoints[i].rotation = orientation;
                OrientedPoints[i].scale = 1.0f;
                if (ScaleCurve != null)
                {
                    OrientedPoints[i].scale = ScaleCurve.Evaluate(tt);
                }
            }
            return OrientedPoints;
        }

       


        /// <summary>
        /// Builds the bent or straight vertical path for Tube, Cylinder and Cone, with rings scaled
        /// by the curve. It then hands off to _ExtrudeTube with m_Divisions profile points.
        /// </summary>
        public void ExtrudeTube(float inner, float outer, AnimationCurve ScaleCurve)
        {
            Vector3 Start = new Vector3(0, m_ysize * 0.5f, 0);
            Vector3 End = new Vector3(0, -m_ysize * 0.5f, 0);
            
            OrientedPoint[] YPath = CreateBentExtrudePath(m_yseg, Start, End, ScaleCurve, m_BendAngle);
            bool caps = m_Caps;
            _ExtrudeTube(inner, outer, ScaleCurve, YPath,m_Divisions, caps);
        }

    /// <summary>
    /// Builds a circular or elliptical profile, sweeps it along YPath and optionally adds ring caps
    /// at both path ends. Everything is then merged into m_mesh.
    /// </summary>
    public void _ExtrudeTube(float inner, float outer, AnimationCurve ScaleCurve, OrientedPoint[] YPath, int divs, bool caps)
    {

        bool inr = false;
        if (inner > 0)
        {
            inr = true;
        }
        // portion is true for a full 360 degree profile. A partial arc needs one extra point so
        // both arc ends are present; for example, 8 divisions over 180 degrees gives 9 points 22.5
        // degrees apart.
        bool portion = true;
        if (m_Angle < 360.0f)
        {
            portion = false;
        }
        int numverts = divs;
        if (!portion)
        {
            numverts++;
        }

        Vector2[] VertsArray = new Vector2[numverts];

        Vector2[] VertsArray2 = null;
        if (inr)
        {
            VertsArray2 = new Vector2[numverts];
        }
        else
        {
            // With no inner radius, the inner outline is a single centre point, so a partial
            // profile closes to the axis like a pie slice.
            VertsArray2 = new Vector2[1];
            VertsArray2[0] = Vector2.zero;

        }

        Vector2 pos = Vector3.zero;
        Vector2 pos2 = Vector3.zero;

        float angleoffset = m_AngleOffset;
        float angdelta = m_Angle / divs;
        for (int i = 0; i < numverts; i++)
        {
            float angleinradians = (angdelta * i + angleoffset) * Mathf.Deg2Rad;


            float height = Mathf.Sin(angleinradians);
            float width = Mathf.Cos(angleinradians);

            // Sine feeds x and cosine feeds y, so angle 0 lies on +y. For example, outer 1, scales
            // 1 and 4 divisions over 360 degrees from offset 0 give (0,1), (1,0), (0,-1) and
            // (-1,0).
            pos.x = m_ScaleX * (outer * height);
            pos.y = m_ScaleY * (outer * width);

            pos2.x = m_ScaleX * (inner * height);
            pos2.y = m_ScaleY * (inner * width);

            VertsArray[i] = pos;
            if (inr)
                VertsArray2[i] = pos2;
        }
        // Only the outer array is reversed. In the partial case the outline runs back along the
        // outer arc and then forward along the inner one, closing into one loop.
        System.Array.Reverse(VertsArray);


        bool fromcentre = false;
        float weighting = 0.0f;
        float minnormdot = 1;
        float uscale = 1.0f;
        Mesh _CylinderMesh = new Mesh();
        Mesh _CylinderMesh2 = new Mesh();
        // A full profile is swept as two separate closed loops. Without an inner radius,
        // _CylinderMesh2 stays empty.
        if (portion)
        {
            // outside
            UIExtrudeShape outerShape = UIExtrudeShape.CreateShapeFromNGon(VertsArray, m_HardEdgeAngleTolerance, weighting, minnormdot, fromcentre);
            SplineExtruder.Extrude(_CylinderMesh, outerShape, YPath, true, uscale, m_RecalcNormals);
            // inside
            if (inr)
            {
                UIExtrudeShape innerShape = UIExtrudeShape.CreateShapeFromNGon(VertsArray2, m_HardEdgeAngleTolerance, weighting, minnormdot, fromcentre);
                SplineExtruder.Extrude(_CylinderMesh2, innerShape, YPath, true, uscale, m_RecalcNormals);
            }
        }
        else
        {
            int numa = VertsArray.Length + VertsArray2.Length;
            Vector2[] VertsArray3 = new Vector2[numa];
            System.Array.ConstrainedCopy(VertsArray, 0, VertsArray3, 0, VertsArray.Length);
            System.Array.ConstrainedCopy(VertsArray2, 0, VertsArray3, VertsArray.Length, VertsArray2.Length);
            UIExtrudeShape shape = UIExtrudeShape.CreateShapeFromNGon(VertsArray3, m_HardEdgeAngleTolerance, weighting, minnormdot, fromcentre);
            SplineExtruder.Extrude(_CylinderMesh, shape, YPath, true, uscale, m_RecalcNormals);
        }

        // Slots 0 and 1 are always filled, even by an empty mesh, so the caps always sit at
        // indices 2 and 3.
        int numcombinations = 2;
        if (caps)
        {
            numcombinations = 4;
        }
        Mesh[] cache = new Mesh[numcombinations];
        CombineInstance[] cinstance = new CombineInstance[numcombinations];

        cache[0] = _CylinderMesh;
        cache[1] = _CylinderMesh2;
        if (caps)
        {
            // The same ring is built twice, differing only in the boolean, one for each end of the
            // path.
            cache[2] = MeshHelpers.CreateRingMesh(inner, outer, true, divs, m_AngleOffset, m_Angle, m_ScaleX, m_ScaleY);

            cache[3] = MeshHelpers.CreateRingMesh(inner, outer, false, divs, m_AngleOffset, m_Angle, m_ScaleX, m_ScaleY);

        }
        // set combine info
        for (int i = 0; i < numcombinations; i++)
        {
            cinstance[i].mesh = cache[i];
            cinstance[i].transform = Matrix4x4.identity;
        }
        if (caps)
        {
            // top ring
            int index = YPath.Length - 1;
            // The top cap takes the last sample's position, rotation and scale so it lines up with
            // the final ring. A cone ends at scale 0, so its cap is emptied.
            float scale = YPath[index].scale;

            Vector3 position = YPath[index].position;
            Quaternion orientation = YPath[index].rotation;
            cinstance[2].transform = Matrix4x4.TRS(position, orientation, Vector3.one * scale);
            if (scale <= 0)
            {
                cache[2].Clear();
            }
            // bot ring
            scale = YPath[0].scale;

            position = YPath[0].position;
            orientation = YPath[0].rotation;
            cinstance[3].transform = Matrix4x4.TRS(position, orientation, Vector3.one * scale);
            if (scale <= 0)
            {
                cache[3].Clear();
            }
        }

        // Combine meshes into 1
        if (m_mesh == null)
        {
            m_mesh = new Mesh();
        }
        m_mesh.Clear();
        // Merging with matrices bakes each cap's placement into its vertices.
        m_mesh.CombineMeshes(cinstance, true, true);


        UpdateMeshFilter();
    }

    /// <summary>
    /// Reads the pivoted mesh on the MeshFilter, not m_mesh. Faces are triangle indices divided by
    /// 3. Both refs stay untouched if there is no filter or no mesh.
    /// </summary>
    public void GetMeshStats(ref int numfaces, ref int numverts)
    {
        MeshFilter m_filter = gameObject.GetComponent<MeshFilter>();

        if (m_filter != null)
        {
            if (m_filter.sharedMesh != null)
            {
                numfaces = (m_filter.sharedMesh.triangles.Length / 3);
                numverts = m_filter.sharedMesh.vertices.Length;
            }
        }
    }


}
