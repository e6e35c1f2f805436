/*
 * Builds flat circle, arc and ring meshes in the XY plane, and changes how existing meshes share
 * vertices and which side faces front. The builders step an angle from m_AngleOffset across
 * m_Angle degrees in ndiv slices and scale X and Y separately. They project the unit disc into
 * 0..1 UV space through Remap. The splitting helpers give each triangle or quad its own vertices
 * and pair with UV setters that index quads at index*6 or index*4. Helpers that take a Mesh change
 * it in place and return it.
 */
using UnityEngine;

public class  MeshHelpers
{
    /// <summary>
    /// Negates every normal and swaps the first two indices of each triangle in every submesh.
    /// Normals and winding turn together, so the other side becomes the front for both culling and
    /// lighting.
    /// </summary>
    public static Mesh FlipMeshNormals(Mesh mesh)
    {
        Vector3[] normals = mesh.normals;
        
        for (int n = 0; n < normals.Length; n++)
        {
            normals[n] = -normals[n];
        }
        
        mesh.normals = normals;

        for (int m = 0; m < mesh.subMeshCount; m++)
        {
            int[] triangles = mesh.GetTriangles(m);
            for (int i = 0; i < triangles.Length; i += 3)
            {
                int temp = triangles[i + 0];
                triangles[i + 0] = triangles[i + 1];
                triangles[i + 1] = temp;
            }
            mesh.SetTriangles(triangles, m );
        }
        return mesh;
    }

    /// <summary>
    /// Fan of ndiv triangles around a centre vertex. Rim vertices run 0..ndiv inclusive so an arc
    /// has both end spokes. Angles go clockwise from +Y because x uses sin: outer 2, offset 0,
    /// angle 90 and ndiv 2 give the rim (0,2), (1.41,1.41), (2,0).
    /// </summary>
    public static Mesh CreateCircleMesh(float outer, bool flip, int ndiv, float m_AngleOffset, float m_Angle, float m_ScaleX, float m_ScaleY)
    {
        Vector3[] vert = new Vector3[ndiv + 1 + 1];
        Vector2[] uv = new Vector2[ndiv + 1 + 1];
        int[] indicies = new int[ndiv * 3];

        Mesh m = new Mesh();
        m.Clear();

        Vector4 baseline = new Vector4(0, 0, 1, 1);

        Vector3 outpos = Vector3.zero;
        Vector3 outtan = Vector3.zero;

        {
            // The centre vertex follows the rim at ndiv + 1; outtan is still zero, so it sits at
            // the origin with UV (0.5, 0.5).
            int zeroindex = ndiv + 1;
            vert[zeroindex] = outtan;
            uv[zeroindex].x = MeshHelpers.Remap(0.5f, 0, 1, baseline.x, baseline.z);
            uv[zeroindex].y = MeshHelpers.Remap(0.5f, 0, 1, baseline.y, baseline.w);
        }


        float circle_stepangle = m_AngleOffset;
        float delta_angle = m_Angle / (float)ndiv;

        float uvscale = 0.5f;
        for (int outloop = 0; outloop <= ndiv; ++outloop)
        {     
            float angle = Mathf.Deg2Rad * ((float)delta_angle * outloop + circle_stepangle);
            float x = Mathf.Sin(angle);
            float y = Mathf.Cos(angle);
            outpos.x = m_ScaleX * (outer * x);
            outpos.y = m_ScaleY * (outer * y);
            

            // Set main position on curve
            vert[outloop] = outpos;    
            // The UV is the rim direction at radius 0.5 around the texture centre, ignoring outer
            // and the scales; angle 90 gives (1, 0.5).
            uv[outloop].x = MeshHelpers.Remap(0.5f + x * uvscale, 0, 1, baseline.x, baseline.z);
            uv[outloop].y = MeshHelpers.Remap(0.5f + y * uvscale, 0, 1, baseline.y, baseline.w);
        }

        int currentindexhigh = 0;
        int curoutIndex = 0;
        int startverts = ndiv + 1;

        for (int outloop = 0; outloop < ndiv; ++outloop)
        {
            // flip reverses the winding, so RecalculateNormals points the normals to the other
            // side.
            if (flip == true)
            {
                indicies[currentindexhigh + 0] = startverts;
                indicies[currentindexhigh + 1] = curoutIndex + 1;
                indicies[currentindexhigh + 2] = curoutIndex;
            }
            else
            {
                indicies[currentindexhigh + 0] = curoutIndex;
                indicies[currentindexhigh + 1] = curoutIndex + 1;
                indicies[currentindexhigh + 2] = (startverts);
            }
            currentindexhigh += 3;
            curoutIndex += 1;
        }

        m.vertices = vert;
        m.uv = uv;
        m.triangles = indicies;
        
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }

