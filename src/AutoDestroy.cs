/*
 * Destroys this GameObject once its particle system is finished (emission off with no particles
 * left, or emission on but no longer alive) and no attached audio is playing.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour 
{
	private void LateUpdate()
	{
		// IF WE'RE DONE...
		if ((!GetComponent<ParticleSystem>().emission.enabled && GetComponent<ParticleSystem>().particleCount == 0) 
			||
			(GetComponent<ParticleSystem>().emission.enabled && !GetComponent<ParticleSystem>().IsAlive()))
		{
			AudioSource _AudioSource	= GetComponent<AudioSource>();

			if ((_AudioSource == null) || (!_AudioSource.isPlaying))
			{
				Destroy (gameObject);
			}
		}
	}
}
