/*
 * Drives a looping electric-bolt effect through three states: wait for a random delay, sweep a
 * chain of points along a spline from a head position, then reset and start again. In the active
 * state, Update samples the sibling MeshSpline once per point and offsets each point with
 * scrolling Perlin noise. It then rebuilds a shared Mesh from arrays sized by InitialiseArrays, so
 * that method must run again whenever m_NumberOfSegments changes. A child instance also waits
 * until its parent instance is active with its head inside a set window.
 */
using UnityEngine;

/// <summary>
/// Draws endless swirling electricity segments along a path
/// </summary>
[ExecuteInEditMode]
public class VFXElectricity : MonoBehaviour
{
  /// <summary>
  /// Update can move through Initialise, WaitDelay and Active in a single frame, because it tests
  /// each state in turn; a finished bolt returns to Initialise.
  /// </summary>
  public enum ElecticityMode
  {
    Initialise,
    WaitDelay,
    Active,
  }
  
  /// <summary>
  /// Upper bound for the inspector slider on m_NumberOfSegments.
  /// </summary>
  public const int MAX_SEGMENTS = 64;

  // Parameters:
  //------------
  [Range(1, MAX_SEGMENTS)] public int m_NumberOfSegments = 32;
  public float m_SegmentLength = 0.03f;
  public float m_HeadStartPosition;
  public float m_Speed = 1.0f;
  public float m_NoiseFrequency = 16.0f;
  public float m_NoiseAmplitude = 1.0f;
  public float m_RandomNoise = 0.0f;
  public float m_NoiseSpeed = 1.0f;
  public float m_DelayMin = 0.0f;
  public float m_DelayMax = 5.0f;
  public Material m_Material;
  public Gradient m_ColourGradient;
  /// <summary>
  /// Sampled by each point's normalised index along the chain (0 at the head, 1 at the tail), so
  /// both ends of the bolt taper.
  /// </summary>
  public AnimationCurve m_WidthAlongSegments = new AnimationCurve( new Keyframe[] {new Keyframe (0, 0), new Keyframe (0.3f, 1), new Keyframe (0.7f, 1), new Keyframe (1, 0)});
  /// <summary>
  /// Sampled by each point's path position, so the bolt narrows near the path's ends; it also
  /// scales the noise offset.
  /// </summary>
  public AnimationCurve m_WidthInOut = new AnimationCurve( new Keyframe[] {new Keyframe (0, 0), new Keyframe (0.1f, 1), new Keyframe (0.9f, 1), new Keyframe (1, 0)});
  public bool m_IsChild;
  /// <summary>
  /// Range of the parent's head position within which this child is triggered.
  /// </summary>
  public float m_ParentTriggerTimeMin;
  public float m_ParentTriggerTimeMax;

  public bool m_UseLifetime;
  public float m_LifetimeMin = 1f;
  public float m_LifetimeMax = 1f;
  public Gradient m_LifetimeColour;
  
  // Local vars:
  //------------
  private MeshSpline m_MeshSpline;
  private MeshFilter m_Meshfilter;
  private MeshRenderer m_MeshRenderer;
  
  /// <summary>
  /// Path position of the first point; only points whose position lies within 0..1 are drawn.
  /// </summary>
  private float m_HeadPosition;
  /// <summary>
  /// Accumulates for as long as the bolt is active and is never reset, so the noise pattern keeps
  /// scrolling across bolts.
  /// </summary>
  private float m_NoiseOffset;

  private ElecticityMode m_Mode;

  private float m_DelayCount;
  
  private float m_Life;
  private float m_MaxLife;
  
  private VFXElectricity m_ParentVFXElecticity;
  
  private Quaternion[] m_SplineQuaternion;
  private Vector3[] m_SplinePos;
  private bool[] m_ValidPoints;
  private float[] m_Widths;
  private Color[] m_Colours;
  
  private int[] m_Triangles;
  private Vector3[] m_Vertices;
  private Vector2[] m_UVs;
  private Color[] m_VertColours;
  
  private Mesh m_Mesh;

  public float HeadPosition()
  {
    return m_HeadPosition;
  }
  
