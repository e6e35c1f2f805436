/*
 * Builds a procedural mesh along a MeshSpline and hands it to the object's MeshFilter and, if
 * there is one, its MeshCollider. It either sweeps a 2D cross-section (m_shape) through oriented
 * points sampled on the spline, or bends copies of a supplied mesh along the spline. CreateMesh is
 * the entry point, reached from Start, OnSplineModified, SetPath and SetShapeData. It sends
 * CustomMesh to DeformMesh, NavMeshWall to CreateOptimizedCollisionMesh, and every other type
 * through initshape, per-offset sampling and then ExtrudeMultiple or ExtrudeMultipleCapped. Every
 * path writes into the single m_Mesh created in Awake, so CreateMesh does nothing until that mesh
 * exists, while the generated shape builders overwrite m_shape on each rebuild.
 */
using UnityEngine;
using System.Collections.Generic;


///
/// requires a MeshSpline and associated component
/// 

//extrude clipping points in sequence away along z axis with rotation
//calc total length as clip, create verts

[ExecuteInEditMode]
public class SplineExtruder : MonoBehaviour , SplineBase.ISplineModifier
{

    /// <summary>
    /// One sampled stretch of the spline. CreateMesh maps each division's 0..1 parameter to
    /// m_ExtrudeStart + t * m_ExtrudeLength, so start 0.25 and length 0.5 cover the spline from 25%
    /// to 75%. Each entry becomes its own swept piece, and all pieces are combined into one mesh.
    /// </summary>
    [System.Serializable]
    public class ExtrudeOffset
    {
        [Range(0,1)]
        public float m_ExtrudeStart = 0;
        [Range(0,1)]
        public float m_ExtrudeLength = 1f;

        public ExtrudeOffset(float ExtrudeStart, float ExtrudeLength)
        {
            m_ExtrudeStart = ExtrudeStart;
            m_ExtrudeLength = ExtrudeLength;
        }
    }


    /// <summary>
    /// XZ, like NavMeshWall, makes spline sampling pass true as the 2D flag to
    /// QuickGetSplinePosAndOrientation3D; in _DeformMesh only XZ does this.
    /// </summary>
    public enum ExtrudeType
    {
        XYZ,
        XZ
    }

    /// <summary>
    /// Used only by the Curve shape. Left leaves x as is, Centre shifts it left by half of
    /// m_ShapeScale.x, and Right shifts it by all of it, before rotation.
    /// </summary>
    public enum MeshAlignmentType
    {
        Left,
        Centre,
        Right
    }

    /// <summary>
    /// initshape rebuilds the cross-section for Ribbon, Cube, Tube, Curve and NavMeshWall on every
    /// build. CustomShape keeps m_shape as supplied, and CustomMesh bends m_CustomMesh instead of
    /// sweeping a cross-section.
    /// </summary>
    public enum ShapeType
    {
        Ribbon,
        Cube,
        Tube,
        NavMeshWall,
        Curve,
        CustomShape,
        CustomMesh
    }


    /// <summary>
    /// SCRIPTING PROPERTIES
    /// </summary>


	public MeshSpline m_spline;
	
	/// <summary>
	/// Cross-section swept along the spline: verts, per-vertex 2D normals and U coordinates, plus
	/// lines, a flat list of index pairs where each pair becomes one quad strip between consecutive
	/// rings.
	/// </summary>
	public UIExtrudeShape m_shape;
	/// <summary>
	/// Outline triangulated into end caps for a capped CustomShape; SetPath replaces it with a
	/// copy. Cap points are placed in the same local plane as the ring vertices.
	/// </summary>
	public Vector2[] m_customshapeVerts;

    /// <summary>
    /// The default is one piece covering the whole spline.
    /// </summary>
    public ExtrudeOffset[] m_extrudeOffsets = new ExtrudeOffset[] { new ExtrudeOffset(0, 1) };

	/// <summary>
	/// Number of rings sampled per extrude offset, counting both ends, so 128 divisions give 127
	/// segments of quads.
	/// </summary>
	[Range(1,1024)]
	public int m_divisions = 128; 

    /// <summary>
    /// m_FlipCaps swaps cap winding and normals. m_Capped turns caps on for CustomShape only, and
    /// m_cap1/m_cap2 pick the start and end cap. With m_Capped set but both caps off, the uncapped
    /// path is used.
    /// </summary>
    public bool m_FlipCaps = false;
    public bool m_Capped = false;
    public bool m_cap1 = true;
    public bool m_cap2 = true;

    public ShapeType m_shapetype = ShapeType.Ribbon;
    public ExtrudeType m_extrudetype = ExtrudeType.XYZ;

	/// <summary>
	/// V coordinate reached at the last ring; rings in between get a linear share. With 128 rings
	/// and tiling 4, ring 32 gets V = 32/127*4, about 1.01.
	/// </summary>
	public float m_VTiling = 1;

	//SHAPE PARAMETERS

    //ribbon
    [Range(1, 16)]
	public int m_RibbonDivisions = 1;
	/// <summary>
	/// Ribbon centre in the cross-section plane, added after the ribbon has been rotated by
	/// m_RibbonAngle.
	/// </summary>
	public Vector2 m_RibbonOffset = new Vector2(0,0);
	public float m_RibbonSize = 1;
	
	//cube
    [Range(1, 16)]
	public int m_CubeDivisions = 1;
	/// <summary>
	/// The box spans x from m_CubeOffset.x - m_CubeSize.x to m_CubeOffset.x, and y from
	/// m_CubeOffset.y to m_CubeOffset.y + m_CubeSize.y, so the defaults give a unit square from
	/// (0,0) to (1,1). A zero width gives two back-to-back faces instead of four.
	/// </summary>
	public Vector2 m_CubeSize = new Vector2(1,1);
	public Vector2 m_CubeOffset = new Vector2(1,0);

    //navmesh wall
    public float m_NavWallWidth = 0.1f;
    /// <summary>
    /// CreateNavWall turns these into a box with x from 0 to m_NavWallWidth and y from
    /// m_NavWallOffset up by m_NavWallHeight.
    /// </summary>
    public float m_NavWallHeight = 1;
    public float m_NavWallOffset = 0;

    //tube
    [Range(1, 32)]
    public int m_TubeDivisions = 8;
    /// <summary>
    /// CreateTube places the ring points at this distance from m_TubeOffset.
    /// </summary>
    [Range(0.01f, 50)]
	public float m_radius = 0.1f;

    //generic
    [Range(0, 360)]
    public float m_RibbonAngle = 0;

    /// <summary>
    /// Adds a second ribbon face running the other way, so its normals face opposite and both sides
    /// have geometry.
    /// </summary>
    public bool m_DoubleSided = false;

	//Tube

    [Range(0, 360)]
	[SerializeField]
	float m_Angle = 360; //Angle to create path. Enformced ranged 0-360.
	[Range(0, 360)]
	[SerializeField]
	float m_AngleOffset = 0; //Angle to offset the path from 0. Enformced ranged 0-360.

	
	public Vector2 m_TubeOffset = new Vector2(0,0);
	/// <summary>
	/// Reverses line direction and normals for the cube, nav wall, ribbon, tube and curve shapes.
	/// </summary>
	public bool m_InvertNormals;

	//Curve 

	public AnimationCurve m_ShapeCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
	/// <summary>
	/// Added to the curve profile after alignment, scaling and rotation, so it moves the shape
	/// without changing its angle.
	/// </summary>
	public Vector2 m_ShapeOffset = new Vector2(0.5f, 0.0f);
	public Vector2 m_ShapeScale = new Vector2(1f,1f);
	public MeshAlignmentType m_ShapeAlignment = MeshAlignmentType.Centre;
	[Range(0,360)]
	public float m_ShapeAngle = 0f;

	/// <summary>
	/// Number of times the U range repeats across the curve profile's total length; ApplyUTiling
	/// divides the arc length by it. Ignored when m_CustomTexturing is set.
	/// </summary>
	public float m_UTiling = 1;
	public bool m_CustomTexturing = false;
	public float m_UOffset = 0;
	/// <summary>
	/// With m_CustomTexturing, each key's value becomes the U of the matching cross-section vertex,
	/// so the curve needs at least as many keys as m_shape has verts. CreateCurveMultiFace rebuilds
	/// it with exactly that many when the counts differ.
	/// </summary>
	public AnimationCurve m_TextureCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	/// <summary>
	/// Sampled at the spline parameter, at 360 degrees per curve unit: a value of 0.25 turns the
	/// cross-section by 90 degrees about its local forward axis.
	/// </summary>
	public AnimationCurve m_TwistCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
	/// <summary>
	/// Sampled at the spline parameter and multiplied into the cross-section size; a value of 1
	/// keeps the size unchanged.
	/// </summary>
	public AnimationCurve m_ScaleCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
	/// <summary>
	/// Texture curve keys from the previous curve build, copied into a rebuilt texture curve so
	/// user-set values survive a change in key count.
	/// </summary>
	Keyframe[] m_OldTextureKeys;
	public bool m_UseTwistCurve = false;
	public bool m_UseScaleCurve = false;

