using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class VFXEmitOneParticleAt: MonoBehaviour
{
  ParticleSystem _particles;
  ParticleSystem.Particle[] myParticles;
  
  public GameObject[] emitLocations;
  
  private Vector3 relativePoint;
  
  void OnEnable()
  {
    if (_particles == null) {
      _particles = GetComponent<ParticleSystem>();
    }
    
    // Old particles are cleared so that re-enabling does not stack a second set at the same spots.
    _particles.Clear();
    
    foreach(GameObject go in emitLocations)
    {
      // Locations that are not under this transform are skipped.
      if(go.transform.IsChildOf(this.transform))
      {
        //Convert from world space to the local space of our particle emitter
        relativePoint = this.transform.InverseTransformPoint(go.transform.position);
        //Initialize a new particle at this point >
        InitializeParticle(relativePoint);
      }
    }
  }
  
  void Update()
  {    
  }
  
  void InitializeParticle(Vector3 spawnPosition)
  {
      ParticleSystem.EmitParams parms;
      parms = new ParticleSystem.EmitParams();
      //Just emit at this location. It's relative to the parent set above to emitter.transform
      parms.position = spawnPosition;
      // The position is in the emitter's local space, and exactly one particle is emitted per
      // location.
      _particles.Emit(parms, 1);
  }

}
