/*
 * Draws a beam between two points with a LineRenderer that it adds in Start, and moves it through
 * a lifecycle of initialise, display and end. Reset captures the endpoints and lifetime. Update
 * turns Inspector trigger flags into calls, advances the timer-driven state machine and maps its
 * progress to a 0 to 1 value, loop_t, which drives every over-time curve. Each displayed frame it
 * rebuilds the vertex positions from the current endpoints, sampling Perlin noise along the beam.
 * CalculateGradient tints a working copy of the colour gradient so that the authored keys are
 * never changed.
 */
using UnityEngine;

public class VFXBeam : MonoBehaviour
{
    /// <summary>
    /// Upper bound on beam vertices; longer beams are spread evenly over this many positions.
    /// </summary>
    public const int MAX_POINTS = 257;

    // =============================================================
    // =============================================================
    public enum VFXBeamType
    {
        OneShot,
        Loop
    };

    /// <summary>
    /// Lifecycle: Initialise lasts one Update before Display, and End hides the line until Reset
    /// runs again.
    /// </summary>
    public enum VFXBeamMode
    {
        Initialise,
        Display,
        End,
    };

    /// <summary>
    /// Sub-phase used only by Loop beams: In ramps up, Loop holds until KillLoop, Out ramps down,
    /// then the beam ends.
    /// </summary>
    public enum VFXBeamLoopMode
    {
        Idle,
        In,
        Loop,
        Out
    };

    // =============================================================
    // =============================================================
    private LineRenderer m_LineRenderer;
    private Vector3 m_StartPosition;
    private Vector3 m_EndPosition;
    public Transform m_StartTransform;
    public Transform m_EndTransform;
    private bool m_StartTransformValid;
    private bool m_EndTransformValid;

    public Material m_Material;
    public VFXBeamType m_BeamType = VFXBeamType.OneShot;
    private VFXBeamLoopMode m_BeamLoopMode = VFXBeamLoopMode.Idle;
    public float m_LifeTime;
    public bool m_DistanceBasedLifeTime = false;
    public float m_LoopInTime = 0.5f;
    public float m_LoopOutTime = 0.5f;
    /// <summary>
    /// Lifetime in seconds for OneShot beams, worked out in Reset from m_LifeTime and optionally
    /// the endpoint distance.
    /// </summary>
    private float m_MaxTimer;
	private float m_Timer;

    private VFXBeamMode m_BeamMode = VFXBeamMode.Initialise;

    private bool m_BreakLoop = false;

    public float m_NoiseUpdateRate;
    public float m_NoiseUpdateRateRand;

    public float m_RandomJitter = 0f;

    public int m_NumCornerVerts = 2;
    public int m_NumCapVerts = 4;
	public float m_SegmentLength = 1f;
	public float m_NoiseFrequency = 16f;
	public float m_NoiseAmplitude = 1f;
	public float m_NoiseSpeed = 1f;

	public AnimationCurve m_WidthAlongBeam = new AnimationCurve(new Keyframe(0,0), new Keyframe(0.3f,1), new Keyframe(0.7f,1), new Keyframe(1,0));
	public AnimationCurve m_NoiseScaleAlongBeam = new AnimationCurve(new Keyframe(0,0), new Keyframe(0.3f,1), new Keyframe(0.7f,1), new Keyframe(1,0));

    public Gradient m_ColourAlongBeam = new Gradient();
    /// <summary>
    /// Gradient given to the line; CalculateGradient rebuilds its keys each frame from the stored
    /// copies.
    /// </summary>
    private Gradient m_ColourAlongBeamCopy = new Gradient();

    public Gradient m_ColourOverTime = new Gradient();

