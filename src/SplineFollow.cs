/*
 * Moves a row of transforms along a MeshSpline, spaced a fixed distance apart, and runs in edit
 * mode so the row can be previewed. Initialise turns the inspector's metres and metres-per-second
 * into fractions of the chosen start..end window of the spline. While playing, DoMovement advances
 * the shared normalised m_time each frame using the direction, speed curve and Loop or PingPong
 * rules. SetPosition then maps m_time into the window and places each object behind the one before
 * it. In the editor only SetPosition runs, so scrubbing m_time previews the placement, and neither
 * method acts until Initialise has succeeded.
 */
using Framework;
using UnityEngine;

[ExecuteInEditMode] 
public class SplineFollow : MonoBehaviour
{
    public enum Direction
    {
        Forwards  = 0,
        Backwards = 1
    };

    public enum Behaviour
    {
        None     = 0,
        Loop     = 1,
        PingPong = 2
    };

    [Tooltip("MeshSpline to follow...")]  public MeshSpline m_spline;
    [Tooltip("Start of spline...")]       [Range(0.0f, 1.0f)] public float m_splinestart;
    [Tooltip("End of spline...")]         [Range(0.0f, 1.0f)] public float m_splineend = 1.0f;


    [Tooltip("Speed of movement in meters per second...")] [Range(0.0f, 200.0f)] public float m_speed = 1.0f;
    [Tooltip("Speed multiplier Curve")] public AnimationCurve m_SpeedCurve = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f));
    
    [Tooltip("Movement Direction...")] public Direction m_dir;
    [Tooltip("Movement Type...")] public Behaviour m_Behaviour = Behaviour.Loop;

    [Tooltip("PingPong Pause time in seconds...")] [Range(0.0f, 50.0f)] public float m_pingpongpausetime = 1.0f;
    
    [Tooltip("Array of Objects you wish to follow the spline...")]  public Transform[] m_Objects;
    [Tooltip("Distance between objects (meters)...")]               public float DistanceBetweenObjects = 1.0f;
    [Tooltip("Scrub this in editor to test movement...")]           [Range(0.0f, 1.0f)] public float m_time = 0.0f;
    
    /// <summary>
    /// Gates SetPosition and DoMovement; it becomes true only once the spline reports itself
    /// initialised.
    /// </summary>
    private bool  m_initialised = false;
    /// <summary>
    /// Derived in Initialise: _speed is window fractions per second, m_distanceoffset is object
    /// spacing as a fraction of the whole spline, and _splinestart/_splineend are the window
    /// actually used for placement.
    /// </summary>
    private float _speed        = 0.0f;
    private float m_distanceoffset = 0.0f;
    private float _splinestart = 0.0f;
    private float _splineend = 1.0f;
    /// <summary>
    /// Seconds left in a PingPong end-of-travel pause; while it is positive DoMovement does nothing
    /// else.
    /// </summary>
    private float m_pausetime = 0.0f;
    // ----------
    public void Start()
    {
        Initialise();
        SetPosition();
    }

    // ----------
    public void OnValidate()
    {
        // Re-derives the cached values whenever an inspector field changes, so edit-mode previews
        // pick up new spacing or speed.
        Initialise();
    }

    // ----------
    public void Initialise()
    {
        if (m_spline!=null && m_spline.IsInitialised())
        {
            m_pausetime          = 0.0f;
            float splinelength   = m_spline.GetSplineLength();
            // Spacing is measured against the full spline length but speed against the window
            // length. Example: a 100 m spline with window 0..0.5 and spacing 2 m gives
            // m_distanceoffset 0.02; the window is 50 m, so m_speed 10 gives _speed 0.2 and one
            // crossing takes 5 seconds.
            m_distanceoffset     = DistanceBetweenObjects / splinelength;
            splinelength        *= m_splineend-m_splinestart;

            _speed               = m_speed / splinelength;
            _splinestart         = m_splinestart;
            _splineend           = m_splineend;

            int totalBeats       = m_Objects.Length;
            if (totalBeats>1 && m_Behaviour == Behaviour.PingPong)
            {
                // For PingPong the window start is pushed forward by the length of the trailing
                // row, so the last object stays inside the window when the leader reverses at the
                // start. Example: three objects at 0.02 spacing add 0.04.
                _splinestart+= (m_distanceoffset*(totalBeats-1));
            }

            if (Application.isPlaying) 
            {
                // In play the run restarts from the window start; in the editor the scrubbed
                // m_time is kept.
                m_time = 0;
            }

            m_initialised = true;
        }
    }


    // ----------
    void Update()
    {
        if (Application.isPlaying)
        {
            DoMovement();
        }

        SetPosition();
    }

    // ----------
    public void SetPosition()
    {
        if (m_initialised)
        {
            Quaternion orient = Quaternion.identity;
            // m_time runs 0..1 and is remapped onto the placement window; the first object sits at
            // this point.
            float time        = m_time.Remap(0.0f, 1.0f, _splinestart, _splineend);
        
            for (int i = 0; i < m_Objects.Length; ++i)
            {
                m_Objects[i].position  =  m_spline.QuickGetSplinePosAndOrientation3D(time, ref orient, false);
                m_Objects[i].rotation  =  orient;
                // Each following object is placed m_distanceoffset further back along the spline.
                time                   -=  m_distanceoffset;

                // In Loop mode a position that falls behind the window start is wrapped forward by
                // the window length, so the row continues from the far end.
                if (m_Behaviour == Behaviour.Loop && time < _splinestart)
                {
                    time += _splineend - _splinestart;
                }
            }
        }
    }
    
    // ----------
    public void DoMovement()
    {
        if (m_initialised) 
        {
            if (m_pausetime > 0.0f)
            {
                // When the pause runs out, movement resumes in that same frame and the leftover
                // negative time is dropped.
                m_pausetime -= Time.deltaTime;
                if (m_pausetime > 0.0f)
                {
                    return ;
                }
                else
                {
                    m_pausetime = 0.0f;
                }
            }
            
            float intime    = m_time;
            // The speed curve is sampled at the current normalised time, so its x axis is progress
            // through the window, and its value scales the base speed.
            float speed     = _speed * m_SpeedCurve.Evaluate(intime) * Time.deltaTime;

            if (m_dir == Direction.Forwards)
            {
               intime += speed;

                if (m_Behaviour == Behaviour.Loop)
                {
                    // Mathf.Repeat wraps into [0,1); for example 1.03 becomes 0.03.
                    intime = Mathf.Repeat(intime, 1.0f);
                }

                if (m_Behaviour == Behaviour.PingPong && intime >= 1.0f)
                {
                    // Reaching an end clamps m_time to it, reverses direction and starts the
                    // pause; with Behaviour None, m_time is left unclamped.
                    intime = 1.0f;
                    m_dir = Direction.Backwards;
                    m_pausetime = m_pingpongpausetime;
                }
            }
            else
            {
                intime -= speed;

                if (m_Behaviour == Behaviour.Loop)
                {
                    intime = Mathf.Repeat(intime, 1.0f);
                }

                if (m_Behaviour == Behaviour.PingPong && intime <= 0.0f)
                {
                    intime = 0.0f;
                    m_dir = Direction.Forwards;
                    m_pausetime = m_pingpongpausetime;
                }
            }

            

            m_time = intime;
        }
    }
}