	//custom mesh
    [Range(0,1)]
	public float m_MeshPos = 0f;
	/// <summary>
	/// When set, DeformMesh ignores m_MeshRepeats and uses CalcNumRepeats to fill the spline.
	/// </summary>
	public bool m_AutoRepeats = false;
    [Range(1, 500)] 
	public int m_MeshRepeats = 1;
    /// <summary>
    /// Extra world-space distance added after each repeated mesh along the spline; negative values
    /// make copies overlap.
    /// </summary>
    [Range(-5, 5)] 
	public float m_MeshZGap = 0;
	/// <summary>
	/// Mesh bent along the spline; without it DeformMesh does nothing. m_StartMesh and m_EndMesh,
	/// if set, are placed once before and once after the repeats.
	/// </summary>
	public Mesh m_CustomMesh;
	public Mesh m_StartMesh;
	public Mesh m_EndMesh;
    /// <summary>
    /// WeldVerts snaps each vertex of a repeat that lies closer than this to a vertex of the
    /// previous repeat, so neighbouring copies share exact positions.
    /// </summary>
    [Range(0.0001f, 0.05f)]
	public float m_WeldDistance = 0.02f;
	public bool m_WeldVerts = false ;
	/// <summary>
	/// On a final bake, the bent copies are split into groups of m_SplitMeshCount pieces, each
	/// group in its own mesh.
	/// </summary>
	public bool m_SplitMesh = false;
	public int m_SplitMeshCount = 1;

	

	/// <summary>
	/// Arc in degrees covered by the tube cross-section; values are clamped to 0..360 on set. At
	/// 360 the ring closes, and its first and last points coincide.
	/// </summary>
	public float Angle
	{
		get { return m_Angle; }
		set
		{
			value = Mathf.Clamp(value, 0, 360);
			if (m_Angle != value)
				m_Angle = value;
		}
	}

	/// <summary>
	/// Starting angle of the tube arc in degrees, clamped to 0..360 on set; 0 starts at the top
	/// (+y) of the circle.
	/// </summary>
	public float AngleOffset
	{
		get { return m_AngleOffset; }
		set
		{
			value = Mathf.Clamp(value, 0, 360);
			if (m_AngleOffset != value)
				m_AngleOffset = value;
		}
	}


    /// <summary>
    /// FUNCTIONS
    /// </summary>

	Mesh m_Mesh;

	/// <summary>
	/// Creates the working mesh once; CreateMesh returns early while m_Mesh is null, so no build
	/// happens before this has run.
	/// </summary>
	public void Awake()
	{
		if (m_Mesh == null)
		{
			AllocateMesh();
		}
	}


	/// <summary>
	/// Replaces m_Mesh with a new empty mesh named after the GameObject.
	/// </summary>
	public void AllocateMesh()
	{
		m_Mesh = new Mesh();
		m_Mesh.name = gameObject.name;
	}

	/// <summary>
	/// Detaches any mesh from the MeshFilter, clearing both the instance and shared slots; does
	/// nothing when there is no MeshFilter.
	/// </summary>
	public void ClearMesh()
	{
		MeshFilter mf = gameObject.GetComponent<MeshFilter>();
		if (mf != null)
		{
			mf.mesh = null;
			mf.sharedMesh = null;
		}
	}

	/// <summary>
	/// Sets the renderer's lightmap index to 0xFFFF and its lightmap scale-offset to (1,1,0,0),
	/// which leaves lightmap UVs unscaled and unshifted.
	/// </summary>
	public void ClearLightmap()
	{
		MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
		if (mr != null)
		{
			mr.lightmapIndex = 0xFFFF;
			mr.lightmapScaleOffset = new Vector4(1.0f, 1.0f, 0.0f, 0.0f);
		}
	}

    /// <summary>
    /// Spline modifier callback. It rebuilds only while the GameObject is active in the hierarchy,
    /// so an inactive extruder keeps its old mesh until a later build.
    /// </summary>
    public void OnSplineModified()
    {
        if (gameObject.activeInHierarchy)
        {
            CreateMesh(false);
        }
    }

	public void OnDestroy()
	{
		if (m_Mesh != null)
		{
			m_Mesh = null;
		}
	}

	void OnEnable()
	{
	}

    /// <summary>
    /// Clears any mesh already on the filter before the first build, so the filter ends up holding
    /// m_Mesh rather than a previously saved mesh.
    /// </summary>
    void Start()
	{
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf != null)
        {
            mf.mesh = null;//clear mesh in case it has been made static
			mf.sharedMesh = null; //this line prevents null reference exception in mac os build
        }