    /// <summary>
    /// These two curves, evaluated at loop_t, place the far and near ends of the drawn beam as
    /// fractions of the start-to-end vector; the defaults of 1 and 0 draw the full length.
    /// </summary>
    public AnimationCurve m_TargetDistanceOverTime = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1));
    public AnimationCurve m_StartDistanceOverTime = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,0));

    public AnimationCurve m_WidthOverTime = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,0));
	public AnimationCurve m_NoiseScaleOverTime = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,0));

	public LineTextureMode m_LineTextureMode;

	/// <summary>
	/// Horizontal sample offset into the Perlin field; it is randomised on Reset so separate beams
	/// do not look alike.
	/// </summary>
	private float m_NoiseOffset = 0;
    /// <summary>
    /// Fixed-size vertex buffer of MAX_POINTS entries, allocated once in Start and filled from
    /// index 0 each frame.
    /// </summary>
    private Vector3[] m_Positions;

    private Renderer m_Renderer;
    public float m_TextureScrollSpeed = 0;
    private float m_TextureOffset = 0;
    public bool m_TextureScrollUpdateWithNoise = false;

    private float m_NoiseUpdateCounter = 0;

    /// <summary>
    /// Working keys are rewritten by CalculateGradient; the Copy arrays keep the authored values,
    /// so tinting never compounds across frames.
    /// </summary>
    private GradientAlphaKey[] alphakeys;
    private GradientAlphaKey[] alphakeysCopy;
    private GradientColorKey[] colorkeys;
    private GradientColorKey[] colorkeysCopy;

    /// <summary>
    /// Inspector trigger flags: Update runs the matching action once and clears the flag.
    /// </summary>
    public bool m_Reset = false;
    public bool m_KillEndTransform = false;
    public bool m_KillInstant = false;
    public bool m_KillLoop = false;

	// =============================================================
    // =============================================================
    public void Start()
    {
		// The material is assigned after the LineRenderer is added, so m_Material should be set
		// before Start runs.
		m_LineRenderer = gameObject.AddComponent<LineRenderer>();
        m_Renderer = GetComponent<Renderer>();
        
        m_Positions = new Vector3[MAX_POINTS];

        if (m_LineRenderer != null)
        {
        	m_LineRenderer.material = m_Material;
        }

        // Keys are copied once here, so later edits to m_ColourAlongBeam do not reach the line
        // until Start runs again.
        alphakeys = new GradientAlphaKey[m_ColourAlongBeam.alphaKeys.Length];
        alphakeysCopy = new GradientAlphaKey[m_ColourAlongBeam.alphaKeys.Length];
        colorkeys = new GradientColorKey[m_ColourAlongBeam.colorKeys.Length];
        colorkeysCopy = new GradientColorKey[m_ColourAlongBeam.colorKeys.Length];
        for(int i = 0; i < alphakeys.Length; i++)
        {
            alphakeys[i] = m_ColourAlongBeam.alphaKeys[i];
            alphakeysCopy[i] = m_ColourAlongBeam.alphaKeys[i];
        }

        for(int i = 0; i < colorkeys.Length; i++)
        {
            colorkeys[i] = m_ColourAlongBeam.colorKeys[i];
            colorkeysCopy[i] = m_ColourAlongBeam.colorKeys[i];
        }

        m_ColourAlongBeamCopy.SetKeys(colorkeys, alphakeys);

        Reset();
    }

    // =============================================================
    // =============================================================
    public void Reset()
    {
        ValidateTransforms();

        InitialisePositions();

        // The state goes back to Initialise, so the next Update restarts the timer and, for Loop
        // beams, the In phase.
        m_NoiseOffset = Random.Range(0f, 1000f);
        m_NoiseUpdateCounter = 0;
        m_BeamMode = VFXBeamMode.Initialise;
        m_BeamLoopMode = VFXBeamLoopMode.Idle;

        m_BreakLoop = false;

        m_MaxTimer = m_LifeTime;
        // With distance-based lifetime, m_LifeTime acts as seconds per unit of distance; for
        // example, 0.1 over a 20-unit beam gives 2 seconds.
        if(m_DistanceBasedLifeTime)
        {
            Vector3 dist = m_StartPosition - m_EndPosition;
            m_MaxTimer = m_MaxTimer * dist.magnitude;
        }
    }

    /// <summary>
    /// Updates the endpoints without touching the lifecycle state or the timer.
    /// </summary>
    public void SetTransforms(Transform start, Transform end)
    {
        m_StartTransform = start;
        m_EndTransform = end;

        ValidateTransforms();

        InitialisePositions();
    }

    // =============================================================
    // =============================================================
    public void ValidateTransforms()
    {
        m_StartTransformValid = (m_StartTransform != null) ? true : false;
        m_EndTransformValid = (m_EndTransform != null) ? true : false;
    }

    // =============================================================
    // =============================================================
    public void InitialisePositions()
    {
        // A missing transform leaves that endpoint at the world origin until one is assigned.
        m_StartPosition = (m_StartTransformValid) ? m_StartTransform.position : new Vector3(0f,0f,0f);
        m_EndPosition = (m_EndTransformValid) ? m_EndTransform.position : new Vector3(0f,0f,0f);
    }

    // =============================================================
    // =============================================================
    public void KillInstant()
    {
        m_BeamMode = VFXBeamMode.End;
    }

    /// <summary>
    /// Only matters to Loop beams; if the beam is still in In, the break takes effect once In
    /// finishes.
    /// </summary>
    public void KillLoop()
    {
        m_BreakLoop = true;
    }

    // =============================================================
    // =============================================================
    public void OnDestroy()
    {
        if(m_LineRenderer != null)
        {
            // The material is destroyed before the component that holds it.
            Destroy(m_LineRenderer.material);
            Destroy(m_LineRenderer);
            m_LineRenderer = null;
        }
    }

    // =============================================================
    // =============================================================
	public void Update ()
    {
        if(m_Reset)
        {
            m_Reset = false;
            Reset();
        }

        if(m_KillEndTransform)
        {
            m_KillEndTransform = false;
            // The end position is left where it was last read and no longer follows a transform.
            m_EndTransform = null;
            ValidateTransforms();
        }

        if(m_KillInstant)
        {
            m_KillInstant = false;
            KillInstant();
        }

        if(m_KillLoop)
        {
            m_KillLoop = false;
            KillLoop();
        }

        // The following checks are separate ifs rather than else-ifs, so one Update can pass
        // through several transitions, such as Initialise straight to Display.
        if(m_BeamMode == VFXBeamMode.Initialise)
        {
            m_BeamMode = VFXBeamMode.Display;
            m_Timer = 0;

            m_BeamLoopMode = VFXBeamLoopMode.In;
        }
        if(m_BeamMode == VFXBeamMode.Display)
        {
            if(m_BeamType == VFXBeamType.OneShot)
            {
                // With m_MaxTimer 0, a OneShot beam ends on its first Display frame.
                if(m_Timer >= m_MaxTimer)
                {
                    m_BeamMode = VFXBeamMode.End;
                }
            }
            else if(m_BeamType == VFXBeamType.Loop)
            {
                if(m_BeamLoopMode == VFXBeamLoopMode.In)
                {
                    if(m_Timer > m_LoopInTime)
                    {
                        m_BeamLoopMode = VFXBeamLoopMode.Loop;
                        m_Timer = 0;
                    }
                }

                if(m_BeamLoopMode == VFXBeamLoopMode.Loop)
                {
                    if(m_BreakLoop)
                    {
                        m_BeamLoopMode = VFXBeamLoopMode.Out;
                        m_Timer = 0;
                    }
                }

                if(m_BeamLoopMode == VFXBeamLoopMode.Out)
                {
                    if(m_Timer > m_LoopOutTime)
                    {
                        m_BeamLoopMode = VFXBeamLoopMode.Idle;
                        m_BeamMode = VFXBeamMode.End;
                    }
                }
            }
        }

        // loop_t maps progress onto the over-time curves. OneShot runs from 0 to 1 over its
        // lifetime. Loop uses 0 to 0.5 for In, holds 0.5 while looping and uses 0.5 to 1 for Out;
        // for example, 0.25 seconds into a 0.5 second In gives 0.25.
        float loop_t = 0;
        if(m_BeamType == VFXBeamType.OneShot)
        {
            loop_t = m_Timer / m_MaxTimer;
            loop_t = Mathf.Clamp(loop_t, 0f, 1f);
        }
        if(m_BeamType == VFXBeamType.Loop)
        {
            if(m_BeamLoopMode == VFXBeamLoopMode.In)
            {
                loop_t = m_Timer / m_LoopInTime;
                loop_t = Mathf.Clamp(loop_t, 0f, 1f);
                loop_t *= 0.5f;
            }
            else if(m_BeamLoopMode == VFXBeamLoopMode.Loop)
            {
                loop_t = 0.5f;
            }
            else if(m_BeamLoopMode == VFXBeamLoopMode.Out)
            {
                loop_t = m_Timer / m_LoopOutTime;
                loop_t = Mathf.Clamp(loop_t, 0f, 1f);
                loop_t *= 0.5f;
                loop_t += 0.5f;
            }
        }

        // The timer advances after loop_t is computed, so the curves see the time at the start of
        // this frame.
        m_Timer += Time.deltaTime;

    	if (m_LineRenderer != null)
    	{
            if(m_BeamMode == VFXBeamMode.Display)
            {
                // Recolouring and endpoint reads happen only while displaying; in any other mode
                // the line is hidden.
                CalculateGradient(loop_t);

                if(m_StartTransform != null)
                {
                    m_StartPosition = m_StartTransform.position;    
                }

                if(m_EndTransform != null)
                {
                    m_EndPosition = m_EndTransform.position;
                }

                Vector3 delta = m_EndPosition - m_StartPosition;
                // Naming is reversed from what it suggests: startPosition1 is the near end of the
                // drawn segment and startPosition0 the far end; vertices run from 1 towards 0.
                Vector3 startPosition0 = m_StartPosition + delta * m_TargetDistanceOverTime.Evaluate(loop_t);
                Vector3 startPosition1 = m_StartPosition + delta * m_StartDistanceOverTime.Evaluate(loop_t);
                Vector3 startDelta = startPosition0 - startPosition1;

                float startPositionLength = startDelta.magnitude;
                float segmentCountFloat = startPositionLength / m_SegmentLength;
                // The count is the whole segments plus the two ends; for example, length 3.5 with
                // segment 1 gives 5 points at 0, 1, 2, 3 and 3.5, while a length of exactly 3
                // gives 4 points.
                int segmentCount = (int)segmentCountFloat + 2;
                if(segmentCountFloat - (int)segmentCountFloat == 0f)
                {
                    segmentCount -= 1; // if the division is perfect, remove the extra point
                }

                // A zero-length beam is hidden rather than drawn, which also keeps the division by
                // startPositionLength away from zero.
                if(segmentCount >= 2 && startPositionLength > 0f)
                {
            		m_NoiseUpdateCounter -= Time.deltaTime;
                    bool updateTexture = true;
                    // The noise field moves in steps: the offset only advances when the counter
                    // runs out, and the counter is then reset to a random wait between
                    // m_NoiseUpdateRate and that rate plus m_NoiseUpdateRateRand.
                    if(m_NoiseUpdateCounter <= 0f)
                    {
                		m_NoiseOffset += m_NoiseSpeed * Time.deltaTime;

                        m_NoiseUpdateCounter = Random.Range(m_NoiseUpdateRate, m_NoiseUpdateRate+m_NoiseUpdateRateRand);
                    }
                    else
                    {
                        // If we don't update the noise, don't update the texture when it only scrolls with the noise
                        if(m_TextureScrollUpdateWithNoise)
                        {
                            updateTexture = false;
                        }
                    }

                    // Scroll the texture on!
                    if(m_Renderer != null && updateTexture)
                    {
                        m_TextureOffset += m_TextureScrollSpeed * Time.deltaTime;
                        if(m_Renderer.materials.Length > 0)
                        {
                            // The scroll offset is applied to the main texture of the first
                            // material only.
                            m_Renderer.materials[0].SetTextureOffset("_MainTex", new Vector2(m_TextureOffset, 0f));
                        }
                    }

                    m_LineRenderer.numPositions = Mathf.Min(segmentCount, MAX_POINTS);

                    float noiseScale = 0;

            		float dist = 0;
            		float step = m_SegmentLength;
                	// The line keeps at most MAX_POINTS positions; longer beams spread them
                	// evenly so the last still lands on the far end.
                	int maxPositions = segmentCount;
                    if(maxPositions > MAX_POINTS)
                    {
                        maxPositions = MAX_POINTS;
                        // For example, a 512-unit beam with segment 1 would need 514 points, so it
                        // gets 257 points 2 units apart.
                        step = startPositionLength / (MAX_POINTS - 1);
                    }

                    float outerNoiseScale = m_NoiseScaleOverTime.Evaluate(loop_t);
                    for (int i = 0; i < maxPositions; ++i)
                    {
                        float u = dist / startPositionLength;

	                    Vector3 currPosition = startPosition1 + startDelta * u;

	                    // Each axis samples the same horizontal coordinate on a different Perlin
	                    // row, so the three offsets vary independently. Subtracting 0.5 centres
	                    // the roughly 0 to 1 output around zero before scaling by amplitude.
	                    float xn = (Mathf.PerlinNoise((u * m_NoiseFrequency + m_NoiseOffset), 0) - 0.5f) * m_NoiseAmplitude;
	                    float yn = (Mathf.PerlinNoise((u * m_NoiseFrequency + m_NoiseOffset), 0.2f + (m_NoiseOffset * 0.5f)) - 0.5f) * m_NoiseAmplitude;
				        float zn = (Mathf.PerlinNoise((u * m_NoiseFrequency + m_NoiseOffset), 0.4f - m_NoiseOffset) - 0.5f) * m_NoiseAmplitude;
				        
				        Vector3 noiseOffset = new Vector3(xn,yn,zn);
                        // Jitter is drawn again for every vertex every frame, unlike the stepped
                        // Perlin noise.
                        if(m_RandomJitter != 0f)
                        {
                            noiseOffset.x += Random.Range(-m_RandomJitter, m_RandomJitter);
                            noiseOffset.y += Random.Range(-m_RandomJitter, m_RandomJitter);
                            noiseOffset.z += Random.Range(-m_RandomJitter, m_RandomJitter);
                        }

				        // The default along-beam curve is 0 at both ends, which keeps the
				        // endpoints on their targets while the middle moves.
				        noiseScale = m_NoiseScaleAlongBeam.Evaluate(u);
                        noiseScale = noiseScale * outerNoiseScale;

				        m_Positions[i] = currPosition + (noiseOffset * noiseScale);

				        dist += step;
				        // Clamping makes the last vertex land exactly on the far end even when the
				        // length is not a whole number of steps.
				        if(dist > startPositionLength)
				        {
				        	dist = startPositionLength;
				        }
				    }

                    m_LineRenderer.SetPositions(m_Positions);
                    m_LineRenderer.colorGradient = m_ColourAlongBeamCopy;
                    m_LineRenderer.widthCurve = m_WidthAlongBeam;

                    // widthMultiplier scales the along-beam width curve over the lifetime; its
                    // default curve is 0 throughout, which gives an invisible beam until it is
                    // edited.
                    m_LineRenderer.widthMultiplier = m_WidthOverTime.Evaluate(loop_t);

                    m_LineRenderer.textureMode = m_LineTextureMode;

                    m_LineRenderer.numCapVertices = m_NumCapVerts;
                    m_LineRenderer.numCornerVertices = m_NumCornerVerts;

                    m_LineRenderer.enabled = true;
                }
                else
                {
                    m_LineRenderer.enabled = false;
                }
            }
            else
            {
                m_LineRenderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Tints the along-beam gradient by the colour-over-time sample at t: alpha keys scale by its
    /// alpha, and colour keys are multiplied component-wise by the whole colour.
    /// </summary>
    private void CalculateGradient(float t)
    {
        if (m_LineRenderer != null)
        {
            Color col = m_ColourOverTime.Evaluate(t);
            for(int i = 0; i < alphakeys.Length; i++)
            {
                alphakeys[i].alpha = alphakeysCopy[i].alpha * col.a;
            }

            for(int i = 0; i < colorkeys.Length; i++)
            {
                colorkeys[i].color = colorkeysCopy[i].color * col;
            }

            m_ColourAlongBeamCopy.SetKeys(colorkeys, alphakeys);
        }
    }
}
