/*
 * Aims a particle system at a world point and scales it so that particles travel that distance.
 * Either the start speed or the start lifetime is scaled by distance/10 against the values read in
 * Awake, and the other is left alone.
 */
using UnityEngine;

public class VFXTargeter : MonoBehaviour
{
  public  ParticleSystem m_ParticleSystem;
  public  bool           m_FixLifetime;
  private float          m_OriginalStartLifetime;
  private float          m_OriginalStartSpeed;

  //------------------

  private void Awake()
  {
    m_ParticleSystem = GetComponent<ParticleSystem>();

    if (m_ParticleSystem != null)
    {
      // Reads only the constant value, so curve or random-range settings are not captured.
      m_OriginalStartLifetime = m_ParticleSystem.main.startLifetime.constant;
      m_OriginalStartSpeed    = m_ParticleSystem.main.startSpeed.constant;
    }
  }

  public void SetToTarget(Vector3 Target)
  {
    if (m_ParticleSystem != null)
    {
      Vector3 CurrentPos   = m_ParticleSystem.transform.position;
      Vector3 Delta        = Target - CurrentPos;
      float   DeltaMagSize = Delta.magnitude;

      ParticleSystem.MainModule mainModule = m_ParticleSystem.main;

      if (m_FixLifetime)
      {
        // For example, with an original speed of 5 and a target 20 units away, the new speed is 5
        // * 20 / 10 = 10.
        float newSpeed = m_OriginalStartSpeed * DeltaMagSize / 10;
        mainModule.startSpeed = newSpeed;
      }
      else
      {
        float newLifetime = m_OriginalStartLifetime * DeltaMagSize / 10;
        mainModule.startLifetime = newLifetime;
      }

     // Rotates the emitter to face the target, so emission presumably follows its forward
     // direction.
     m_ParticleSystem.transform.LookAt(Target);
    }
  }


}
