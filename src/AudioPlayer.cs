using UnityEngine;

/// <summary>
/// An AudioPlayer is derived from a PooledItemHandler, so it must be instanced via the GameCoreClient.PoolInstantiate functions.
/// It is designed to play a single clip in an AudioSource and fades it up or down.
/// </summary>
public class AudioPlayer : PooledItemHandler
{
	public AudioSource m_AudioSource;

	private AudioController m_AudioController 							= null ;
	private SFXSequenceEntry m_SFXSequenceEntry 						= null;

	private AudioLowPassFilter m_LowPassFilter							= null ;
	private AudioHighPassFilter m_HighPassFilter						= null ;

	private float m_MaxVolume 											= 0.0f;
	private float m_CurrentVolume 										= 0.0f;
	private float m_FadeVolume 											= 0.0f;
	private float m_FadeRate 											= 0.0f;

	private float m_PlayTime 											= 0.0f;

	void Awake()
	{
		m_LowPassFilter													= GetComponent<AudioLowPassFilter>();
		m_HighPassFilter												= GetComponent<AudioHighPassFilter>();

		m_LowPassFilter.enabled 										= false;
		m_HighPassFilter.enabled 										= false;

		// Must run after the filter lookups; Awake fails if the prefab lacks a low-pass or
		// high-pass filter component.
		m_AudioSource.bypassReverbZones 								= false;	// MUSIC DEFINITION WILL ALSO OVERRIDE ANY CALLS TO THIS FUNCTION...
	}


	public override void PoolReset()
	{
		transform.SetParent( GameCoreClient.InstancedAudioRoot, false );
		
		m_LowPassFilter.enabled 										= false;
		m_HighPassFilter.enabled 										= false;
		
		m_AudioSource.bypassReverbZones 								= false;		// MUSIC DEFINITION WILL ALSO OVERRIDE ANY CALLS TO THIS FUNCTION...
		
		// Clears the playback position so a reused player does not resume where its last clip
		// stopped.
		m_AudioSource.time												= 0.0f;
	}


	public void PlaySFX( AudioController Parent, SFXAudioDefinition _AudioDefinition, SFXSequenceEntry _SFXSequenceEntry, string ClipName, bool Force2D, float InnerRadius, float OuterRadius )
	{
		m_AudioController												= Parent;
		m_SFXSequenceEntry												= _SFXSequenceEntry;

		m_AudioSource.transform.localPosition							= Vector3.zero;

		m_AudioSource.clip												= Resources.Load<AudioClip>( ClipName );
		m_AudioSource.loop												= _SFXSequenceEntry.IsLooping();


		if (_SFXSequenceEntry.RandomisePitch())
		{
			m_AudioSource.pitch											= RandomNumber.Range( _SFXSequenceEntry.m_MinPitch, _SFXSequenceEntry.m_MaxPitch );
		}
		else
		{
			m_AudioSource.pitch											= _SFXSequenceEntry.m_MinPitch;
		}

		if (_SFXSequenceEntry.RandomiseVolume())
		{
			m_MaxVolume													= RandomNumber.Range( _SFXSequenceEntry.m_MinVolume, _SFXSequenceEntry.m_MaxVolume ) * _AudioDefinition.m_MaxVolume;
		}
		else
		{
			m_MaxVolume													= _SFXSequenceEntry.m_MinVolume * _AudioDefinition.m_MaxVolume;
		}

		// Starts silent; the volume is recalculated every frame in UpdateVolumeFade from the fade,
		// the max volume and the controller volume.
		m_AudioSource.volume											= 0.0f;

		m_AudioSource.minDistance										= InnerRadius < 0.0f? _AudioDefinition.m_InnerRadius : InnerRadius;
		m_AudioSource.maxDistance 										= OuterRadius < 0.0f? _AudioDefinition.m_OuterRadius : OuterRadius;
		m_AudioSource.spatialBlend 										= (_AudioDefinition.Is2D() || Force2D ? 0.0f : 1.0f);

		m_AudioSource.outputAudioMixerGroup								= GameCoreClient.AudioDatabase.MixerGroup( _AudioDefinition.m_AudioMixerGroup.name );

		ClipTime														= _SFXSequenceEntry.m_ClipStartTime;
		m_PlayTime														= 0.0f;

		m_CurrentVolume													= 0.0f;
		// Fade runs UpdateVolumeFade at once, which reads m_AudioController, so the parent must be
		// set before this call.
		Fade( 1.0f, _SFXSequenceEntry.m_FadeInTime );

		gameObject.SetActive( true );


		// LOW PASS FILTER...
		if (!_SFXSequenceEntry.BypassLowPass())
		{
			if (_SFXSequenceEntry.ApplyLowPass())
			{
				m_LowPassFilter.enabled 							= true;
				m_LowPassFilter.cutoffFrequency 					= _SFXSequenceEntry.m_LowPassFrequency;
			}
			else
			if (_AudioDefinition.ApplyLowPass())
			{
				m_LowPassFilter.enabled 							= true;
				m_LowPassFilter.cutoffFrequency 					= _AudioDefinition.m_LowPassFrequency;
			}
		}

		// HIGH PASS FILTER...
		if (!_SFXSequenceEntry.BypassHighPass())
		{
			if (_SFXSequenceEntry.ApplyHighPass())
			{
				m_HighPassFilter.enabled 							= true;
				m_HighPassFilter.cutoffFrequency 					= _SFXSequenceEntry.m_HighPassFrequency;
			}
			else
			if (_AudioDefinition.ApplyHighPass())
			{
				m_HighPassFilter.enabled 							= true;
				m_HighPassFilter.cutoffFrequency 					= _AudioDefinition.m_HighPassFrequency;
			}
		}

		// NO REVERB AUDIO - EITHER YOU OR BE BYPASS...
		if (_SFXSequenceEntry.BypassReverb() || _AudioDefinition.BypassReverb())
		{
			m_AudioSource.bypassReverbZones 						= true;
		}

		m_AudioSource.Play();
	}