    /// <summary>
    /// Strip of ndiv quads between two arcs, with angles as in CreateCircleMesh; an inner radius of
    /// zero or less builds a filled circle instead. Vertices interleave, with outer at 2*i and
    /// inner at 2*i + 1.
    /// </summary>
    public static Mesh CreateRingMesh(float inner, float outer, bool flip, int ndiv, float m_AngleOffset, float m_Angle, float m_ScaleX, float m_ScaleY)
    {
        if (inner <= 0)
        {
            return CreateCircleMesh(outer, flip, ndiv,m_AngleOffset, m_Angle, m_ScaleX, m_ScaleY);
        }
        Vector3[] vert = new Vector3[(ndiv+1) * 2];
        Vector2[] uv = new Vector2[(ndiv + 1) * 2];
        int[] indicies = new int[ndiv * 6];
        


        Mesh m = new Mesh();
        m.Clear();

        Vector3 outposition = Vector3.zero;
        Vector3 inposition = Vector3.zero;
        
        float circle_stepangle = m_AngleOffset;
        
        float delta_angle = m_Angle / (float)ndiv;

        float outuvscale = 0.5f;
        // Keeps the ratio of the radii so the texture maps as one disc: inner 5 with outer 10 puts
        // the inner UVs at radius 0.25.
        float inuvscale = 0.5f * (inner /outer);
        
        Vector4 baseline = new Vector4(0, 0, 1, 1);

        for (int outloop = 0; outloop <= ndiv; ++outloop)
        {
            float angle = Mathf.Deg2Rad * ((float)delta_angle * outloop + circle_stepangle);
            float x = Mathf.Sin(angle);
            float y = Mathf.Cos(angle);
            outposition.x = m_ScaleX * (outer * x);
            outposition.y = m_ScaleY * (outer * y);
            inposition.x = m_ScaleX * (inner * x);
            inposition.y = m_ScaleY * (inner * y);

            vert[outloop * 2] = outposition;
            vert[outloop * 2 + 1] = inposition;
           
            uv[outloop * 2].x = MeshHelpers.Remap(0.5f + x * outuvscale, 0, 1, baseline.x, baseline.z);
            uv[outloop * 2].y = MeshHelpers.Remap(0.5f + y * outuvscale, 0, 1, baseline.y, baseline.w);
            uv[outloop * 2 + 1].x = MeshHelpers.Remap(0.5f + x * inuvscale, 0, 1, baseline.x, baseline.z);
            uv[outloop * 2 + 1].y = MeshHelpers.Remap(0.5f + y * inuvscale, 0, 1, baseline.y, baseline.w);
        }


        int currentindexhigh = 0;
        int curoutIndex = 0;
        for (int outloop = 0; outloop < ndiv; ++outloop)
        {
            // Quad i is cur and cur+1 at step i plus cur+2 and cur+3 at step i+1, split along the
            // cur to cur+3 diagonal; flip lists each triangle in reverse order.
            if (flip == true)
            {
                indicies[currentindexhigh + 0] = curoutIndex + 1;
                indicies[currentindexhigh + 1] = curoutIndex + 3;
                indicies[currentindexhigh + 2] = curoutIndex;
                indicies[currentindexhigh + 3] = curoutIndex + 3;
                indicies[currentindexhigh + 4] = curoutIndex + 2;
                indicies[currentindexhigh + 5] = curoutIndex;
            }
            else
            {
                indicies[currentindexhigh + 0] = curoutIndex;
                indicies[currentindexhigh + 1] = curoutIndex + 3;
                indicies[currentindexhigh + 2] = curoutIndex + 1;
                indicies[currentindexhigh + 3] = curoutIndex;
                indicies[currentindexhigh + 4] = curoutIndex + 2;
                indicies[currentindexhigh + 5] = curoutIndex + 3;
            }
            currentindexhigh += 6;
            curoutIndex += 2;
        }

        m.vertices = vert;
        m.uv = uv;
        m.triangles = indicies;
        
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }
   