		CreateMesh(false);
	}

    /// <summary>
    /// Builds a single swept mesh at sample positions chosen by the spline rather than at even
    /// divisions, and assigns it to the MeshFilter and the MeshCollider. CreateMesh uses it for
    /// NavMeshWall; here the 2D flag is always set, and the twist curve and extrude offsets play no
    /// part.
    /// </summary>
    public void CreateOptimizedCollisionMesh()
    {

        // Runs before the spline checks, so m_shape exists and matches the shape type even when no
        // mesh gets built.
        initshape();

        if (m_spline == null) return;
        if (!m_spline.IsInitialised()) return;

        // One oriented point per returned percentage; an empty list returns before m_Mesh is
        // cleared, leaving the previous mesh in place.
        List<float> PointsList = m_spline.OptimisedSplinePercentages();

        if (PointsList.Count == 0) return;
        int numDiv = PointsList.Count;




        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        Mesh mesh = m_Mesh;
        m_Mesh.Clear();


        OrientedPoint[] OPs = new OrientedPoint[numDiv];
        OrientedPoint op = new OrientedPoint();

        Quaternion lookrot = Quaternion.identity;
        Vector3 p = Vector3.zero;

        bool b2D = false;
        // NavMeshWall always samples with the 2D flag, whatever m_extrudetype says.
        if (m_extrudetype == SplineExtruder.ExtrudeType.XZ || m_shapetype == ShapeType.NavMeshWall)
        {
            b2D = true;
        }


        for (int c = 0; c < numDiv; c++)
        {
            float t = PointsList[c];
            p = m_spline.QuickGetSplinePosAndOrientation3D(t, ref lookrot, b2D);

            op.position = p;
            op.position -= m_spline.transform.position; //move into local space
            op.rotation = lookrot;
            op.scale = m_UseScaleCurve ? m_ScaleCurve.Evaluate(t) : 1;
            OPs[c] = op;
        }


        // The scale curve flag is passed, and op.scale is set from the curve in the loop above
        // (1 when the curve is off).
        Extrude(mesh, m_shape, OPs, m_UseScaleCurve, m_VTiling, false);

        // Requires a MeshFilter on the GameObject; the collider is optional.
        mf.sharedMesh = mesh;

        MeshCollider mc = gameObject.GetComponent<MeshCollider>();
        if (mc != null)
        {
            mc.sharedMesh = mesh;
        }
    }

	/// <summary>
	/// Places the start mesh, the m_CustomMesh copies and the end mesh one after another along the
	/// spline, each bent by _DeformMesh. It then combines them into m_Mesh or, on a final bake with
	/// m_SplitMesh, into split meshes. Positions advance in spline fractions from m_MeshPos, by
	/// each piece's depth divided by the spline length. Temporary meshes are destroyed at the end,
	/// so only the combined result survives.
	/// </summary>
	private void DeformMesh(bool bFinalBake)
	{
		if ( m_CustomMesh == null ) return;
		const int MAX_VERTS = 65000;

		// Keeps the total vertex count near 65000. The start and end meshes' vertices are
		// subtracted first and the rest is divided by the repeat's vertex count, so a 500-vertex
		// repeat with a 1000-vertex start mesh allows (65000 - 1000) / 500 = 128 copies.
		int maxrepeats = MAX_VERTS - ( m_StartMesh != null?m_StartMesh.vertexCount:0 )
			- ( m_EndMesh != null?m_EndMesh.vertexCount:0 );
		maxrepeats /= ( m_CustomMesh.vertexCount );

		int repeats = m_MeshRepeats;
		if ( m_AutoRepeats ) repeats = CalcNumRepeats();
		repeats = Mathf.Clamp( repeats, 0, maxrepeats );

		int numRenderMeshes = repeats;
		if ( m_StartMesh != null ) numRenderMeshes += 1;
		if ( m_EndMesh   != null ) numRenderMeshes += 1;

		// Slot layout: repeats take indexes 0 to repeats-1, the start mesh takes index repeats,
		// and the end mesh takes the next slot (index repeats+1 when a start mesh exists).
		Mesh[] 			 arrMesh = new Mesh[numRenderMeshes]; //lets work as array till the end so less code is needed
		CombineInstance[] arrCombineData = new CombineInstance[numRenderMeshes];

		// Every slot first points at an empty mesh, so a start or end slot left unused, because
		// its piece would pass the spline end, still combines as nothing.
		Mesh dummyMesh = new Mesh();
		dummyMesh.Clear();
		for (int i = 0; i < numRenderMeshes;++i){
			arrCombineData[i].transform = Matrix4x4.identity;
			arrCombineData[i].mesh = dummyMesh;
		}

		float mMeshPos = m_MeshPos;
		// The start mesh is placed only if it ends before the spline end (fraction 1), and only
		// then does it push the repeats forward.
		if ( m_StartMesh != null && mMeshPos + CalcMeshSplineGap( m_StartMesh, 0 ) < 1.0f )
		{
			int idx = repeats;
			arrMesh[idx] = new Mesh();
			arrCombineData[idx] = new CombineInstance();
			_DeformMesh( m_StartMesh, arrMesh[idx], mMeshPos );
			arrCombineData[idx].mesh = arrMesh[idx];
			arrCombineData[idx].transform = Matrix4x4.identity;

			mMeshPos += CalcMeshSplineGap( m_StartMesh, 0 );
		}

		// Fraction advanced per repeat: mesh depth plus m_MeshZGap, over spline length. For
		// example, depth 2, gap 0.5 and spline 10 give 0.25.
		float extragap = CalcMeshSplineGap( m_CustomMesh, m_MeshZGap );
        
		for ( int i = 0; i < repeats; ++i )
		{
			arrMesh[i] = new Mesh();
			arrCombineData[i] = new CombineInstance();

			_DeformMesh( m_CustomMesh, arrMesh[i], mMeshPos );
			arrCombineData[i].mesh = arrMesh[i];
			arrCombineData[i].transform = Matrix4x4.identity;

			mMeshPos += extragap;
		}

		// Placed right after the last repeat, under the same end-of-spline test as the start mesh.
		if ( m_EndMesh != null && mMeshPos + CalcMeshSplineGap( m_EndMesh, 0 ) < 1.0f )
		{
			int idx = repeats;
			if ( m_StartMesh != null ) idx += 1;
			arrMesh[idx] = new Mesh();
			arrCombineData[idx] = new CombineInstance();
			_DeformMesh( m_EndMesh, arrMesh[idx], mMeshPos );
			arrCombineData[idx].mesh = arrMesh[idx];
			arrCombineData[idx].transform = Matrix4x4.identity;

			mMeshPos += CalcMeshSplineGap( m_EndMesh, 0 );
		}

		// Welding runs front to back over the repeats only, snapping each copy to the
		// already-welded copy before it; the start and end meshes are not welded.
		if ( m_WeldVerts ) {
            for (int i = 0; i < repeats-1; ++i ){
					arrMesh[i+1] = WeldVerts( arrMesh[i], arrMesh[i+1], m_WeldDistance );
					arrCombineData[i+1].mesh = arrMesh[i+1];
			}
		}

		//At this point we have everything in arrCombineData
		////MESH CREATION
		MeshFilter mf = gameObject.GetComponent<MeshFilter>();
		MeshCollider mc = gameObject.GetComponent<MeshCollider>();
		Mesh mesh = m_Mesh;

		// On a final bake with splitting, the pieces go to SplitMesh and m_Mesh is not given to
		// the filter. Otherwise any leftover child objects are destroyed and everything is
		// combined into m_Mesh.
		if ( bFinalBake && m_SplitMesh )
		{
			SplitMesh( arrCombineData );
		}else{
			DestroySplitMeshes();
			mesh.CombineMeshes( arrCombineData );
		}
        mesh.uv2 = null;
        if (mc != null)
        {
            mc.sharedMesh = mesh;
        }
		if ( bFinalBake && m_SplitMesh ){
            //Skip Shared MeshCreation
		}else{
			if ( mf != null ) mf.sharedMesh = mesh;
		}

		// Null slots are start or end pieces that were skipped.
		for (int i = 0; i < numRenderMeshes; ++i)
		{
			if (arrMesh[i] != null) DestroyImmediate(arrMesh[i]);
		}
		DestroyImmediate(dummyMesh);
	}






	///Helper functions for Mesh deformation
	public int CalcNumRepeats()
	{
		// Counts how many m_CustomMesh copies fit after m_MeshPos and the start and end meshes
		// while the running total stays below 1. With spline length 8, mesh depth 2 and no gap or
		// start/end meshes, each copy adds 0.25: totals 0.25, 0.5 and 0.75 count and 1.0 does not,
		// giving 3.
		float zlen = m_MeshPos;
		if ( m_StartMesh != null ) zlen += CalcMeshSplineGap( m_StartMesh, 0 );
		if ( m_EndMesh   != null ) zlen += CalcMeshSplineGap( m_EndMesh, 0   );

		float zgap = m_MeshZGap;

		int retval = 0;
		// Stops early when a step adds nothing (a zero-depth mesh with no gap) or a negative gap
		// drives the total below 0, since either way the total would never reach 1.
		while(zlen < 1f)
		{	float prev = zlen;
			zlen += CalcMeshSplineGap( m_CustomMesh, zgap );
			if(prev == zlen) break; // meshsize is zero?
			if(zlen < 0f) break; 
			if(zlen < 1f) retval++;
		}

		return retval;
	}

	/// <summary>
	/// Destroys every child GameObject of this transform, last first, whether or not SplitMesh
	/// created it.
	/// </summary>
	public void DestroySplitMeshes()
	{
		int childcount = transform.childCount;
		for ( int i = childcount - 1; i >= 0; i-- )
		{
			DestroyImmediate( transform.GetChild( i ).gameObject );
		}
	}

	/// <summary>
	/// Splits the combine list into chunks of m_SplitMeshCount, clamped to 1..length. The first
	/// chunk replaces the root MeshFilter's mesh. Each later chunk goes on a new child with the
	/// root's materials and an identity local transform, matching the index order used by
	/// GetMeshFilterIndex.
	/// </summary>
	public void SplitMesh( CombineInstance[] combine )
	{
		DestroySplitMeshes();
		MeshRenderer mr = GetComponent<MeshRenderer>();

		// Empties the root's existing shared mesh, and the collider's, so the old combined
		// geometry does not remain beside the split chunks.
		if(GetMeshFilter().sharedMesh != null){
				GetMeshFilter().sharedMesh.Clear();
				if (GetMeshCollider() != null) GetMeshCollider().sharedMesh.Clear();
		}
			


		int NumCombines = combine.Length;

        int repeats = Mathf.Clamp(m_SplitMeshCount, 1, NumCombines);
		int numsplits = NumCombines / repeats;

		// Ceiling division: 10 pieces in chunks of 3 give 3 full chunks, and the remainder adds a
		// fourth chunk holding 1 piece.
		if ( numsplits * repeats < NumCombines ) ++numsplits;

		int index = 0;
		for ( int j = 0; j < numsplits; ++j )
		{
			int numsplits2 = repeats;
            if (numsplits2 > (NumCombines - index))
            {
                numsplits2 = (NumCombines - index);
            }

			Mesh firstSplitMesh = new Mesh();
			CombineInstance[] splitCombine = new CombineInstance[numsplits2];
			for ( int i = 0; i < numsplits2; i++ )
			{
				splitCombine[i] = combine[index];
				index++;
			}
			firstSplitMesh.CombineMeshes( splitCombine );
			firstSplitMesh.name = "SplitMesh" + j.ToString();
			firstSplitMesh.RecalculateBounds();

			if(j == 0){
				GetMeshFilter().sharedMesh = firstSplitMesh;
			}else{
				GameObject splitgo = new GameObject();
				splitgo.name = "SplitMesh" + j.ToString();
				MeshFilter mf = splitgo.AddComponent<MeshFilter>();
				MeshRenderer meshrend = splitgo.AddComponent<MeshRenderer>();
				meshrend.sharedMaterials = mr.sharedMaterials;
				splitgo.transform.parent = transform;
				splitgo.transform.localScale = Vector3.one;
				splitgo.transform.localPosition = Vector3.zero;
				splitgo.transform.localRotation = Quaternion.identity;
				mf.mesh = firstSplitMesh;
			}
		}

	}

    /// <summary>
    /// Root mesh plus one per child transform, following SplitMesh's layout.
    /// </summary>
    public int GetNumMeshes()
    {
        return transform.childCount + 1;
    }

    /// <summary>
    /// Index 0 is the root object; index n is child n-1, in the order SplitMesh added them.
    /// </summary>
    public MeshFilter GetMeshFilterIndex(int index)
    {
        if (index == 0)
        {
            return gameObject.GetComponent<MeshFilter>();
        }else{
            return transform.GetChild(index - 1).gameObject.GetComponent<MeshFilter>();
        }

    }

    public MeshCollider GetMeshColliderIndex(int index)
    {
        if (index == 0)
        {
            return gameObject.GetComponent<MeshCollider>();
        }
        else
        {
            return transform.GetChild(index - 1).gameObject.GetComponent<MeshCollider>();
        }

    }

    public MeshFilter GetMeshFilter()
    {
        return gameObject.GetComponent<MeshFilter>();
    }

    public MeshCollider GetMeshCollider()
    {
        return gameObject.GetComponent<MeshCollider>();
    }

	/// <summary>
	/// Compares every vertex of the source against every vertex of the destination, so the cost
	/// grows with the product of their counts. Destination vertices within threshhold are moved
	/// onto the source position, and normals are recalculated only if something moved. The
	/// destination mesh is changed in place and returned.
	/// </summary>
	private Mesh WeldVerts( Mesh sourceMesh, Mesh destMesh, float threshhold )
	{
		//WELD POS BOTH
		Vector3[] endWay = sourceMesh.vertices;
		Vector3[] endAlong = destMesh.vertices;
		bool bDirty = false;
		for ( int i = 0; i < endWay.Length; ++i )
		{
			Vector3 v1 = endWay[i];
			for ( int j = 0; j < endAlong.Length; ++j )
			{
				if ( Vector3.Distance( v1, endAlong[j] ) < threshhold )
				{
					endAlong[j] = v1;
					bDirty = true;
				}
			}
		}
		if ( bDirty ) {
            destMesh.vertices = endAlong;
            destMesh.RecalculateNormals();
        }
        
		return destMesh;
	}

	/// <summary>
	/// Converts a mesh's depth along z, plus extragap, into a fraction of the spline length; depth
	/// 3 on a spline of 12 gives 0.25.
	/// </summary>
	private float CalcMeshSplineGap( Mesh mesh, float extragap )
	{
		float meshsize = mesh.bounds.size.z + extragap;
		float splinelen = m_spline.GetSplineLength();
		float retval = meshsize / splinelen;
		return retval;
	}

	/// <summary>
	/// Bends one copy of sourcemesh into destmesh. Each vertex's z picks a point on the spline, and
	/// its x and y are laid out in that point's rotated local plane. Triangles and UVs are copied
	/// from the source, then normals are recalculated for the bent shape.
	/// </summary>
	private void _DeformMesh( Mesh sourcemesh, Mesh destmesh, float MeshPos )
	{
		bool b2D = false;
		if ( m_extrudetype == SplineExtruder.ExtrudeType.XZ) {
			b2D = true;
		}

		Quaternion lookrot = Quaternion.identity;
		OrientedPoint op = new OrientedPoint();

		Vector3[] arrVert = sourcemesh.vertices;

		float splinelen = m_spline.GetSplineLength();
		float meshsize = sourcemesh.bounds.size.z;
		float meshper = meshsize / splinelen;

		for ( int i = 0; i < arrVert.Length; ++i )
		{
			Vector3 v = arrVert[i];

			// Remap is given the mesh's z bounds and the range 0..1. local_offset then adds that
			// value times the mesh's share of the spline to MeshPos, so a remapped 1 with meshper
			// 0.2 and MeshPos 0.3 lands at 0.5.
			v.z = UIHelpers.Remap (v.z, sourcemesh.bounds.center.z - sourcemesh.bounds.extents.z, sourcemesh.bounds.center.z + sourcemesh.bounds.extents.z, 0, 1);
			float local_offset = MeshPos + v.z * meshper;

			Vector3 p = m_spline.QuickGetSplinePosAndOrientation3D( local_offset, ref lookrot, b2D );

			op.position = p;
			op.position -= m_spline.transform.position; //move into local space

			// Twist taken from the curve at this vertex's spline position and applied about the
			// point's local forward axis.
			if ( m_UseTwistCurve )
			{
				Quaternion twistquat = Quaternion.identity;
				float angle = m_TwistCurve.Evaluate( local_offset ) * 360;
				twistquat = Quaternion.AngleAxis( angle, Vector3.forward );
				lookrot *= twistquat;
			}
			op.rotation = lookrot;
			op.scale = 1;

			// Depth has already been used up by the spline position, so only x and y (optionally
			// scaled) are placed around the point.
			v.z = 0;
			if(m_UseScaleCurve){
				float scaleFactor = m_ScaleCurve.Evaluate(local_offset);
				v.x = v.x * scaleFactor;
				v.y = v.y * scaleFactor;
			}
			v = op.LocalToWorld( v );
			arrVert[i] = v;
		}

		destmesh.Clear();
		destmesh.vertices = arrVert;
		destmesh.normals = sourcemesh.normals;
		destmesh.triangles = sourcemesh.triangles;
		destmesh.uv = sourcemesh.uv;
		destmesh.RecalculateNormals();
	}

    /// <summary>
    /// FINAL CREATE MESH
    /// </summary>
    public bool IsBaked()
    {
        // A disabled component counts as baked, and CreateMesh then leaves the current mesh alone.
        return enabled == false;
    }

	/// <summary>
	/// Rebuilds m_Mesh from the current settings. It does nothing when baked, when the spline is
	/// missing or not initialised, or before Awake has created m_Mesh. For swept shapes it samples
	/// m_divisions oriented points per extrude offset, moves them into the spline's local space,
	/// extrudes each piece and combines the pieces.
	/// </summary>
	public void CreateMesh(bool bFinalBake)
	{
        if (IsBaked()) return;
		if ( m_spline == null ) return;
		if ( !m_spline.IsInitialised() ) return;
		if ( m_Mesh == null )
			return;

        if (m_shapetype == ShapeType.CustomMesh)
		{
			DeformMesh(bFinalBake);
			return;
		}


        if (m_shapetype == ShapeType.NavMeshWall)
        {
            CreateOptimizedCollisionMesh();
            return;
        }



		initshape();

		MeshFilter mf = gameObject.GetComponent<MeshFilter>();
		Mesh mesh = m_Mesh;

        m_Mesh.Clear();


		// One array of oriented points per extrude offset; each array becomes a separate piece of
		// the combined mesh.
		int extrudecount = m_extrudeOffsets.Length;
		OrientedPoint[][] OPs = new OrientedPoint[extrudecount][];
		OrientedPoint op = new OrientedPoint();


		Quaternion lookrot = Quaternion.identity;
		Vector3 p = Vector3.zero;

		// Looping splines wrap a sample that reaches 1 back around from 0. Open splines clamp it to 1.
		bool looping = m_spline.m_IsLooping;
		bool b2D = false;


        if (m_extrudetype == SplineExtruder.ExtrudeType.XZ || m_shapetype == ShapeType.NavMeshWall)
        {
            b2D = true;
        }


		for (int e = 0; e < extrudecount; e++)
		{
			OPs[e] = new OrientedPoint[m_divisions];

			float t = 0;
			for (int c = 0; c < m_divisions; c++)
			{

				// The first sample is set directly so that m_divisions = 1 never divides by zero;
				// otherwise t = c/(m_divisions-1) runs evenly from 0 to 1.
				if (c == 0)
				{
					t = 0;
				}
				else {

					t = (float)(c) / ((float)(m_divisions - 1));
				}

				// Worked case for start 0.5 and length 1 at the last division: t = 1*1 + 0.5 =
				// 1.5, which a looping spline wraps to 0.5 and an open spline clamps to 1.
				t *= m_extrudeOffsets[e].m_ExtrudeLength;
				t += m_extrudeOffsets[e].m_ExtrudeStart;

				if (looping)
				{
					if (t >= 1)
					{
						t = Mathf.Repeat(t, 1f);
					}
				}
				else {
					if (t > 1)
					{
						t = 1;
					}
				}



				p = m_spline.QuickGetSplinePosAndOrientation3D(t, ref lookrot, b2D);

				// The twist is multiplied onto the spline's orientation, so lookrot carries it
				// into op.rotation.
				if (m_UseTwistCurve)
				{
					Quaternion twistquat = Quaternion.identity;
					float angle = m_TwistCurve.Evaluate(t) * 360;
					twistquat = Quaternion.AngleAxis(angle, Vector3.forward);
					lookrot *= twistquat;
				}

				// Always stored in op.scale. Extrude uses it only when m_UseScaleCurve is set,
				// while ExtrudeCapped always multiplies by it.
				float scaleFactor = 1;
				if(m_UseScaleCurve){
					scaleFactor = m_ScaleCurve.Evaluate(t);
				}
				op.scale = scaleFactor;

				op.position = p;
				op.position -= m_spline.transform.position; //move into local space
				op.rotation = lookrot;
				OPs[e][c] = op;


			}
		}


        // Caps apply only to CustomShape with m_Capped and at least one of m_cap1/m_cap2; every
        // other combination sweeps without caps.
        if (m_shapetype == ShapeType.CustomShape && m_Capped == true)
        {
            if ((m_cap1 == true) || (m_cap2 == true))
            {
                ExtrudeMultipleCapped(mesh, m_shape, OPs, m_VTiling, m_customshapeVerts, m_FlipCaps);
            }
            else {
                ExtrudeMultiple(mesh, m_shape, OPs);
            }
        }
        else {
            ExtrudeMultiple(mesh, m_shape, OPs);
        }


        // Requires a MeshFilter; the mesh is renamed after the GameObject on each build.
        mf.sharedMesh = mesh;
        mf.sharedMesh.name = gameObject.name;
        
		MeshCollider mc = gameObject.GetComponent<MeshCollider>();
		if (mc != null)
		{
			mc.sharedMesh = mesh;
		}
	}

    /// <summary>
    /// Extrudes each path into its own temporary mesh with caps at its ends, combines them into
    /// mesh and destroys the temporaries. Every piece gets caps, not only the overall ends.
    /// </summary>
    void ExtrudeMultipleCapped(Mesh mesh, UIExtrudeShape shape, OrientedPoint[][] path, float vTiling, Vector2[] capverts, bool bFlipCaps)
    {
        int numExtrudes = path.Length;
        Mesh[] arrMesh = new Mesh[numExtrudes];
        CombineInstance[] arrCombineData = new CombineInstance[numExtrudes];

        for (int i = 0; i < numExtrudes; ++i)
        {
            arrMesh[i] = new Mesh();
            arrCombineData[i] = new CombineInstance();

            ExtrudeCapped(arrMesh[i], shape, path[i], vTiling, capverts, bFlipCaps, m_cap1, m_cap2);
            arrCombineData[i].mesh = arrMesh[i];
            arrCombineData[i].transform = Matrix4x4.identity;
        }

        mesh.CombineMeshes(arrCombineData);

        for (int i = 0; i < numExtrudes; ++i)
        {
            DestroyImmediate(arrMesh[i]);
        }
    }

    /// <summary>
    /// Same combine flow as ExtrudeMultipleCapped but without caps, using m_UseScaleCurve and
    /// m_VTiling from the component.
    /// </summary>
    void ExtrudeMultiple(Mesh mesh, UIExtrudeShape shape, OrientedPoint[][] path)
    {
        int numExtrudes = path.Length;
        Mesh[] arrMesh = new Mesh[numExtrudes];
        CombineInstance[] arrCombineData = new CombineInstance[numExtrudes];

        for (int i = 0; i < numExtrudes; ++i)
        {
            arrMesh[i] = new Mesh();
            arrCombineData[i] = new CombineInstance();


            Extrude(arrMesh[i], shape, path[i], m_UseScaleCurve, m_VTiling, false);
            arrCombineData[i].mesh = arrMesh[i];
            arrCombineData[i].transform = Matrix4x4.identity;
        }

        mesh.CombineMeshes(arrCombineData);

        for (int i = 0; i < numExtrudes; ++i)
        {
            DestroyImmediate(arrMesh[i]);
        }
    }


    ///<summary>
    /// Mesh creation functions
    ///</summary>
    static int[] MakeCap(Vector2[] points)
    {
        // Triangulates the cap outline into index triples that refer to positions in points.
        Triangulator tr = new Triangulator(points);
        int[] retvals = tr.Triangulate();
        return retvals;
    }


    /// <summary>
    /// Sweeps shape along path as Extrude does and adds cap vertices and triangles at the first and
    /// last points. Vertex layout: all rings first (vertsInShape per ring), then the start cap's
    /// points, then the end cap's. Index layout: side quads first, then cap triangles in the same
    /// order. Cap UVs stay at zero.
    /// </summary>
    public static void ExtrudeCapped(Mesh mesh, UIExtrudeShape shape, OrientedPoint[] path, float vTiling, Vector2[] capverts, bool bFlipCaps, bool cap1, bool cap2)
    {
        var vertsInShape = shape.verts.Length;
        var segments = path.Length - 1;
        int rowsInMesh = path.Length;

        // Each index pair in lines makes one quad per segment, which is 6 indices, so lines.Length
        // * segments * 3 indices in all.
        int vertexCount = vertsInShape * rowsInMesh;
        var triCount = shape.lines.Length * segments;
        var triIndexCount = triCount * 3;


        int[] desiredcapindices_1 = null;
        int[] desiredcapindices_2 = null;

        var normalcap1 = Vector3.back;
        var normalcap2 = Vector3.forward;
        List<int> triangles = new List<int>(MakeCap(capverts));

        // Start and end caps use opposite winding and opposite normals; flipping swaps which
        // winding and which normal each end gets.
        if (bFlipCaps)
        {
            desiredcapindices_2 = triangles.ToArray();
            triangles.Reverse();
            desiredcapindices_1 = triangles.ToArray();

            normalcap2 = Vector3.back;
            normalcap1 = Vector3.forward;
        }
        else {
            desiredcapindices_1 = triangles.ToArray();
            triangles.Reverse();
            desiredcapindices_2 = triangles.ToArray();
        }


        var capvertcount = capverts.Length;
        int capcount = 0;
        if (cap1)
        {
            capcount += 1;
        }
        if (cap2)
        {
            capcount += 1;
        }


        // With 4 cap points and both caps on, 8 vertices are appended; the cap index count is
        // added once per enabled cap.
        vertexCount += (capvertcount * capcount);
        triIndexCount += (desiredcapindices_1.Length * capcount);

        var triangleSequence = new int[triIndexCount];

        var tris = new Vector3[vertexCount];
        var normals = new Vector3[vertexCount];
        var uvs = new Vector2[vertexCount];


        //alloc cap verts and indices in the array
        int vctmp = vertexCount - (capvertcount * capcount);
        // Cap data is written from these offsets, just past the ring vertices and the side
        // indices. The offsets advance after the first cap so the second cap follows it, and cap
        // triangle indices are rebased by vctmp onto their own vertex block.
        int tstmp = triIndexCount - (desiredcapindices_1.Length * capcount);

        if (cap1)
        {
            //build the verts for the cap (we want it to smooth all the way round now)

            for (int j = 0; j < capverts.Length; ++j)
            {     //for each spline portion

                // Cap points are scaled by the point's scale and transformed like ring vertices.
                // Their normal is the point's local back direction, or forward when flipped.
                tris[vctmp + j] = path[0].LocalToWorld((Vector3)(capverts[j] * path[0].scale));
                normals[vctmp + j] = path[0].LocalToWorldDirection(normalcap1);
            }

            //allocate the inidices in the array
            for (int j = 0; j < desiredcapindices_1.Length; ++j)
            {
                //the ith triangle added above plus the count of triangles in the footer
                triangleSequence[tstmp + j] = (desiredcapindices_1[j] + vctmp);
            }

            tstmp += desiredcapindices_1.Length; //move along the array
            vctmp += capvertcount; //move along the array


        }

        // The end cap uses the last path point and desiredcapindices_2; both index arrays have the
        // same length, being one array and its reverse.
        if (cap2)
        {

            //build the verts for the cap (we want it to smooth all the way round now)
            for (int j = 0; j < capverts.Length; ++j)
            {     //for each spline portion
                tris[vctmp + j] = path[path.Length - 1].LocalToWorld((Vector3)(capverts[j] * path[path.Length - 1].scale));
                normals[vctmp + j] = path[path.Length - 1].LocalToWorldDirection(normalcap2);
            }

            //allocate the inidices in the array
            for (int j = 0; j < desiredcapindices_1.Length; ++j)
            {
                //the ith triangle added above plus the count of triangles in the footer
                triangleSequence[tstmp + j] = (desiredcapindices_2[j] + vctmp);
            }
        }

        //for all the points on the curve
        for (int i = 0; i < path.Length; ++i)
        {



            var curveOffset = (i * vertsInShape);

            for (int j = 0; j < vertsInShape; ++j)
            {     //for each spline portion

                var pointIndex = curveOffset + j;

                tris[pointIndex] =

                path[i].LocalToWorld((Vector3)(shape.verts[j] * path[i].scale));

                //reorient the normals
                normals[pointIndex] =

                path[i].LocalToWorldDirection((Vector3)shape.normals[j]);

                //calc the V
                //calculate the UV for this coord pair based on the global counters and sizes
                var vLength = ((float)i / (rowsInMesh - 1)) * vTiling;

                // U comes from the shape and V from the ring's position along the path.
                uvs[pointIndex] = new Vector2(shape.us[j], vLength);
            }
        }

        //create the sequence of vert indices defining the edge loops and the segments ends
        var lineptindex = 0;


        for (int i = 0; i < segments; i++)
        {
            var vertsegmentoffset = i * vertsInShape;

            for (int j = 0; j < shape.lines.Length; j += 2)
            {

                // A and D lie on the next ring, B and C on the current one; the quad becomes
                // triangles A-B-C and C-D-A. For 2 shape verts with lines {0,1}, segment 0 gives
                // 2,0,1 and 1,3,2.
                var A = vertsegmentoffset + shape.lines[j] + vertsInShape;
                var B = vertsegmentoffset + shape.lines[j];
                var C = vertsegmentoffset + shape.lines[j + 1];
                var D = vertsegmentoffset + shape.lines[j + 1] + vertsInShape;

                triangleSequence[lineptindex] = A;
                lineptindex++;
                triangleSequence[lineptindex] = B;
                lineptindex++;
                triangleSequence[lineptindex] = C;
                lineptindex++;
                triangleSequence[lineptindex] = C;
                lineptindex++;
                triangleSequence[lineptindex] = D;
                lineptindex++;
                triangleSequence[lineptindex] = A;
                lineptindex++;

            }

        }


        // Clearing first and setting vertices before triangles means every new index refers to a
        // vertex that already exists.
        mesh.Clear();
        mesh.vertices = tris;
        mesh.triangles = triangleSequence;
        mesh.normals = normals;
        mesh.uv = uvs;
    }


    //Build Extruded Mesh from Shape

    public static void Extrude(Mesh mesh, UIExtrudeShape shape, OrientedPoint[] path, bool UseScaleCurve, float VTiling, bool RecalcNormals)
    {


        // Builds a strip mesh with one ring of shape.verts per path point, each placed by that
        // point's position and rotation, and quads joining consecutive rings along each line pair.
        // Shape verts are scaled by the point's scale only when UseScaleCurve is set. Without
        // RecalcNormals, the shape's 2D normals rotated by each point are kept.
        var vertsInShape = shape.verts.Length;
        var segments = path.Length - 1;
        int rowsInMesh = path.Length;
        var edgeloops = shape.lines.Length;

        // A 2-vertex ribbon with lines {0,1} over 128 points gives 256 vertices and 2 * 127 * 3 =
        // 762 indices.
        int vertexCount = vertsInShape * rowsInMesh;
        var triCount = edgeloops * segments;
        var triIndexCount = triCount * 3;

        var triangleSequence = new int[triIndexCount];

        var tris = new Vector3[vertexCount];
        var normals = new Vector3[vertexCount];
        var uvs = new Vector2[vertexCount];

        //for all the points on the curve
        for (int i = 0; i < path.Length; ++i)
        {
            var curveOffset = (i * vertsInShape);

            for (int j = 0; j < vertsInShape; ++j)
            {     //for each spline portion

                var pointIndex = curveOffset + j;

                if (UseScaleCurve)
                {
                    tris[pointIndex] =
                        path[i].LocalToWorld((Vector3)(shape.verts[j] * path[i].scale));
                }else{
                    tris[pointIndex] =
                        path[i].LocalToWorld((Vector3)shape.verts[j]);
                }

                //reorient the normals
                normals[pointIndex] =

                path[i].LocalToWorldDirection((Vector3)shape.normals[j]);

                //calc the V
                //calculate the UV for this coord pair based on the global counters and sizes
                var vLength = ((float)i / (rowsInMesh - 1)) * VTiling;

                uvs[pointIndex] = new Vector2(shape.us[j], vLength);
            }
        }

        //create the sequence of vert indices defining the edge loops and the segments ends
        var lineptindex = 0;
        for (int i = 0; i < segments; i++)
        {
            var vertsegmentoffset = i * vertsInShape;
            for (int j = 0; j < shape.lines.Length; j += 2)
            {

                var A = vertsegmentoffset + shape.lines[j] + vertsInShape;
                var B = vertsegmentoffset + shape.lines[j];
                var C = vertsegmentoffset + shape.lines[j + 1];
                var D = vertsegmentoffset + shape.lines[j + 1] + vertsInShape;

                triangleSequence[lineptindex] = A;
                lineptindex++;
                triangleSequence[lineptindex] = B;
                lineptindex++;
                triangleSequence[lineptindex] = C;
                lineptindex++;
                triangleSequence[lineptindex] = C;
                lineptindex++;
                triangleSequence[lineptindex] = D;
                lineptindex++;
                triangleSequence[lineptindex] = A;
                lineptindex++;

            }
        }

        mesh.Clear();
        mesh.vertices = tris;
        mesh.triangles = triangleSequence;
        mesh.normals = normals;
        mesh.uv = uvs;

        if (RecalcNormals)
        {
            mesh = FixLoopingMeshNormals(mesh, shape, path.Length);
        }

    }

    /// <summary>
    /// Pairs a vertex with another that shares its place across a seam: firstvert is the one kept,
    /// seamvert the one replaced.
    /// </summary>
    public class VertexSeam
    {
        public int firstvert;
        public int seamvert;
    }


	/// <summary>
	/// True only when there are at least two rings and every vertex of the first ring equals the
	/// matching vertex of the last, as on a closed loop.
	/// </summary>
	public static bool AreFirstAndLastSegmentsIdentical( Mesh mesh, UIExtrudeShape shape, int numextrudes )
	{
		if ( numextrudes > 1 )
		{
			int vertspershape = shape.verts.Length;
			Vector3[] verts = mesh.vertices;
			int segment_1_offset = 0;
			int segment_2_offset = vertspershape * ( numextrudes - 1 );
			for ( int v = 0; v < vertspershape; ++v )
			{
				if ( verts[segment_1_offset + v] != verts[segment_2_offset + v] )
				{
					return false;
				}
			}

			return true;
		}
		return false;
	}


	/// <summary>
	/// Recomputes normals so both sides of a seam shade alike. Seam vertices are swapped for their
	/// partners in the triangle list, so the recalculation averages faces from both sides onto the
	/// first vertex. That normal is then copied to each seam vertex, and the original triangles are
	/// put back. Two seams are handled: each ring's last vertex against its first, and the last
	/// ring against the first.
	/// </summary>
	public static Mesh FixLoopingMeshNormals( Mesh mesh, UIExtrudeShape shape, int numextrudes )
	{
		bool bSeamJoins = false;
		if ( AreFirstAndLastSegmentsIdentical( mesh, shape, numextrudes ) )
		{
			bSeamJoins = true;
		}

		if ( !shape.uvseamneedscorrecting && !bSeamJoins )
		{
			mesh.RecalculateNormals();
			return mesh;
		}

		// Two copies: retriangles is rewritten for the normal pass, while triangles keeps the real
		// topology to put back.
		int[] triangles = mesh.GetTriangles( 0 );
		int[] retriangles = mesh.GetTriangles( 0 );

		List<VertexSeam> seamverts = new List<VertexSeam>();

		// UV seam pairs: in each ring the last vertex is paired with the first, so with 8 verts
		// per ring 7 pairs with 0, 15 with 8, and so on.
		if ( shape.uvseamneedscorrecting )
		{
			int firstvertices = 0;
			int seamverties = shape.verts.Length - 1;
			for ( int i = 0; i < numextrudes; ++i )
			{

				VertexSeam vs = new VertexSeam();
				vs.firstvert = firstvertices;
				vs.seamvert = seamverties;

				seamverts.Add( vs );

				firstvertices += shape.verts.Length;
				seamverties += shape.verts.Length;
			}
		}

		// Loop seam pairs: each vertex of the last ring with the same vertex of the first ring.
		if ( bSeamJoins )
		{
			int vertspershape = shape.verts.Length;
			int firstSegment_Offset = 0;
			int seamSegment_Offset = vertspershape * ( numextrudes - 1 );

			for ( int j = 0; j < vertspershape; ++j )
			{
				VertexSeam vs = new VertexSeam();
				vs.firstvert = firstSegment_Offset + j;
				vs.seamvert = seamSegment_Offset + j;

				seamverts.Add( vs );
			}

		}

		ReplaceSeamVerts( ref retriangles, seamverts );

		mesh.triangles = retriangles;
		mesh.RecalculateNormals();
		Vector3[] normals = mesh.normals;

		ReplaceSeamNormals( ref triangles, ref normals, seamverts );

		mesh.triangles = triangles;
		mesh.normals = normals;

		return mesh;
	}

    /// <summary>
    /// Replaces every occurrence of a seam vertex index with its first vertex, testing each
    /// triangle index against all pairs.
    /// </summary>
    public static void ReplaceSeamVerts(ref int[] triangles, List<VertexSeam> seams)
    {
        for (int i = 0; i < triangles.Length; ++i)
        {
            for (int j = 0; j < seams.Count; ++j)
            {
                if (triangles[i] == seams[j].seamvert)
                {
                    triangles[i] = seams[j].firstvert;
                }
            }
        }
    }


    /// <summary>
    /// Copies the first vertex's normal onto each seam vertex that appears in at least one
    /// triangle.
    /// </summary>
    public static void ReplaceSeamNormals(ref int[] triangles, ref Vector3[] normals, List<VertexSeam> seams)
    {
        for (int i = 0; i < triangles.Length; ++i)
        {
            for (int j = 0; j < seams.Count; ++j)
            {
                if (triangles[i] == seams[j].seamvert)
                {
                    normals[seams[j].seamvert] = normals[seams[j].firstvert];
                }
            }

        }
    }