	public void PlayMusic( AudioController Parent, MusicAudioDefinition _AudioDefinition )
	{
		m_AudioController												= Parent;
		m_SFXSequenceEntry												= null ;

		m_AudioSource.clip												= Resources.Load<AudioClip>( _AudioDefinition.m_Clip.name );
		m_AudioSource.loop												= true;
		m_AudioSource.pitch 											= 1.0f;

		m_MaxVolume 													= _AudioDefinition.m_MaxVolume;
		m_AudioSource.volume 											= 0.0f;

		m_AudioSource.spatialBlend 										= 0.0f;
		m_AudioSource.outputAudioMixerGroup								= GameCoreClient.AudioDatabase.MixerGroup( _AudioDefinition.m_AudioMixerGroup.name );

		m_CurrentVolume													= 0.0f;
		// A zero fade time becomes the 0.001 floor, which in practice means full volume at once.
		Fade( 1.0f, 0.0f );

		gameObject.SetActive( true );
				
		// NO REVERB AUDIO - MUSIC IS ALWAYS BYPASSED...
		m_AudioSource.bypassReverbZones						 			= true;

		m_AudioSource.Play();
	}


	void UpdateVolumeFade()
	{
		if (m_CurrentVolume < m_FadeVolume)
		{
			m_CurrentVolume 											= Mathf.Min( m_CurrentVolume + (m_FadeRate * Time.deltaTime), 1.0f );
		}
		else
		if (m_CurrentVolume > m_FadeVolume)
		{
			m_CurrentVolume 											= Mathf.Max( m_CurrentVolume - (m_FadeRate * Time.deltaTime), 0.0f );
			// Exactly zero is reached because of the Max clamp; the player returns to the pool
			// from inside its own fade.
			if (m_CurrentVolume == 0.0f)
			{
				// WE'RE ON THE VERGE OF CLEANING UP THIS AUDIO PLAYER INSTANCE...
				m_AudioController.DeregisterAudioPlayer( this );
			}
		}

		// USE LOCAL VOLUME SET BY THE CONTROLLER - THIS ALLOWS YOU TO PAUSE CURRENT ACTIVE AUDIOPLAYERS...{...plus assits with splitscreen influence...}
		m_AudioSource.volume 											= m_MaxVolume * m_CurrentVolume * m_AudioController.CurrentVolume();
	}

	public void Update()
	{
		float _SpatialBlend												= m_AudioController.SpatialBlend();
		if (_SpatialBlend >= 0.0f)
		{
			m_AudioSource.spatialBlend									= _SpatialBlend;
		}


		// Only SFX players that are not already fading out check for looping or finishing; music
		// never ends on its own here.
		if ((m_FadeVolume > 0.0f) && (m_SFXSequenceEntry != null))
		{
			// HANDLE CLIP FADING - LOOP OR WAIT TIME AND SETTING THE STOP FADING VOLUME...
			if (m_SFXSequenceEntry.IsLooping())
			{
				// HANDLE LOOPING CLIPS...
				if (m_SFXSequenceEntry.m_LoopOrWaitTime > 0.001f)
				{
					// HANDLE WAIT LOOPING CLIPS...
					m_PlayTime													+= Time.deltaTime;
					if (m_PlayTime >= m_SFXSequenceEntry.m_LoopOrWaitTime)
					{
						Fade( 0.0f, m_SFXSequenceEntry.m_FadeOutTime );
					}
				}
			}
			else
			if (IsClipFinished())
			{
				// WE'RE ON THE VERGE OF CLEANING UP THIS AUDIO PLAYER INSTANCE...
				m_AudioController.DeregisterAudioPlayer( this );

				// WE CANT CONTINUE ON, DUE TO DEREGISTERING - ANY CLEANUP NEEDSD TO OCCUR EARLIER IF NECESSARY...
				return ;
			}
		}

		UpdateVolumeFade();
	}


	public void Fade( float Volume, float Time )
	{
		m_FadeVolume													= Volume;
		m_FadeRate														= 1.0f / Mathf.Max( Time, 0.001f );

		// FORCE IMMEDIATE FIRST UPDATE TO ENSURE VOLUME FADE CAN DEREGISTER THIS PLAYER INSTANTLY...
		UpdateVolumeFade();
	}

	bool IsClipFinished()
	{
		// ADDED PAUSED TEST AS WE NOTICED THAT WHEN SCRIPTS WERE WAITING THEY WERE IGNORING THE SFX, THIS ENSURES THEY WAIT MEANINGFULLY...

		return ((m_AudioSource.clip == null) || ((!m_AudioSource.isPlaying) && !m_AudioController.IsPaused()));
	}


	public float ClipTime
	{
		get
		{
			return m_AudioSource.time;
		}

		set
		{
			if (m_AudioSource.clip == null)
				return ;

			// Positions past the clip length restart the clip at 0 rather than clamping to the
			// end.
			m_AudioSource.time											= value <= m_AudioSource.clip.length ? value : 0.0f;
		}
	}
}
