using System.Linq;
using UnityEngine;
using Xunit;

public class SplineTests
{
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", was " + actual);
    }

    /// <summary>The signed area of each triangle of a flat (x, y) mesh: negative is clockwise.</summary>
    static float[] Windings(Vector2[] points, int[] triangles)
    {
        return Enumerable.Range(0, triangles.Length / 3).Select(i =>
        {
            Vector2 a = points[triangles[i * 3]], b = points[triangles[i * 3 + 1]], c = points[triangles[i * 3 + 2]];
            return ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) / 2f;
        }).ToArray();
    }

    /// <summary>A level's tube along a looping circle, held inactive as a loaded level holds it: the
    /// spline, laid out and initialised before the level is switched on, gives its positions and
    /// frames and moves along itself past its end; once the level is on, the tube is extruded round
    /// the circle, whichever of the two objects starts first.</summary>
    [Fact]
    public void ATubeIsExtrudedAlongALoopingSplineWhenItsLevelComesUp()
    {
        Engine.Boot();
        var track = new GameObject("Track");
        track.SetActive(false);
        var tube = Startup.Child(track, "Tube");
        tube.AddComponent<MeshFilter>();
        tube.AddComponent<MeshRenderer>();
        var extruder = tube.AddComponent<SplineExtruder>();
        extruder.m_shapetype = SplineExtruder.ShapeType.Tube;
        extruder.m_divisions = 32;
        extruder.m_TubeDivisions = 8;
        extruder.m_radius = 1f;
        var spline = Startup.Child(track, "Circle").AddComponent<MeshSpline>();
        spline.m_SplineModifiedCallbacks = new[] { tube };
        extruder.m_spline = spline;
        try
        {
            spline.CircleRadius = 10f;
            spline.CreateCircleSpline();
            spline.InitSpline();
            Assert.True(spline.IsInitialised());
            Assert.True(spline.m_IsLooping);
            Assert.InRange(spline.GetSplineLength(), 2f * Mathf.PI * 10f, 2f * Mathf.PI * 10f * 1.02f);

            // Round from (0, 0, -10): a quarter of the way it is at (-10, 0, 0), heading +z, with
            // the centre to its right.
            Near(new Vector3(0f, 0f, -10f), spline.GetPosition(0f));
            var orientation = Quaternion.identity;
            var quarter = spline.QuickGetSplinePosAndOrientation3D(0.25f, ref orientation, false);
            Near(new Vector3(-10f, 0f, 0f), quarter);
            Near(Vector3.forward, orientation * Vector3.forward);
            Near(Vector3.up, orientation * Vector3.up);
            Vector3 tangent = Vector3.zero, normal = Vector3.zero, binormal = Vector3.zero;
            spline.NewQuickGetSplinePosAndFrame3D(0.25f, ref tangent, ref normal, ref binormal);
            Near(Vector3.right, normal);
            Assert.Equal(0f, Vector3.Dot(tangent, normal), 3);
            // A fifth of the length on from 90% comes round to 10%.
            Assert.Equal(0.1f, spline.MoveAlongSpline(0.9f, spline.GetSplineLength() * 0.2f), 3);

            track.SetActive(true);
            EngineHost.RunFrames(2);
            // 32 rings of 9 (8 sides and the seam), each vertex 1 from its point of the spline.
            var mesh = tube.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(32 * 9, mesh.vertexCount);
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                var centre = spline.QuickGetSplinePosAndOrientation3D(Mathf.Repeat((i / 9) / 31f, 1f), ref orientation, false);
                Assert.Equal(1f, (mesh.vertices[i] - centre).magnitude, 3);
            }
        }
        finally
        {
            Object.Destroy(track);
        }
    }

    /// <summary>The primitives a PrimitiveMaker builds, the ring and circle meshes with their
    /// normals flipped, extruded shapes with their hard edges, and the triangulator's winding.</summary>
    [Fact]
    public void PrimitivesRingsShapesAndTheTriangulatorBuildTheirMeshes()
    {
        Engine.Boot();
        var maker = new GameObject("Primitive");
        maker.AddComponent<MeshFilter>();
        maker.AddComponent<MeshRenderer>();
        var primitive = maker.AddComponent<PrimitiveMaker>();
        System.Func<PrimitiveMaker.PrimitiveType, Mesh> build = type =>
        {
            primitive.m_type = type;
            primitive.CreateMesh(false);
            var built = maker.GetComponent<MeshFilter>().sharedMesh;
            built.RecalculateBounds();
            return built;
        };
        try
        {
            var box = build(PrimitiveMaker.PrimitiveType.Box);
            Assert.Equal(24, box.vertexCount);
            Assert.Equal(12 * 3, box.triangles.Length);
            Near(Vector3.one, box.bounds.size);
            Near(Vector3.zero, box.bounds.center);
            Assert.Equal(2 * 3, build(PrimitiveMaker.PrimitiveType.Plane).triangles.Length);
            Near(new Vector3(2f, 1f, 2f), build(PrimitiveMaker.PrimitiveType.Cylinder).bounds.size);
            Near(new Vector3(2f, 2f, 2f), build(PrimitiveMaker.PrimitiveType.Sphere).bounds.size);
            Assert.Equal(0f, build(PrimitiveMaker.PrimitiveType.Ring).bounds.size.z);
        }
        finally
        {
            Object.Destroy(maker);
        }

        // A ring of 8 steps: 9 outer and 9 inner vertices (the seam twice), 16 triangles.
        var ring = MeshHelpers.CreateRingMesh(1f, 2f, false, 8, 0f, 360f, 1f, 1f);
        Assert.Equal(18, ring.vertexCount);
        Assert.Equal(16 * 3, ring.triangles.Length);
        Assert.All(ring.vertices.Where((v, i) => i % 2 == 0), v => Assert.Equal(2f, v.magnitude, 3));
        Assert.All(ring.vertices.Where((v, i) => i % 2 == 1), v => Assert.Equal(1f, v.magnitude, 3));
        var circle = MeshHelpers.CreateCircleMesh(2f, false, 8, 0f, 360f, 1f, 1f);
        Near(Vector3.back, circle.normals[0]);
        var triangle = circle.triangles.Take(3).ToArray();
        var flipped = MeshHelpers.FlipMeshNormals(circle);
        Near(Vector3.forward, flipped.normals[0]);
        Assert.Equal(new[] { triangle[1], triangle[0], triangle[2] }, flipped.triangles.Take(3));

        // Square corners are hard edges, split in two; a 16-sided outline is smooth, with its seam.
        var square = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
        var box2D = UIExtrudeShape.CreateShapeFromNGon(square, 45f, 0f, 1f, false);
        Assert.Equal(8, box2D.verts.Length);
        var round = Enumerable.Range(0, 16).Select(i => new Vector2(Mathf.Cos(i * Mathf.PI / 8f), Mathf.Sin(i * Mathf.PI / 8f))).ToArray();
        Assert.Equal(17, UIExtrudeShape.CreateShapeFromNGon(round, 45f, 0f, 1f, false).verts.Length);
        Assert.Equal(6, UIExtrudeShape.CreateShapeFromLine(square, 45f, 0f, 1f, false).verts.Length);
        // The square swept up a straight path of 5 points: a ring of 8 at each, 2 triangles a side
        // and a span.
        var path = PrimitiveMaker.CreateBentExtrudePath(4, Vector3.zero, Vector3.up, null, 0f);
        var swept = new Mesh();
        SplineExtruder.Extrude(swept, box2D, path, false, 1f, true);
        Assert.Equal(5 * 8, swept.vertexCount);
        Assert.Equal(4 * 4 * 2 * 3, swept.triangles.Length);

        // Either way round, a square and an L come out as clockwise triangles covering them.
        foreach (var outline in new[] { square, square.Reverse().ToArray() })
        {
            var windings = Windings(outline, new Triangulator(outline).Triangulate());
            Assert.Equal(2, windings.Length);
            Assert.All(windings, area => Assert.True(area < 0f));
        }
        var ell = new[] { new Vector2(0f, 0f), new Vector2(2f, 0f), new Vector2(2f, 1f), new Vector2(1f, 1f), new Vector2(1f, 2f), new Vector2(0f, 2f) };
        var ellWindings = Windings(ell, new Triangulator(ell).Triangulate());
        Assert.Equal(4, ellWindings.Length);
        Assert.Equal(-3f, ellWindings.Sum(), 4);
    }
}