/// <summary>
/// SHAPE CREATE FUNCTIONS
/// </summary>

 

    //this init function is for all the shape data
    private void initshape()
    {
        // Creates a default two-point shape only when none exists: a flat line from x=1 to x=-1
        // with upward normals and U from 0 to 1. The shape for the selected type is then rebuilt;
        // CustomShape and CustomMesh keep m_shape as it is.
        if (m_shape == null)
        {
            m_shape = new UIExtrudeShape();

            m_shape.verts = new Vector2[2];
            m_shape.normals = new Vector2[2];
            m_shape.us = new float[2];
            m_shape.lines = new int[2];

			m_shape.verts[0] = new Vector2 (1, 0f);
            m_shape.verts[1] = new Vector2(-1, 0f);
            
            m_shape.normals[0] = Vector2.up;
            m_shape.normals[1] = Vector2.up;

            m_shape.us[0] = 0;
            m_shape.us[1] = 1;

            m_shape.lines[0] = 0;
            m_shape.lines[1] = 1;

        }

        if (m_shapetype == ShapeType.Cube)
        {
            CreateCube(m_CubeDivisions, m_CubeSize, m_CubeOffset);
        }

        if (m_shapetype == ShapeType.NavMeshWall)
        {
            CreateNavWall();
        }

        if (m_shapetype == ShapeType.Ribbon)
        {
            CreateRibbon(m_RibbonOffset, m_RibbonSize, m_RibbonDivisions);
        }

        if (m_shapetype == ShapeType.Tube)
        {
            CreateTube(m_TubeDivisions);
        }

        if (m_shapetype == ShapeType.Curve)
        {
            CreateCurveMultiFace();
            // Curve shapes then get their U values from arc length or from the texture curve.
            ApplyUTiling();
        }
    }

	/// <summary>
	/// Sets the curve shape's U coordinates. By default U grows with the length of each face in
	/// turn, starting at m_UOffset, so the texture runs on around the profile. With custom
	/// texturing, each U is read from the texture curve's key values instead.
	/// </summary>
	void ApplyUTiling()
	{
		if( !m_CustomTexturing ) {
			int	vert_count = m_shape.verts.Length;
			float total_arc_length = 0;
			// The loop steps two vertices per face, matching CreateCurveMultiFace's one division
			// per face, and uses the same index to read lines.
			for (int i = 0; i < vert_count; i += 2) {
				total_arc_length += GetLineLength(i);
			}

			// Worked case: face lengths 1 and 3 with tiling 1 and offset 0 give a total of 4 and U
			// values 0, 0.25, 0.25, 1. Tiling 2 halves the total, giving 0, 0.5, 0.5, 2.
			total_arc_length *= 1.0f / m_UTiling;

			m_shape.us[0] = m_UOffset;
			for (int i = 0; i < vert_count; i += 2) {
				float u_off =  GetLineLength(i) / total_arc_length;
				float u = m_shape.us[i] + u_off;
				m_shape.us[i+1] = u;
				if(i+2 < vert_count) m_shape.us[i+2] = u;
			}
		}

		if(m_CustomTexturing){
			for(int i = 0; i < m_shape.us.Length; i++) {
				m_shape.us[i] = m_TextureCurve.keys[i].value;
			}
		}
	}

    /// <summary>
    /// Length of the face whose index pair starts at lines[index].
    /// </summary>
    private float GetLineLength( int index)
	{
		Vector2 a = m_shape.verts[m_shape.lines[index]];
		Vector2 b = m_shape.verts[m_shape.lines[index + 1]];
		return (a - b).magnitude;
	}

    ///MultiFace Curve Shape
    private void CreateCurveMultiFace()
    {
        // Builds the curve profile. Each span between consecutive shape-curve keys becomes its own
        // face with two unshared vertices, so 3 keys give 2 faces, 4 vertices and 4 line indices.
        // Points come from key times (x) and curve values (y), then are scaled, aligned, rotated
        // and offset.
        int v_length = m_ShapeCurve.keys.Length;
        int n_div = 1;
        int vert_count = (n_div + 1) * (v_length-1);
        int line_count = n_div * 2 * (v_length-1);

		/// Reset texture curve when sizes dont match
		int of_length = m_ShapeCurve.keys.Length;
		int tc_length = (of_length-1)*2;
		// When the key count has changed, the texture curve is rebuilt with 2 keys per face, at
		// times 0-1, 2-3 and so on, with values 0 and 1 and infinite tangents. Earlier values are
		// then copied back as far as they fit.
		if(tc_length != m_TextureCurve.keys.Length) {
			/// Create new texture curve
			m_TextureCurve = new AnimationCurve ();
			float v = 0.0f;
			for (int i = 0; i < tc_length; i+=2) {
				/// Chain unconnected linear line segments
				m_TextureCurve.AddKey(new Keyframe(v, 0.0f, float.PositiveInfinity, float.PositiveInfinity));
				m_TextureCurve.AddKey(new Keyframe(v+1, 1.0f, float.PositiveInfinity, float.PositiveInfinity));
				v+=2.0f;
			}

			/// Copy texture values if present
			if (m_OldTextureKeys != null && m_OldTextureKeys.Length > 0 ) {
				Keyframe[] keys = m_TextureCurve.keys;
				for (int i = 0; i < m_OldTextureKeys.Length; ++i) {
					if (i<tc_length) {
						keys [i].value = m_OldTextureKeys [i].value;
					}
				}
				m_TextureCurve.keys = keys;
			}
		}

		/// Remember latest ShapeCurve keys for quick texture curve conformation
		m_OldTextureKeys = m_TextureCurve.keys;

        m_shape.verts = new Vector2[vert_count];
        m_shape.normals = new Vector2[vert_count];
        m_shape.us = new float[vert_count];
        m_shape.lines = new int[line_count];

        Vector2 xy1 = Vector2.zero;
        Vector2 xy2 = Vector2.zero;


		Vector2 align = Vector2.zero;
		
		if ( m_ShapeAlignment == MeshAlignmentType.Centre ) align.x = m_ShapeScale.x * 0.5f;
		else if ( m_ShapeAlignment == MeshAlignmentType.Right ) align.x = m_ShapeScale.x;


        // Each point after the first closes a face with the previous point.
        for (int i = 0; i < v_length ; i++)
        {
            float time = m_ShapeCurve.keys[i].time;
            xy2.y = m_ShapeCurve.Evaluate(time) * m_ShapeScale.y;
            xy2.x = time * m_ShapeScale.x;
			xy2 -= align;

            xy2 = RotPoint(xy2, m_ShapeAngle);
            xy2 += m_ShapeOffset;
            if (i > 0)
            {
                //UI CREATE FACE
                CreateFaces(i - 1, xy1, xy2, n_div, m_InvertNormals);
            }
            xy1 = xy2; //save for next
        }
    }

    /// <summary>
    /// Writes face facecount into m_shape: ndiv+1 vertices from xy1 to xy2 with U rising from 0 to
    /// 1, line pairs between neighbours, and a normal at right angles to each segment. Unless
    /// invertnormal is set, each line pair runs from the later vertex to the earlier one.
    /// </summary>
    private void CreateFaces(int facecount, Vector2 xy1, Vector2 xy2, int ndiv, bool invertnormal)
    {
        int vertStart = (ndiv + 1) * facecount;
        int lineStart = ndiv * 2 * facecount;
        float dx = (xy1.x - xy2.x) / ndiv;
        float dy = (xy1.y - xy2.y) / ndiv;
        float du = 1 / (float)ndiv;
        float x = xy1.x;
        float y = xy1.y;

        float u = 0;
        for (int i = 0; i <= ndiv; i++)
        {
            m_shape.verts[vertStart + i] = new Vector2(x, y);
            m_shape.us[vertStart + i] = u;
            x -= dx;
            y -= dy;
            u += du;
        }

        int edgeCount = ndiv * 2;
        int ed = vertStart;


        for (int i = 0; i < edgeCount; i += 2)
        {
            if (invertnormal)
            {
                m_shape.lines[lineStart + i] = ed;
                m_shape.lines[lineStart + i + 1] = ed + 1;
            }
            else {
                m_shape.lines[lineStart + i] = ed + 1;
                m_shape.lines[lineStart + i + 1] = ed; 
            }

            Vector2 p0 = m_shape.verts[ed];
            Vector2 p1 = m_shape.verts[ed + 1]; ;

            if (invertnormal)
            {
                p0 = p1;
                p1 = m_shape.verts[ed];
            }
   
            

            float xdif = p0.x - p1.x;
            float ydif = p0.y - p1.y;

            // Each vertex gets the normal of the segment that starts at it; the last vertex keeps
            // the final segment's normal.
            m_shape.normals[ed] = new Vector2(ydif, -xdif).normalized;
            m_shape.normals[ed + 1] = new Vector2(ydif, -xdif).normalized;
            ed++;
        }
    }

    /// <summary>
    /// A one-division box: with width 0.1, height 1 and offset 0 it spans x 0..0.1 and y 0..1.
    /// </summary>
    private void CreateNavWall()
    {
        Vector2 cubesize;
        cubesize.x = m_NavWallWidth;
        cubesize.y = m_NavWallHeight;
        
        
        Vector2 cubeoffset;
        cubeoffset.x = m_NavWallWidth;
        cubeoffset.y = m_NavWallOffset;

        CreateCube( 1, cubesize, cubeoffset);
    }

    /// <summary>
    /// Writes up to four faces as separate strips, so each corner has separate vertices per face:
    /// left (x at offset - size, running down), right (x at offset, running up), bottom and top.
    /// Each face has ndiv+1 vertices and ndiv line pairs, laid out one after another.
    /// </summary>
    private void CreateCube(int ndiv, Vector2 cubesize, Vector2 cubeoffset)
    {
        bool b1D = false;
        // A zero width would give zero-area bottom and top faces, so only the left and right faces
        // are made; they coincide and face opposite ways.
        if (cubesize.x == 0)
        {
            b1D = true;
        }


        int visibleFaces = 4;
        if (b1D)
        {
            visibleFaces = 2;
        }
        

        int length = (ndiv + 1) * visibleFaces;
        int offset = ndiv * 2 * visibleFaces;

        m_shape.verts = new Vector2[length];
        m_shape.normals = new Vector2[length];
        m_shape.us = new float[length];
        m_shape.lines = new int[offset];

        Vector2 xy1 = Vector2.zero;
        Vector2 xy2 = Vector2.zero;


        int currentface = 0;

        // Face 1
        xy1.x = cubeoffset.x + -cubesize.x;
        xy1.y = cubeoffset.y + cubesize.y;
        xy2.x = cubeoffset.x + -cubesize.x;
        xy2.y = cubeoffset.y;

        CreateFace(currentface, xy1, xy2, ndiv, m_InvertNormals);
        currentface++;


        // Face 2
        xy1.x = cubeoffset.x;
        xy1.y = cubeoffset.y;
        xy2.x = cubeoffset.x;
        xy2.y = cubeoffset.y + cubesize.y;

        CreateFace(currentface, xy1, xy2, ndiv, m_InvertNormals);
        currentface++;

        if (!b1D)
        {
            // Face 3
            xy1.x = cubeoffset.x + -cubesize.x;
            xy1.y = cubeoffset.y;
            xy2.x = cubeoffset.x;
            xy2.y = cubeoffset.y;

            CreateFace(currentface, xy1, xy2, ndiv, m_InvertNormals);
            currentface++;

            // Face 4
            xy1.x = cubeoffset.x;
            xy1.y = cubeoffset.y + cubesize.y;
            xy2.x = cubeoffset.x + -cubesize.x;
            xy2.y = cubeoffset.y + cubesize.y;

            CreateFace(currentface, xy1, xy2, ndiv, m_InvertNormals);

        }
    }

    /// <summary>
    /// Cube and ribbon counterpart of CreateFaces: U runs from 1 down to 0, and line pairs run from
    /// the earlier vertex to the later one unless inverted. Normals are the segment direction
    /// turned clockwise, so cube face 1, running from (ox-sx, oy+sy) down to (ox-sx, oy), gets (-1,
    /// 0).
    /// </summary>
    private void CreateFace(int facecount, Vector2 xy1, Vector2 xy2, int ndiv, bool invertnormal)
    {
        int vertStart = (ndiv + 1) * facecount;
        int lineStart = ndiv * 2 * facecount;
        float dx = (xy1.x - xy2.x) / ndiv;
        float dy = (xy1.y - xy2.y) / ndiv;
        float du = 1 / (float)ndiv;
        float x = xy1.x;
        float y = xy1.y;
        float u = 1;
        for (int i = 0; i <= ndiv; i++)
        {
            m_shape.verts[vertStart + i] = new Vector2(x, y);
            m_shape.us[vertStart + i] = u;
            x -= dx;
            y -= dy;
            u -= du;
        }

        int edgeCount = ndiv * 2;
        int ed = vertStart;


        for (int i = 0; i < edgeCount; i += 2)
        {
   
            m_shape.lines[lineStart + i] = ed;
            m_shape.lines[lineStart + i + 1] = ed + 1;
            if (invertnormal)
            {
                m_shape.lines[lineStart + i] = ed + 1;
                m_shape.lines[lineStart + i + 1] = ed;
            }
   
           

            Vector2 p0 = m_shape.verts[ed];
            Vector2 p1 = m_shape.verts[ed + 1]; ;

            if (invertnormal)
            {
                p0 = p1;
                p1 = m_shape.verts[ed];
            }

           

            float xdif =  p1.x - p0.x;
            float ydif =  p1.y - p0.y;

   
            m_shape.normals[ed] = new Vector2(ydif, -xdif).normalized;
            m_shape.normals[ed + 1] = new Vector2(ydif, -xdif).normalized;
            ed++;
        }
    }

    /// <summary>
    /// Rotates pos counter-clockwise about the origin by angle degrees: (1,0) at 90 becomes (0,1).
    /// </summary>
    private Vector2 RotPoint(Vector2 pos, float angle)
    {
        Vector2 ret = Vector2.zero;
        float rad = Mathf.Deg2Rad * angle;
        float cos = Mathf.Sin(rad);
        float sin = Mathf.Cos(rad);

        ret.x = pos.x * sin - pos.y * cos;
        ret.y = pos.x * cos + pos.y * sin;

        return ret;
    }

    //create ribbon based on a shape shader - spinning ribbon effect
    //taken form ribbon extrude shape
    private void CreateRibbon(Vector2 offset, float width, int ndiv)
    {

        // A straight face of the given width centred on the origin, rotated by m_RibbonAngle and
        // then moved by offset. Width 2 at angle 90 runs from (0,1) to (0,-1) before the offset.
        int vertdiv = 1;
        if (m_DoubleSided)
        {
            vertdiv = 2;
        }

        int length =  (ndiv + 1) * vertdiv;
        int offst =  ndiv * 2 * vertdiv;


        m_shape.verts = new Vector2[length];
        m_shape.normals = new Vector2[length];
        m_shape.us = new float[length];
        m_shape.lines = new int[offst];

        Vector2 xy1 = Vector2.zero;
        Vector2 xy2 = Vector2.zero;

        xy1.x += width * 0.5f;
        xy2.x -= width * 0.5f;

        xy1 = RotPoint(xy1, m_RibbonAngle);
        xy2 = RotPoint(xy2, m_RibbonAngle);

        xy1 += offset;
        xy2 += offset;

        CreateFace(0, xy1, xy2, ndiv, m_InvertNormals);
        // The back face runs the other way, so its normals point opposite.
        if (m_DoubleSided)
        {
            CreateFace(1, xy2, xy1, ndiv, m_InvertNormals);
        }
    }

    /// <summary>
    /// Builds an arc of ndiv segments with ndiv+1 points and U running from 1 down to 0. Points use
    /// sin for x and cos for y, starting at AngleOffset and stepping by -Angle/ndiv. With ndiv 4,
    /// Angle 360 and offset 0 the points are (0,r), (-r,0), (0,-r), (r,0), (0,r): the first and
    /// last coincide, giving the closed ring its own seam vertex for U.
    /// </summary>
    private void CreateTube(int ndiv)
    {
        
		int length =  ndiv + 1;
		int offset =  ndiv * 2;
		m_shape.verts = new Vector2[length];
		m_shape.normals = new Vector2[length];
		m_shape.us = new float[length];
		m_shape.lines = new int[offset];

		float du = 1 / (float)ndiv;
		float angle= AngleOffset;
		float angleDelta = -(1 * Angle / ndiv);

		float u = 1;
		for (int i = 0; i <= ndiv; i++)
		{
			float rad = Mathf.Deg2Rad * (angleDelta * i + angle);
			float qx = Mathf.Sin(rad) * m_radius;
			float qy = Mathf.Cos(rad) * m_radius;
			qx += m_TubeOffset.x;
			qy += m_TubeOffset.y;
		
			m_shape.verts[i] = new Vector2(qx, qy);
			m_shape.us[i] = u;
			
			u -= du;

        }

		int edgecount = ndiv * 2;
		int ed = 0;


		for (int i = 0; i < edgecount; i += 2)
		{
			if(m_InvertNormals)
			{
				m_shape.lines[i] = ed+1;
				m_shape.lines[i + 1] = ed;
			}else{
				m_shape.lines[i] = ed;
				m_shape.lines[i + 1] = ed+1;
			}
			
            Vector2 p0 = m_shape.verts[m_shape.lines[i]];
            Vector2 p1 = m_shape.verts[m_shape.lines[i + 1]];

            float xdif = p1.x - p0.x;
            float ydif = p1.y - p0.y;


            // The normal is the segment direction turned clockwise, which points outward for the
            // default winding: the segment from (0,r) to (-r,0) gets (-0.71, 0.71). Each vertex
            // ends with the normal of the segment that starts at it.
            m_shape.normals[ed] = new Vector2(ydif, -xdif).normalized;
            m_shape.normals[ed+1] = new Vector2(ydif , -xdif).normalized;
            ed++;
        }

    }

    // Calculates how many mesh faces and verts (e.g. the polycount)
    public void GetMeshStats(ref int numfaces, ref int numverts)
    {
        // Counts faces from the root mesh's triangle indices only, so split child meshes are not
        // included; the arguments stay unchanged when there is no filter or mesh.
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf != null)
        {
            if (mf.sharedMesh != null)
            {
                numfaces = mf.sharedMesh.triangles.Length/3;
                numverts = mf.sharedMesh.vertices.Length;

            }
        }
    }



	/// <summary>
	/// Returns the stored array itself.
	/// </summary>
	public Vector2[] GetPath()
	{
		return m_customshapeVerts;
	}

	/// <summary>
	/// Stores a copy of positions as the cap outline and rebuilds, so later edits to the caller's
	/// array do not affect it.
	/// </summary>
	public void SetPath( Vector2[] positions )
	{
		int len = positions.Length;
		m_customshapeVerts = new Vector2[len];
		System.Array.Copy( positions, m_customshapeVerts, len );
		CreateMesh(false);
	}

    /// <summary>
    /// Uses the given arrays directly as the cross-section and rebuilds; only CustomShape sweeps
    /// them unchanged, since other swept types regenerate m_shape in initshape.
    /// </summary>
    public void SetShapeData(Vector2[] verts, Vector2[] normals, float[] us, int[] lines)
    {
        m_shape.verts = verts;
        m_shape.normals = normals;
        m_shape.us = us;
        m_shape.lines = lines;
		CreateMesh(false);
    }


	/// <summary>
	/// Converts a distance along the spline into the 0..1 start fraction used by DeformMesh; z 5 on
	/// a spline of length 20 gives 0.25.
	/// </summary>
	public void SetMeshPosBasedOnZpos(float z)
	{
		float splineLength = m_spline.GetSplineLength();
		float perZ = z / splineLength;

		m_MeshPos = perZ;
	}
}
