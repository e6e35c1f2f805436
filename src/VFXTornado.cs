/*
 * Makes particles weave by overwriting each particle's x and z velocity every frame while keeping
 * its y velocity. The velocity is built from one sine wave, an optional second sine wave, a fixed
 * drift and, in play mode, optional random jitter. The sine amplitude and frequency are scaled by
 * curves sampled at each particle's normalised age. Particles are read into a reusable buffer,
 * changed, and written back each LateUpdate.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VFXTornado: MonoBehaviour
{
  private ParticleSystem              m_ParticleSystem;
  private ParticleSystem.Particle[]   m_Particles;
  private float          m_Sin2Phase;
  [Range(-50.0f, 50.0f)] public float m_XSinAmplitude;
  [Range(-50.0f, 50.0f)] public float m_ZSinAmplitude;
  [Range(-8.0f,  8.0f)]  public float m_XSinFrequency;
  [Range(-8.0f,  8.0f)]  public float m_ZSinFrequency;
  [Range(0.0f, Mathf.PI * 2.0f)]        public float m_XSinPhase;
  [Range(0.0f, Mathf.PI * 2.0f)]        public float m_ZSinPhase;
  public bool m_RandomPhase;
  [Range(-5.0f, 5.0f)] public float m_XFixedVelocity;
  [Range(-5.0f, 5.0f)] public float m_ZFixedVelocity;
  public bool m_RandomWalk;
  [Range( 0.0f, 5.0f)] public float m_XRandomWalk;
  [Range( 0.0f, 5.0f)] public float m_ZRandomWalk;
  public bool m_EnableSinCurve2;
  [Range(-50.0f, 50.0f)]                public float m_XSin2Amplitude;
  [Range(-50.0f, 50.0f)]                public float m_ZSin2Amplitude;
  [Range(-8.0f,    8.0f)]               public float m_XSin2Frequency;
  [Range(-8.0f,    8.0f)]               public float m_ZSin2Frequency;
  [Range(0.0f, Mathf.PI * 2.0f)] public float m_XSin2Phase;
  [Range(0.0f, Mathf.PI * 2.0f)] public float m_ZSin2Phase;
  [Range(-Mathf.PI * 2.0f, Mathf.PI * 2.0f)] public float m_Sin2PhaseAdd;
  private const float m_2pi = Mathf.PI * 2.0f;

  public AnimationCurve m_SinAmplitudeCurve = new AnimationCurve( new Keyframe[]{
     new Keyframe(0.0f, 1.0f), 
     new Keyframe(1.0f, 1.0f)
  });

  public AnimationCurve m_SinFrequencyCurve = new AnimationCurve( new Keyframe[]{
     new Keyframe(0.0f, 1.0f), 
     new Keyframe(1.0f, 1.0f)
  });

  public AnimationCurve m_Sin2AmplitudeCurve = new AnimationCurve( new Keyframe[]{
     new Keyframe(0.0f, 1.0f), 
     new Keyframe(1.0f, 1.0f)
  });

  public AnimationCurve m_Sin2FrequencyCurve = new AnimationCurve( new Keyframe[]{
     new Keyframe(0.0f, 1.0f), 
     new Keyframe(1.0f, 1.0f)
  });

  //---------------------------------------------------------------------------
  private void Start()
  {
  }
  
  //---------------------------------------------------------------------------
  private void LateUpdate()
  {
    float timeDelta = (Application.isPlaying ? Time.deltaTime : Time.fixedDeltaTime);
    
    if (m_ParticleSystem == null)
      m_ParticleSystem = GetComponent<ParticleSystem>();

    // The buffer grows to the system's maximum particle count and is then reused across frames.
    if (m_Particles == null || m_Particles.Length < m_ParticleSystem.main.maxParticles)
      m_Particles = new ParticleSystem.Particle[m_ParticleSystem.main.maxParticles];
    
    bool randomWalk = false;

    if (Application.isPlaying)
    {
      // The second wave's phase and the random walk advance only during play.
      m_Sin2Phase += m_Sin2PhaseAdd * timeDelta;
      randomWalk = m_RandomWalk;
    }

    int particleCount = m_ParticleSystem.GetParticles(m_Particles);
    for(int i = 0; i < particleCount; i++)
    {
      // Age in seconds; dividing by the start lifetime gives 0 at birth and 1 at death, which is
      // the input for the curves.
      float playerTime = m_Particles[i].startLifetime - m_Particles[i].remainingLifetime;
      float normalisedPlayTime = playerTime / m_Particles[i].startLifetime;
      
      float amp1 = m_SinAmplitudeCurve.Evaluate(normalisedPlayTime);
      float freq1 = m_SinFrequencyCurve.Evaluate(normalisedPlayTime);
      
      // The random phase maps the particle's seed onto 0..2π, so particles of the same age sit at
      // different points on the wave.
      float p = (m_RandomPhase ? playerTime + m_2pi * ((float)m_Particles[i].randomSeed/(float)0x7fffffff) : playerTime);
      
      float xSin = Mathf.Sin(p * (m_XSinFrequency * freq1) + m_XSinPhase) * (m_XSinAmplitude * amp1);
      float zSin = Mathf.Sin(p * (m_ZSinFrequency * freq1 )+ m_ZSinPhase) * (m_ZSinAmplitude * amp1);
      
      if (m_EnableSinCurve2)
      {
        // The second wave shares one scrolling phase across all particles instead of using the
        // per-particle random phase.
        float p2 = playerTime + m_Sin2Phase;
      
        float amp2 = m_Sin2AmplitudeCurve.Evaluate(normalisedPlayTime);
        float freq2 = m_Sin2FrequencyCurve.Evaluate(normalisedPlayTime);
       
        xSin+= Mathf.Sin(p2 * (m_XSin2Frequency * freq2) + m_XSin2Phase) * (m_XSin2Amplitude * amp2);
        zSin+= Mathf.Sin(p2 * (m_ZSin2Frequency * freq2) + m_ZSin2Phase) * (m_ZSin2Amplitude * amp2);
      }
      
      xSin+= m_XFixedVelocity;
      zSin+= m_ZFixedVelocity;

      // Only x and z are replaced, so the system's own y velocity is kept.
      Vector3 v = m_Particles[i].velocity;
      v.x = xSin;
      v.z = zSin;
      
      if (randomWalk)
      {
        v.x += m_XRandomWalk * (Random.value*2.0f-1.0f);
        v.z += m_ZRandomWalk * (Random.value*2.0f-1.0f);
      }
      
      m_Particles[i].velocity = v;
    }
    
    // Writes back only the particles that were read, so the particle count is unchanged.
    m_ParticleSystem.SetParticles(m_Particles, particleCount);
  }
}
