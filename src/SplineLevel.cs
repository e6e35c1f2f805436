/*
 * Rebuilds this object's children as spline-deformed copies of every mesh under a world root. For
 * each MeshFilter found, a new mesh is baked with that object's placement applied. A child
 * carrying a SplineExtruder in custom-mesh mode is then created to bend that mesh along m_spline,
 * reusing the source materials. CreateObjects clears old children first and must run before
 * CopyMesh, which relies on the arrays it fills.
 */
using UnityEngine;


public class SplineLevel: MonoBehaviour
{
    public GameObject  m_WorldRootObject;
    public MeshSpline  m_spline;

    private Mesh[] m_meshes;
    private MeshFilter[] m_sourcemeshfilters;

    /// -----
    public void CreateObjects()
    {
        DestroyAllChildren();

        m_sourcemeshfilters = m_WorldRootObject.GetComponentsInChildren<MeshFilter>();
        int totalmeshes = m_sourcemeshfilters.Length;
        m_meshes = new Mesh[totalmeshes];

        for (int i = 0; i < m_sourcemeshfilters.Length; ++i)
        {
            CopyMesh(i);
        }
    }

    /// -----
    public void CopyMesh(int meshindex)
    {
        Transform ltransform    = transform;
        GameObject go           = m_sourcemeshfilters[meshindex].gameObject;
        MeshFilter mf           = m_sourcemeshfilters[meshindex];
        MeshRenderer mr         = go.GetComponent<MeshRenderer>();

        CombineInstance[] combine = new CombineInstance[1];
        combine[0].mesh         = mf.sharedMesh;
        // The bake uses world position and rotation but the local scale, so the copy's vertices
        // sit at the source's placement before the extruder bends them.
        combine[0].transform    = Matrix4x4.TRS(go.transform.position, go.transform.rotation, go.transform.localScale);

        Mesh newmesh             = new Mesh();
        newmesh.name             = "_Mesh"+meshindex.ToString();
        newmesh.Clear();
        // Merging into one submesh and applying the matrix bakes the placement into the vertex
        // data.
        newmesh.CombineMeshes(combine, true, true);  
        newmesh.RecalculateBounds();


        m_meshes[meshindex] = newmesh;

        // create object to represent a slice of the mesh...
        GameObject newSliceObject = new GameObject(go.name);
        newSliceObject.transform.parent        = ltransform;
        newSliceObject.transform.localPosition = Vector3.zero;
        newSliceObject.transform.localRotation = Quaternion.identity;
        newSliceObject.transform.localScale    = Vector3.one;

        MeshFilter sliceMF      = newSliceObject.AddComponent<MeshFilter>();
        MeshRenderer sliceMR    = newSliceObject.AddComponent<MeshRenderer>();
        SplineExtruder sliceSE  = newSliceObject.AddComponent<SplineExtruder>();
        sliceSE.m_spline        = m_spline;
        sliceSE.m_shapetype     = SplineExtruder.ShapeType.CustomMesh;
        sliceSE.m_MeshPos       = 0.0f;
        // The slice's spline position comes from the near end of its bounds along z, which is the
        // centre minus the extent.
        sliceSE.SetMeshPosBasedOnZpos(newmesh.bounds.center.z - newmesh.bounds.extents.z);
        sliceSE.m_CustomMesh    = m_meshes[meshindex];

        sliceMR.sharedMaterials = mr.sharedMaterials;


    }


    /// -----
    public void DestroyAllChildren()
    {
        int tchildren = transform.childCount;
        // Children are removed from the last index down, since destroying one shifts the indices
        // of those after it.
        for (int i = tchildren - 1; i >= 0; i--)
        {
            DestroyImmediate(transform.GetChild(i).gameObject);
        }
    }

}