  public ElecticityMode Mode()
  {
    return m_Mode;
  }
  
  //---------------------------------------------------------------------------
  void Start()
  {
    m_MeshSpline     = this.GetComponent<MeshSpline>();                         
    m_Meshfilter     = this.GetComponent<MeshFilter>();
    m_MeshRenderer   = this.GetComponent<MeshRenderer>();   

    if (m_MeshRenderer != null)                             
      m_MeshRenderer.material = m_Material;

    m_Meshfilter.mesh = null;
  
    m_Mode = ElecticityMode.Initialise;
    m_HeadPosition = 0.0f;

    // Looked up once here, but read only when m_IsChild is set.
    m_ParentVFXElecticity = GameObjectExt.GetComponentInParents<VFXElectricity>(this.gameObject, false);

    m_Mesh = new Mesh();

    InitialiseArrays();
  }
  
  //---------------------------------------------------------------------------
  public void InitialiseArrays()
  {
    // One entry per chain point: N segments need N+1 points.
    m_SplineQuaternion = new Quaternion[m_NumberOfSegments+1];
    m_SplinePos = new Vector3[m_NumberOfSegments+1];
    m_ValidPoints = new bool[m_NumberOfSegments+1];
    m_Widths = new float[m_NumberOfSegments+1];
    m_Colours = new Color[m_NumberOfSegments+1];
  
    // Twelve indices per segment, making four triangles that form two crossed quads.
    m_Triangles = new int[3 * m_NumberOfSegments*4];
    // Four vertices per point, offset up, down, right and left in the point's spline orientation.
    m_Vertices = new Vector3[4*(m_NumberOfSegments+1)];
    m_UVs = new Vector2[4*(m_NumberOfSegments+1)];
    m_VertColours = new Color[4*(m_NumberOfSegments+1)];

    Vector2 uv0 = new Vector2(0, 0);
    Vector2 uv1 = new Vector2(0, 1);
    Vector2 uv2 = new Vector2(1, 0);
    Vector2 uv3 = new Vector2(1, 1);
    
    for(int i = 0; i < m_NumberOfSegments + 1; i++)
    {            
      // The u coordinate alternates between rings, so the texture spans one segment and then runs
      // back mirrored; vertices 0 and 2 get v = 0, and vertices 1 and 3 get v = 1.
      if((i & 1) == 0)
      {
        m_UVs[i*4+0] = uv0;
        m_UVs[i*4+1] = uv1;
        m_UVs[i*4+2] = uv0;
        m_UVs[i*4+3] = uv1;
      }
      else
      {
        m_UVs[i*4+0] = uv2;
        m_UVs[i*4+1] = uv3;
        m_UVs[i*4+2] = uv2;
        m_UVs[i*4+3] = uv3;
      }
    }
  }
  
