/*
 * Overrides each particle's velocity every frame with a sum of per-axis sine waves, an optional
 * constant drift and optional random jitter, and runs in edit mode as well as play mode.
 * LateUpdate reads the particles from the ParticleSystem on the same GameObject into a reused
 * buffer, rewrites their velocities and writes them back. The first sine set is shaped by curves
 * over each particle's normalised age. The optional second set is shifted by a phase shared by all
 * particles, which only advances while playing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleRandomWalk : MonoBehaviour
{
    /// <summary>
    /// Full turn in radians, used as the bound for the phase sliders and to spread random phases
    /// across one cycle.
    /// </summary>
    private const float m_2pi = Mathf.PI * 2f;

    private ParticleSystem m_ParticleSystem;
    /// <summary>
    /// Reused buffer for GetParticles; it grows to maxParticles when needed and never shrinks.
    /// </summary>
    private ParticleSystem.Particle[] m_Particles;

    /// <summary>
    /// Shared offset added to the second sine set's time; it advances by m_Sin2PhaseAdd per second,
    /// only in play mode.
    /// </summary>
    private float m_Sin2Phase = 0f;

    // Sin curve #1
    [Range(-50f, 50f)]
    public float m_XSinAmplitude = 0f;
    [Range(-50f, 50f)]
    public float m_YSinAmplitude = 0f;
    [Range(-50f, 50f)]
    public float m_ZSinAmplitude = 0f;

    [Range(-8f, 8f)]
    public float m_XSinFrequency = 0f;
    [Range(-8f, 8f)]
    public float m_YSinFrequency = 0f;
    [Range(-8f, 8f)]
    public float m_ZSinFrequency = 0f;

    [Range(0, m_2pi)]
    public float m_XSinPhase = 0f;
    [Range(0, m_2pi)]
    public float m_YSinPhase = 0f;
    [Range(0, m_2pi)]
    public float m_ZSinPhase = 0f;

    /// <summary>
    /// When set, each particle's time is offset by an amount derived from its randomSeed, so
    /// particles do not oscillate in step.
    /// </summary>
    public bool m_RandomPhase = false;

    /// <summary>
    /// Both curves are evaluated at the particle's normalised age (0 at birth, 1 at death) and
    /// multiply the amplitudes and frequencies of the first sine set.
    /// </summary>
    public AnimationCurve m_SinAmplitudeCurve = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1));
    public AnimationCurve m_SinFrequencyCurve = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1));

    // Fixed velocity
    [Range(-5f, 5f)]
    public float m_XFixedVelocity = 0f;
    [Range(-5f, 5f)]
    public float m_YFixedVelocity = 0f;
    [Range(-5f, 5f)]
    public float m_ZFixedVelocity = 0f;


    // Random walk

    public bool m_RandomWalk = false;

    [Range(0f, 5f)]
    public float m_XRandomWalk = 0f;
    [Range(0f, 5f)]
    public float m_YRandomWalk = 0f;
    [Range(0f, 5f)]
    public float m_ZRandomWalk = 0f;

    // Sin curve #2

    public bool m_EnableSinCurve2 = false;

    [Range(-50f, 50f)]
    public float m_XSin2Amplitude = 0f;
    [Range(-50f, 50f)]
    public float m_YSin2Amplitude = 0f;
    [Range(-50f, 50f)]
    public float m_ZSin2Amplitude = 0f;

    [Range(-8f, 8f)]
    public float m_XSin2Frequency = 0f;
    [Range(-8f, 8f)]
    public float m_YSin2Frequency = 0f;
    [Range(-8f, 8f)]
    public float m_ZSin2Frequency = 0f;

    [Range(0, m_2pi)]
    public float m_XSin2Phase = 0f;
    [Range(0, m_2pi)]
    public float m_YSin2Phase = 0f;
    [Range(0, m_2pi)]
    public float m_ZSin2Phase = 0f;

    [Range(-m_2pi, m_2pi)]
    public float m_Sin2PhaseAdd = 0f;

    public AnimationCurve m_Sin2AmplitudeCurve = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1));
    public AnimationCurve m_Sin2FrequencyCurve = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1));



    void Start()
    {
        
    }

    void LateUpdate()
    {
        // In edit mode dt is only used to advance m_Sin2Phase, which happens only while playing.
        float dt = (Application.isPlaying) ? Time.deltaTime : Time.fixedDeltaTime;

        if(m_ParticleSystem == null)
        {
            m_ParticleSystem = gameObject.GetComponent<ParticleSystem>();
        }
        // Re-fetches the buffer if maxParticles was raised after the last allocation.
        if(m_Particles == null || m_Particles.Length < m_ParticleSystem.main.maxParticles)
        {
            m_Particles = new ParticleSystem.Particle[m_ParticleSystem.main.maxParticles];
        }

        bool do_random = false;

        // In edit mode the shared phase stays fixed and random walk is off, so the preview does
        // not drift.
        if(Application.isPlaying)
        {
            m_Sin2Phase += m_Sin2PhaseAdd * dt;

            do_random = m_RandomWalk;
        }

        int num_parts = m_ParticleSystem.GetParticles(m_Particles);
        for(int i=0 ; i<num_parts ; i++)
        {
            // du is the particle's age in seconds and u its fraction of life; for example,
            // startLifetime 4 with remainingLifetime 1 gives du 3 and u 0.75.
            float du = m_Particles[i].startLifetime-m_Particles[i].remainingLifetime;
            float u = du/m_Particles[i].startLifetime;

            float sin_amp = m_SinAmplitudeCurve.Evaluate(u);
            float sin_freq = m_SinFrequencyCurve.Evaluate(u);

            float t = (m_RandomPhase) ? du + m_2pi*((float)m_Particles[i].randomSeed/(float)int.MaxValue) : du;
            
            // Each axis gives amplitude times sin(time times frequency plus phase), with the curve
            // factors applied to amplitude and frequency.
            float xs = Mathf.Sin(t * (m_XSinFrequency*sin_freq) + m_XSinPhase) * (m_XSinAmplitude*sin_amp);
            float ys = Mathf.Sin(t * (m_YSinFrequency*sin_freq) + m_YSinPhase) * (m_YSinAmplitude*sin_amp);
            float zs = Mathf.Sin(t * (m_ZSinFrequency*sin_freq) + m_ZSinPhase) * (m_ZSinAmplitude*sin_amp);

            if(m_EnableSinCurve2)
            {
                // Adding m_Sin2Phase to the time shifts the whole second wave; with m_Sin2PhaseAdd
                // 1, after 2 seconds of play t2 is du plus 2.
                float t2 = du + m_Sin2Phase;
                float sin2_amp = m_Sin2AmplitudeCurve.Evaluate(u);
                float sin2_freq = m_Sin2FrequencyCurve.Evaluate(u);
                xs = xs + Mathf.Sin(t2 * (m_XSin2Frequency*sin2_freq) + m_XSin2Phase) * (m_XSin2Amplitude*sin2_amp);
                ys = ys + Mathf.Sin(t2 * (m_YSin2Frequency*sin2_freq) + m_YSin2Phase) * (m_YSin2Amplitude*sin2_amp);
                zs = zs + Mathf.Sin(t2 * (m_ZSin2Frequency*sin2_freq) + m_ZSin2Phase) * (m_ZSin2Amplitude*sin2_amp);
            }

            xs += m_XFixedVelocity;
            ys += m_YFixedVelocity;
            zs += m_ZFixedVelocity;

            // The computed components replace the previous velocity rather than add to it, so
            // jitter does not accumulate from frame to frame.
            Vector3 v = m_Particles[i].velocity;
            v.x = xs;
            v.y = ys;
            v.z = zs;

            if(do_random)
            {
                // Each axis gets a uniform value in [-m_XRandomWalk, m_XRandomWalk] (likewise for
                // Y and Z), drawn again every frame.
                v.x += m_XRandomWalk * (Random.value*2f-1f);
                v.y += m_YRandomWalk * (Random.value*2f-1f);
                v.z += m_ZRandomWalk * (Random.value*2f-1f);
            }

            m_Particles[i].velocity = v;
        }

        // Only the first num_parts entries are written back.
        m_ParticleSystem.SetParticles(m_Particles, num_parts);
    }

}