    /// <summary>
    /// Unclamped linear map from from1..to1 onto from2..to2, so Remap(0.75, 0, 1, 0, 0.5) is 0.375.
    /// Equal from1 and to1 divide by zero.
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 -from2) + from2;
    }

    /// <summary>
    /// Point at ang radians from +X toward +Y on radius rad, with tan set to the unit
    /// counterclockwise tangent (-sin, cos, 0). For example, ang 0 and rad 3 give (3, 0, 0) and tan
    /// (0, 1, 0).
    /// </summary>
    public static Vector3 GetCirclePosAndTan(float ang, float rad, ref Vector3 tan)
    {
        Vector3 pos = Vector3.zero;
        pos.x = Mathf.Cos(ang);
        pos.y = Mathf.Sin(ang);
        
        float outx = 0.0f - pos.x;
        float outy = 0.0f - pos.y;
        tan = (new Vector3(outy, -outx, 0.0f)).normalized;

        pos *= rad;

        return pos;
    }


    /// <summary>
    /// Writes six UVs for quad index at index*6, for meshes split by MakeMeshTrianglesUnique. With
    /// thisuv read as (u1, v2, u2, v1), the slots get (u1,v1), (u2,v1), (u2,v2), (u2,v2), (u1,v2),
    /// (u1,v1), so the quad's indices must follow that corner order.
    /// </summary>
    public static void SetQuadUV_UnqiueTriangles(int index, Vector2[] uvs, Vector4 thisuv)
    {
        index *= 6;
        float u1 = thisuv.x;
        float u2 = thisuv.z;
        float v1 = thisuv.w;
        float v2 = thisuv.y;


        Vector2 v20 = new Vector2(u1, v1);
        Vector2 v21 = new Vector2(u2, v1);
        Vector2 v22 = new Vector2(u2, v2);
        Vector2 v23 = new Vector2(u1, v2);

        uvs[index + 0] = v20;
        uvs[index + 1] = v21;

        uvs[index + 2] = v22;
        uvs[index + 3] = v22;

        uvs[index + 5] = v20;
        uvs[index + 4] = v23;
    }



    /// <summary>
    /// Gives every triangle index its own vertex, copying position, normal and UV, so the vertex
    /// count equals the index count. For example, 4 vertices with 6 indices become 6 vertices
    /// indexed 0..5. Normals and UVs must exist for every old vertex.
    /// </summary>
    public static Mesh MakeMeshTrianglesUnique(Mesh mesh)
    {
        var tris = mesh.triangles;
        var verts = mesh.vertices;
        var norms = mesh.normals;
        var uvs = mesh.uv;

        int numtris = tris.Length;
        int[] triangles = new int[numtris];

        Vector3[] vertices = new Vector3[numtris];
        Vector3[] normals = new Vector3[numtris];
        Vector2[] UVs = new Vector2[numtris];

        for (int i = 0; i < numtris; ++i)
        {
            int oldindex = tris[i];
            triangles[i] = i;
            vertices[i] = verts[oldindex];
            normals[i] = norms[oldindex];
            UVs[i] = uvs[oldindex];
        }
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = UVs;
        mesh.triangles = triangles;
        return mesh;
    }


    /// <summary>
    /// Writes four UVs for quad index at index*4, matching MakeMeshQuadsUnique corners n..n+3, in
    /// the order (u1,v1), (u2,v1), (u2,v2), (u1,v2).
    /// </summary>
    public static void SetQuadUV_UnqiueQuads(int index, Vector2[] uvs, Vector4 thisuv)
    {

        index *= 4;
        float u1 = thisuv.x;
        float u2 = thisuv.z;
        float v1 = thisuv.w;
        float v2 = thisuv.y;


        Vector2 v20 = new Vector2(u1, v1);
        Vector2 v21 = new Vector2(u2, v1);
        Vector2 v22 = new Vector2(u2, v2);
        Vector2 v23 = new Vector2(u1, v2);

        uvs[index + 0] = v20;
        uvs[index + 1] = v21;
        uvs[index + 2] = v22;
        uvs[index + 3] = v23;

    }



    /// <summary>
    /// Reads each run of six indices as one quad with corners at run positions 0, 1, 2 and 4. It
    /// rebuilds that quad on four vertices of its own as (n, n+1, n+2) and (n+2, n+3, n), so 12
    /// indices over 6 vertices become 8 vertices. Integer division leaves any indices past the last
    /// full run as 0.
    /// </summary>
    public  static Mesh MakeMeshQuadsUnique(Mesh mesh)
    {
        var tris = mesh.triangles;
        var verts = mesh.vertices;
        var norms = mesh.normals;
        var uvs = mesh.uv;

        int numtris = tris.Length;
        int numquads = numtris / 6;
        int[] triangles = new int[numtris];

        Vector3[] vertices = new Vector3[numquads * 4];
        Vector3[] normals = new Vector3[numquads * 4];
        Vector2[] UVs = new Vector2[numquads * 4];

        int oldindex = 0;
        int newindex = 0;

        for (int i = 0; i < numquads; ++i)
        {
            int p1 = tris[oldindex + 0];
            int p2 = tris[oldindex + 1];
            int p3 = tris[oldindex + 2];
            int p4 = tris[oldindex + 4];

            triangles[oldindex + 0] = newindex;
            triangles[oldindex + 1] = newindex + 1;
            triangles[oldindex + 2] = newindex + 2;
            triangles[oldindex + 3] = newindex + 2;

            triangles[oldindex + 4] = newindex + 3;
            triangles[oldindex + 5] = newindex;

            vertices[newindex + 0] = verts[p1];
            vertices[newindex + 1] = verts[p2];
            vertices[newindex + 2] = verts[p3];
            vertices[newindex + 3] = verts[p4];
            normals[newindex + 0] = norms[p1];
            normals[newindex + 1] = norms[p2];
            normals[newindex + 2] = norms[p3];
            normals[newindex + 3] = norms[p4];
            UVs[newindex + 0] = uvs[p1];
            UVs[newindex + 1] = uvs[p2];
            UVs[newindex + 2] = uvs[p3];
            UVs[newindex + 3] = uvs[p4];
            newindex += 4;
            oldindex += 6;
        }

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = UVs;
        mesh.triangles = triangles;
        return mesh;
    }
}