  //---------------------------------------------------------------------------
  public void Update()
  {  
    // In edit mode the fixed step stands in for frame time, so the effect still animates in the
    // editor.
    float timeDelta = (Application.isPlaying ? Time.deltaTime : Time.fixedDeltaTime);

    if (m_Mode == ElecticityMode.Initialise)
    {
      if (m_IsChild)
      {
        if (m_ParentVFXElecticity != null)
        {
          // A trigger window that the parent's head jumps past within one frame never starts the
          // child.
          if (m_ParentVFXElecticity.Mode() == ElecticityMode.Active && m_ParentVFXElecticity.HeadPosition() >= m_ParentTriggerTimeMin && m_ParentVFXElecticity.HeadPosition() <= m_ParentTriggerTimeMax)
          {
            m_DelayCount = UnityEngine.Random.Range(m_DelayMin, m_DelayMax);
            m_Mode = ElecticityMode.WaitDelay;
          }
        }
      }
      else
      {
        m_DelayCount = UnityEngine.Random.Range(m_DelayMin, m_DelayMax);
        m_Mode = ElecticityMode.WaitDelay;
      }
    }
    
    if (m_Mode == ElecticityMode.WaitDelay)
    {
      // Reaching zero switches to Active in this same call, so the first mesh is built this frame.
      m_DelayCount -= timeDelta;
      if (m_DelayCount <= 0.0f)
      {
        m_HeadPosition = m_HeadStartPosition;
        m_Life = 0.0f;
        m_MaxLife = UnityEngine.Random.Range(m_LifetimeMin, m_LifetimeMax);
        m_Mode = ElecticityMode.Active;
      }
    }
  
    if (m_Mode == ElecticityMode.Active)
    {    
      // For example, 32 segments of 0.03 give a chain 0.96 long, and the bolt finishes once the
      // head passes 1.96.
      float fullLength = m_NumberOfSegments * m_SegmentLength;
      
      m_HeadPosition += m_Speed * timeDelta;
      m_NoiseOffset += m_NoiseSpeed * timeDelta;

      float pos = m_HeadPosition;
      float alongPos = 0.0f;

      // Always 1/N, so alongPos runs from 0 to 1 across the N+1 points.
      float alongIncrement = m_SegmentLength/fullLength;
      
      Vector3 offset = this.transform.position;

      Color lifeColour = new Color(1f, 1f, 1f, 1f);
      // A zero maximum life leaves the colour at white and avoids a division by zero.
      if (m_UseLifetime && m_MaxLife != 0f)
      {
        lifeColour = m_LifetimeColour.Evaluate(m_Life / m_MaxLife);
      }

      for(int n = 0; n < m_NumberOfSegments+1; n++)
      {              
      	// Points behind the start of the path or past its end are flagged so that no geometry is
      	// built from them.
      	if (pos >= 0 && pos <= 1.0f)
          m_ValidPoints[n] = true;
        else
          m_ValidPoints[n] = false;
        
        if (m_MeshSpline != null)
          m_SplinePos[n] = m_MeshSpline.QuickGetSplinePosAndOrientation3D(pos, ref m_SplineQuaternion[n], false);
        
        // Moves spline points into the object's space by subtracting only the world position.
        m_SplinePos[n]-= offset;
        
        // Three samples from separate rows of the noise field give independent x, y and z offsets;
        // the rows of the second and third samples also drift with the offset.
        float perlinNoiseV0 = (Mathf.PerlinNoise(pos * m_NoiseFrequency + m_NoiseOffset, 0.0f) - 0.5f) * m_NoiseAmplitude;
        float perlinNoiseV1 = (Mathf.PerlinNoise(pos * m_NoiseFrequency + m_NoiseOffset, 0.2f + m_NoiseOffset*0.5f) - 0.5f) * m_NoiseAmplitude;
        float perlinNoiseV2 = (Mathf.PerlinNoise(pos * m_NoiseFrequency + m_NoiseOffset, 0.4f - m_NoiseOffset) - 0.5f) * m_NoiseAmplitude;

        perlinNoiseV0 += UnityEngine.Random.Range(-m_RandomNoise, m_RandomNoise);
        perlinNoiseV1 += UnityEngine.Random.Range(-m_RandomNoise, m_RandomNoise);
        perlinNoiseV2 += UnityEngine.Random.Range(-m_RandomNoise, m_RandomNoise);

        Vector3 noiseVec = new Vector3(perlinNoiseV0, perlinNoiseV1, perlinNoiseV2);
        
        float widthAlongCurve = m_WidthAlongSegments.Evaluate(alongPos);
      	float widthInOutCurve = m_WidthInOut.Evaluate(pos);
        
        // Scaling by the in/out width keeps the jitter small where the bolt is thin near the
        // path's ends.
        m_SplinePos[n]+= noiseVec * widthInOutCurve;
        m_Widths[n] = widthAlongCurve * widthInOutCurve;
        m_Colours[n] = m_ColourGradient.Evaluate(alongPos) * lifeColour;
        
        alongPos += alongIncrement;
        // Each following point trails one segment length behind, so the chain extends back from
        // the head.
        pos -= m_SegmentLength;
      }
    
      for(int i = 0; i < m_NumberOfSegments + 1; i++)
      {
        if(m_ValidPoints[i])
        {
          // A cross-shaped ring of half-width m_Widths[i], which is turned into the spline's frame
          // and moved to the point.
          Vector3 v0 = new Vector3(0.0f, m_Widths[i], 0.0f);
          Vector3 v1 = new Vector3(0.0f, -m_Widths[i], 0.0f);
          Vector3 v2 = new Vector3(m_Widths[i], 0.0f, 0.0f);
          Vector3 v3 = new Vector3(-m_Widths[i], 0.0f, 0.0f);
          
          Quaternion quat = m_SplineQuaternion[i];
        	v0 = quat * v0;
        	v1 = quat * v1;
        	v2 = quat * v2;
        	v3 = quat * v3;
        
          v0 += m_SplinePos[i];
          v1 += m_SplinePos[i];
          v2 += m_SplinePos[i];
          v3 += m_SplinePos[i];
        
          m_Vertices[i*4+0] = v0;
          m_Vertices[i*4+1] = v1;
          m_Vertices[i*4+2] = v2;
          m_Vertices[i*4+3] = v3;
          
          m_VertColours[i*4+0] = m_Colours[i];
          m_VertColours[i*4+1] = m_Colours[i];
          m_VertColours[i*4+2] = m_Colours[i];
          m_VertColours[i*4+3] = m_Colours[i];
        }
      }
      
      int idx = 0;
      
      // Segment i joins ring i to ring i+1 (vertices +4): one quad from the up/down pair and one
      // from the right/left pair.
      for(int i = 0; i < m_NumberOfSegments; i++)
      {
        if(m_ValidPoints[i] && m_ValidPoints[i+1])
        {
          m_Triangles[idx+0] = i * 4 + 0; 
          m_Triangles[idx+1] = i * 4 + 4; 
          m_Triangles[idx+2] = i * 4 + 1; 
          
          m_Triangles[idx+3] = i * 4 + 4; 
          m_Triangles[idx+4] = i * 4 + 5; 
          m_Triangles[idx+5] = i * 4 + 1; 
          
          m_Triangles[idx+6] = i * 4 + 2; 
          m_Triangles[idx+7] = i * 4 + 4 + 2; 
          m_Triangles[idx+8] = i * 4 + 1 + 2; 
          
          m_Triangles[idx+9] = i * 4 + 4 + 2; 
          m_Triangles[idx+10] = i * 4 + 5 + 2; 
          m_Triangles[idx+11] = i * 4 + 1 + 2; 
        }
        else
        {
          // A segment with an invalid end collapses all of its triangles onto vertex 0, which
          // leaves them zero-area and invisible.
          m_Triangles[idx+0] = 0; 
          m_Triangles[idx+1] = 0; 
          m_Triangles[idx+2] = 0; 
          
          m_Triangles[idx+3] = 0;
          m_Triangles[idx+4] = 0;
          m_Triangles[idx+5] = 0;
          
          m_Triangles[idx+6] = 0; 
          m_Triangles[idx+7] = 0; 
          m_Triangles[idx+8] = 0; 
          
          m_Triangles[idx+9] = 0; 
          m_Triangles[idx+10] = 0; 
          m_Triangles[idx+11] = 0; 
        }
        
        idx+=12;
      }

      // Assigned every active frame because the mesh is removed from the filter when each bolt
      // ends.
      m_Meshfilter.mesh = m_Mesh;

      m_Mesh.Clear();
      m_Mesh.vertices = m_Vertices;
      m_Mesh.uv = m_UVs;
      m_Mesh.triangles = m_Triangles;
      m_Mesh.colors = m_VertColours;

      // With a lifetime, the bolt ends after a randomly chosen duration; otherwise it ends once
      // its tail has passed the end of the path. Either way the mesh is hidden and the cycle
      // restarts.
      if (m_UseLifetime)
      {
        m_Life = m_Life + timeDelta;
        if (m_Life > m_MaxLife)
        {
          m_Meshfilter.mesh = null;
          m_Mode = ElecticityMode.Initialise;
        }
      }
      else if (m_HeadPosition > 1.0f+fullLength)
      {
        m_Meshfilter.mesh = null;
        m_Mode = ElecticityMode.Initialise;
      }
    }
  }
}
