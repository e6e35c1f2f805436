/*
 * A VFXHandler that instantiates configured prefabs as its children before the base class caches
 * particle systems. It can tint their start colour and can leave repooling to its parent.
 */
using UnityEngine;
using Framework;

public sealed class VFXSpawnHandler : VFXHandler 
{
	[System.Serializable]
	public class SpawnInfo
	{
		public enum Flags
		{
			Colour = 1 << 0
		}

		public Object 	prefab;
		public Flags	flags;
		public Color	colour;
	};

	public SpawnInfo[]	itemsToSpawn				= null;
	public bool			m_PooledByParent			= false;
	
	public override void OnEnable() 
	{
		// Spawning runs only while the base cache is empty, so it happens on the first enable. The
		// base OnEnable then caches the spawned children's particle systems as well.
		if( m_ParticleSystems.IsNullOrEmpty() && !itemsToSpawn.IsNullOrEmpty() )
		{
			for( int i = 0;i < itemsToSpawn.Length; ++i )
			{
				var info = itemsToSpawn[i];
				
				GameObject go = Instantiate(info.prefab, transform) as GameObject;

				if( go != null )
				{
					var particles = go.GetComponentsInChildren<ParticleSystem>(true);

					// Colour
					if( particles != null && (info.flags & SpawnInfo.Flags.Colour ) != 0  )
					{
						for(int j = 0; j < particles.Length; ++j )
						{
							var particle = particles[j];
							var main = particle.main;
							main.startColor = new ParticleSystem.MinMaxGradient( info.colour );			
						}
					}
				}
			}
		}

		base.OnEnable();
	}

	public override void OnDisable() 
	{
		// When the parent handles pooling, the base repool on disable is skipped.
		if(m_PooledByParent)
		{
			return;
		}
		
		base.OnDisable();
	}	
}
