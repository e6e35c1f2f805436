using UnityEngine;
using System.Collections.Generic;
using Framework;

/// <summary>
/// An AudioController is derived from a PooledItemHandler, so it must be instanced via the GameCoreClient.PoolInstantiate functions.
/// GameCoreClient.AudioManager.Play[...] will instance an AudioController and instance one or more AudioPlayer GameObjects from a pool as required.
/// </summary>
public class AudioController : PooledItemHandler
{
	private List<AudioPlayer> m_AudioPlayers;

	// AUDIO DEFINITION...
	private AudioDefinition m_AudioDefinition					= null ;

	// FUNCTIONALITY...
	private enum State { Instantiate, ChainingAll, ChainingSingle, Waiting, Update, AwaitingDisable };
	/// <summary>
	/// Starts at -1 from both Initialise methods, so the first Instantiate call increments it to 0,
	/// the first sequence entry.
	/// </summary>
	private int m_CurrentSequence								= 0;
	private State m_CurrentState								= State.Instantiate;
	private float m_DelayTime									= 0.0f;

	// MUTATORS...
	private bool m_IsPaused										= false;
	private bool m_Force2D										= false;
	private float m_FadeVolume									= 0.0f;
	private float m_FadeRate									= 0.0f;

	// VOLUME MANIPULATION...
	private float m_CurrentVolume								= 0.0f;
	private float m_SplitScreenVolume							= 0.0f;
	/// <summary>
	/// CurrentVolume() multiplies fade volume, this and split-screen volume, so a zero in any of
	/// the three silences every player.
	/// </summary>
	private float m_MaxVolume									= 0.0f;


	// PAUSED FUNCTIONAL STATE...
	private bool m_AreAudioPlayersPaused						= false;


	// OVERRIDE DEFAULT SFX RADIUS...
	private float m_InnerRadiusOverride							= -1.0f;
	/// <summary>
	/// Negative radius overrides fall back to the SFX definition's own inner and outer radius in
	/// AudioPlayer.PlaySFX.
	/// </summary>
	private float m_OuterRadiusOverride							= -1.0f;

	// MOVED TO WORLD SPACE TRANSFORM...
	private bool m_IsTracking									= false;
	private Transform m_TrackTransform							= null ;
	private SplineBase m_AudioSpline							= null ;

	// PROVIDES ADDITIONAL SPATIALISE, UPDATED BY AUDIOMANAGER...
	private bool m_Spatialise									= false;
	private float m_SpatialInnerRadius							= 0.0f;
	private float m_SpatialOuterRadius							= 0.0f;
	/// <summary>
	/// A negative blend means "no override"; AudioPlayer only applies values of zero or more.
	/// </summary>
	private float m_SpatialBlend								= -1.0f;

	// MUSIC OFFSET START
	private float m_MusicStartTime								= 0.0f;

	public AudioDefinition AudioDefinition()
	{
		return m_AudioDefinition;
	}

	public bool IsPaused()
	{
		return m_IsPaused;
	}

	public bool Is2D()
	{
		return m_Force2D;
	}

	/// <summary>
	/// Example: fade 0.5, max 0.8, split-screen 1.0 gives 0.4, which each AudioPlayer then scales
	/// by its own volume.
	/// </summary>
	public float CurrentVolume()						// VOLUME OF CONTROLLER AND DIAGETIC SPLITSCREEN VOLUME...
	{
		return m_CurrentVolume * m_MaxVolume * m_SplitScreenVolume;
	}

	public float MaxVolume()
	{
		return m_MaxVolume;
	}

	public float StartTime
	{
		get; set;
	}

	public void SetTrackTransform( Transform _TrackTransform )
	{
		m_TrackTransform										= _TrackTransform;
		m_IsTracking											= true;
	}

	public void SetAudioSpline( SplineBase AudioSpline )
	{
		m_AudioSpline											= AudioSpline;
	}

	/// <summary>
	/// Returns -1 whenever spatialising is off, even if m_SpatialBlend still holds an older value.
	/// </summary>
	public float SpatialBlend()
	{
		if (!m_Spatialise)
			return -1.0f;

		return m_SpatialBlend;
	}

	public void SetSpatial( float InnerRadius, float OuterRadius )
	{
		m_Spatialise											= true;
		m_SpatialInnerRadius									= InnerRadius;
		m_SpatialOuterRadius									= OuterRadius;
	}

	void Awake()
	{
		m_AudioPlayers											= new List<AudioPlayer>( 8 );
	}

	/// <summary>
	/// Does not reset the sequence, state, fade or volume fields; InitialiseMusic or InitialiseSFX
	/// must run before this controller updates again.
	/// </summary>
	public override void PoolReset()
	{
		transform.SetParent( GameCoreClient.InstancedAudioRoot, false );

		m_IsPaused												= false;
		m_AreAudioPlayersPaused									= false;

		m_InnerRadiusOverride									= -1.0f;
		m_OuterRadiusOverride									= -1.0f;

		m_AudioPlayers.Clear();

		m_IsTracking											= false;
		m_TrackTransform										= null ;
		m_AudioSpline											= null ;

		m_Spatialise											= false;

		m_MusicStartTime										= 0.0f;
	}

	public void RegisterAudioPlayer( AudioPlayer _AudioPlayer )
	{
		m_AudioPlayers.Add( _AudioPlayer );
	}

	public void DeregisterAudioPlayer( AudioPlayer _AudioPlayer )
	{
		// Checks the last registered player before removal; only the newest player in a single
		// chain restarts the sequence, and older ones finishing do not.
		if ((m_CurrentState == State.ChainingSingle) && (_AudioPlayer == m_AudioPlayers[ m_AudioPlayers.Count-1 ]))
		{
			// WE'VE JUST DEREGISTERED THE FINAL AUDIO PLAYER OUT OF THE SINGLE CHAINED SOUNDS...
			// FORCE FROM CHAINING SINGLE STATE TO INSTANTIATE...
			// THIS WILL CLEAN UP AND DEREGISTER THIS CONTROLLER...
			m_CurrentState										= State.Instantiate;
		}

		m_AudioPlayers.Remove( _AudioPlayer );
		// Removes the player from the list before destroying it, so the emptiness check for
		// ChainingAll below counts the remaining players.
		GameCoreClient.AudioPoolDestroy( _AudioPlayer );

		if ((m_CurrentState == State.ChainingAll) && (m_AudioPlayers.Count == 0))
		{
			// WE'VE JUST DEREGISTERED THE FINAL AUDIO PLAYER OUT OF THE CHAINED ALL SOUNDS...
			// FORCE FROM CHAINING ALL STATE TO INSTANTIATE...
			// THIS WILL CLEAN UP AND DEREGISTER THIS CONTROLLER...
			m_CurrentState										= State.Instantiate;
		}
	}


	public void InitialiseMusic( AudioDefinition _AudioDefinition, Vector3 Position, bool Force2D, float Volume, float FadeTime )
	{
		m_AudioDefinition										= _AudioDefinition;

		transform.position 										= Position;

		m_CurrentSequence 										= -1;
		m_CurrentState 											= State.Instantiate;

		m_Force2D												= Force2D;

		Fade( 1.0f, FadeTime );

		m_MaxVolume												= Volume;

		m_SplitScreenVolume										= 1.0f;
	}


	public void InitialiseSFX( AudioDefinition _AudioDefinition, Vector3 Position, bool Force2D, float Volume, float FadeTime, float InnerRadius, float OuterRadius )
	{
		m_AudioDefinition										= _AudioDefinition;

		transform.position										= Position;

		m_CurrentSequence										= -1;
		m_CurrentState 											= State.Instantiate;

		m_Force2D												= Force2D;

		// A negative FadeTime means use the definition's own fade-in time.
		Fade( 1.0f, (FadeTime >= 0.0f? FadeTime : (_AudioDefinition as SFXAudioDefinition).m_FadeInTime) );

		m_InnerRadiusOverride									= InnerRadius;
		m_OuterRadiusOverride									= OuterRadius;

		m_MaxVolume												= Volume;

		// Update sets this to 1 or a split-screen value on its first run, so the sound stays
		// silent until then.
		m_SplitScreenVolume										= 0.0f;		// IS CALCULATED IN UPDATE ACCORDING TO THE PARENT TRANSFORMS POSITION + TARGETS...

		// WE WANT THE START TIME OF THIS SFXSEQUENCE IMMEDIATELY, AS THE SOUND MAY NOT PLAY FOR MULTIPLE FRAMES...
		StartTime												= Time.time;
	}

	private AudioPlayer InstanceAudioPlayer()
	{
		PooledItemHandler _PooledItemHandler = GameCoreClient.AudioPoolInstantiate( GameCoreClient.AudioDatabase.m_AudioPlayerAsset, false );

		return _PooledItemHandler as AudioPlayer;
	}

	void Instantiate()
	{
		// INCREMENT THE SEQUENCE COUNTER...
		m_CurrentSequence 										= m_CurrentSequence+1;

		// Music and ambience use one looping player and go straight to Update, so no sequence
		// logic applies to them.
		if (m_AudioDefinition.IsMusic() || m_AudioDefinition.IsAmbience())
		{
			// ATTEMPT TO LOAD THE MUSIC CLIP...
			
			AudioPlayer _AudioPlayer						= InstanceAudioPlayer();
			if (_AudioPlayer == null)
			{
				// MUST CHANGE TO AWAITING DISABLE AND LET THE UPDATE CODE RUN TO DRIVE CLEANUP OF EXISTING AUDIO PLAYERS...
				m_CurrentState									= State.AwaitingDisable;
				return ;
			}

			_AudioPlayer.PlayMusic( this, m_AudioDefinition as MusicAudioDefinition );
			m_CurrentState										= State.Update;

			_AudioPlayer.transform.SetParent( transform, false );
			_AudioPlayer.gameObject.SetActive( true );

			// OVERRIDE MUSIC START TIME...
			_AudioPlayer.ClipTime								= m_MusicStartTime;

			RegisterAudioPlayer( _AudioPlayer );
		}
		else
		{
			SFXAudioDefinition _SFXAudioDefinition				= m_AudioDefinition as SFXAudioDefinition;

			// LIMIT THE CHECK TO THE SEQUENCE LENGTH...
			if (m_CurrentSequence >= _SFXAudioDefinition.m_Sequence.Length)
			{
				if (_SFXAudioDefinition.IsLooping())
				{
					// RESET THE SEQUENCE COUNTER, THIS WILL ALLOW THE SEQUENCE TO ITERATE THROUGH MULTIPLE TIMES...
					// THIS COMPLETELY REPLACES THE OLS LOOPING PROPERTIES SINCE A LOOPING SFX IS NOW A SEQUENCE THAT ONLY LOOPS...
					m_CurrentSequence							= 0;
				}
				else
				{
					// PLAY THE LAST CLIP IN THE SEQUENCE .. I.E. FADE OUT...
					if (_SFXAudioDefinition.m_SequenceComplete != 0)
					{
						GameCoreClient.AudioManager.PlaySFX( _SFXAudioDefinition.m_SequenceComplete, transform, false, m_TrackTransform != null, 1.0f, -1.0f, m_InnerRadiusOverride, m_OuterRadiusOverride );
					}

					m_CurrentState								= State.AwaitingDisable;
					return;
				}
			}


			SFXSequenceEntry _SFXSequenceEntry					= _SFXAudioDefinition.m_Sequence[ m_CurrentSequence ];
			// An entry with no clip and no collection plays nothing but still applies its wait or
			// chain behaviour below.
			if (!_SFXSequenceEntry.m_Clip.name.IsNullOrEmpty() || (_SFXSequenceEntry.m_ClipCollection != 0))
			{
				AudioPlayer _AudioPlayer						= InstanceAudioPlayer();
				if (_AudioPlayer == null)
				{
					// MUST CHANGE TO AWAITING DISABLE AND LET THE UPDATE CODE RUN TO DRIVE CLEANUP OF EXISTING AUDIO PLAYERS...
					m_CurrentState								= State.AwaitingDisable;
					return ;
				}

				string _ClipName								= _SFXSequenceEntry.m_Clip.name;

				if (_SFXSequenceEntry.m_ClipCollection != 0)
				{
					ClipCollection _ClipCollection				= GameCoreClient.AudioDatabase.GetAudioDefinition(_SFXSequenceEntry.m_ClipCollection) as ClipCollection;

					if (_ClipCollection == null)
					{
						// The unused player goes back to the pool because it was never registered
						// with this controller.
						GameCoreClient.AudioPoolDestroy( _AudioPlayer );
						m_CurrentState							= State.AwaitingDisable;
						return ;
					}

					int _ClipCount								= _ClipCollection.m_Clips.Length;
					if( _ClipCount == 0 )
					{
						GameCoreClient.AudioPoolDestroy( _AudioPlayer );
						m_CurrentState							= State.AwaitingDisable;
						return ;
					}

					// The upper bound is _ClipCount-1; whether the last clip can be picked depends
					// on whether RandomNumber.Range includes its maximum.
					_ClipName									= _ClipCollection.m_Clips[ RandomNumber.Range(0,_ClipCount-1) ].name;
				}

				_AudioPlayer.PlaySFX( this, m_AudioDefinition as SFXAudioDefinition, _SFXSequenceEntry, _ClipName, m_Force2D, m_InnerRadiusOverride, m_OuterRadiusOverride );

				_AudioPlayer.transform.SetParent( transform, false );

				RegisterAudioPlayer( _AudioPlayer );
			}

			// If the entry neither waits nor chains, the state stays as it was, usually
			// Instantiate, so the Update loop moves on to the next entry in the same frame.
			if (_SFXSequenceEntry.Wait())
			{
				// START HTE DELAY WAITING TIMER..
				m_CurrentState									= State.Waiting;
				m_DelayTime										= _SFXSequenceEntry.m_LoopOrWaitTime;
			}
			else
			if (_SFXSequenceEntry.ChainSingle())
			{
				// GO TO THE SINGLE CHAINING TEST AND UNTIL FINISHED PLAY THE EXPECTED CHAINING SFX...
				m_CurrentState									= State.ChainingSingle;
			}
			else
			if (_SFXSequenceEntry.ChainAll())
			{
				// GO TO THE CHAIN ALL TEST UNTIL FINISHED PLAY THE EXPECTED CHAINING SFX...
				m_CurrentState									= State.ChainingAll;
			}
		}
	}

	/// <summary>
	/// Leaves AwaitingDisable, which deregisters the controller on the next Update once the player
	/// list is empty.
	/// </summary>
	void StopAllAudioPlayersAndDisable()
	{
		int _Count											= m_AudioPlayers.Count;
		for (int _Index = 0; _Index < _Count; _Index++)
		{
			GameCoreClient.AudioPoolDestroy( m_AudioPlayers[_Index] );
		}

		m_AudioPlayers.Clear();

		m_CurrentState										= State.AwaitingDisable;
	}

	void SetAudioPlayersPauseState( bool State )
	{
		int _Count											= m_AudioPlayers.Count;
		for (int _Index = 0; _Index < _Count; _Index++)
		{
			if (State)		m_AudioPlayers[_Index].m_AudioSource.Pause();
			else			m_AudioPlayers[_Index].m_AudioSource.UnPause();
		}

		m_AreAudioPlayersPaused							 	= State;
	}

	void UpdateVolumeFade()
	{
		if (m_CurrentVolume < m_FadeVolume)
		{
			// Example: a 2 s fade gives a rate of 0.5, so at 60 fps the volume rises by about
			// 0.0083 per frame.
			m_CurrentVolume									= Mathf.Min( m_CurrentVolume + (m_FadeRate * Time.deltaTime), 1.0f );
		}
		else
		if (m_CurrentVolume > m_FadeVolume)
		{
			m_CurrentVolume									= Mathf.Max( m_CurrentVolume - (m_FadeRate * Time.deltaTime), 0.0f );
			// When the fade reaches silence, unpaused sounds shut down, while paused sounds keep
			// their players but pause them.
			if (m_CurrentVolume <= 0.0f)
			{
				// PAUSED SOUNDS WILL CLEANUP WHEN UNPAUSED...
				m_FadeVolume								= 0.0f;
				if (!m_IsPaused)
				{
					// STOP ALL AUDIO PLAYERS AND LET NORMAL EXECUTION PATH ENSURE AUDIO CONTROLLER IS CLEANED UP...
					StopAllAudioPlayersAndDisable();
				}
				else
				{
					SetAudioPlayersPauseState( true );
				}
			}
		}
	}

	public void Update()
	{
		// TRACKED TRANSFORM...
		if (m_IsTracking)
		{
			if((m_TrackTransform == null) || (!m_TrackTransform.gameObject.activeInHierarchy))
			{
				FadeAndDisable();
				m_TrackTransform							= null ;
				m_IsTracking								= false;
			}
			else
			{
				transform.position							= m_TrackTransform.position;
			}
		}
		else
		if ((m_AudioSpline != null) && (PlayerBase.Player != null))
		{
			transform.position								= m_AudioSpline.GetClosestPointOnLinearSpline( PlayerBase.Player.transform.position );
		}

		if (m_Spatialise && (PlayerBase.Player != null))
		{
			float _Influence								= Mathf.Clamp01( MathUtil.CalculateInnerOuterRadiusInfluence( PlayerBase.Player.transform.position, transform.position, m_SpatialInnerRadius, m_SpatialOuterRadius ) );
			m_SpatialBlend 									= 1.0f-_Influence;
		}
		else
		{
			m_SpatialBlend									= -1.0f;
		}

		m_SplitScreenVolume									= 1.0f;

		if (GameCoreClient.IsSplitScreen && m_AudioDefinition.IsSFX())
		{
			SFXAudioDefinition _SFXAudioDefinition			= m_AudioDefinition as SFXAudioDefinition;
			if (!_SFXAudioDefinition.Is2D())
			{
				m_SplitScreenVolume							= MiniGameManager.Instance.CalcSFXVolume( transform.position, _SFXAudioDefinition.m_InnerRadius, _SFXAudioDefinition.m_OuterRadius );
			}
		}



		// Skips fading and sequencing only once the fade-out has finished and the players are
		// actually paused; during the fade-out itself, updates continue.
		if (!(m_IsPaused && m_AreAudioPlayersPaused))
		{
			UpdateVolumeFade();

			// Loops while the state stays Instantiate, so consecutive non-waiting entries all
			// start within one frame.
			do
			{
				switch (m_CurrentState)
				{
					case State.Instantiate:
						Instantiate();
						break;

					case State.Waiting:
						m_DelayTime						   -= Time.deltaTime;
						if (m_DelayTime <= 0.0f)			m_CurrentState = State.Instantiate;
						break;

					case State.AwaitingDisable:
						if (m_AudioPlayers.Count == 0)
						{
							GameCoreClient.AudioManager.DeregisterController( this );
							// Returns right away because the controller is handed back after
							// deregistering, and nothing further should run on it.
							return ;
						}
						break;
				}
			}
			while (m_CurrentState == State.Instantiate);
		}
	}


	public void Pause( float FadeTime )
	{
		Fade( 0.0f, FadeTime );

		m_IsPaused											= true;
	}

	/// <summary>
	/// The StartTime parameter hides the StartTime property inside this method; a negative value
	/// leaves the music position unchanged.
	/// </summary>
	public void Unpause( float FadeTime, float StartTime )
	{
		Fade( 1.0f, FadeTime );

		// AUDIOPLAYERS ARE SEPERATE TO THE CONTROLLER...
		SetAudioPlayersPauseState( false );

		m_IsPaused											= false;

		if (StartTime >= 0.0f)
		{
			// MOVE MUSIC TO NEW START POSITION...
			SetMusicClipTime( StartTime );
		}
	}

	public void Fade( float Volume, float Time )
	{
		m_FadeVolume										= Volume;
		// The 0.001 floor prevents division by zero; a zero or negative time fades almost
		// instantly, at a rate of 1000 per second.
		m_FadeRate											= 1.0f / Mathf.Max( Time, 0.001f );
	}

	public void FadeAndDisable( float Time = -1.0f )
	{
		// NOT USING m_MaxVolume HERE TO RETAIN THE CURRENT VOLUME IF FADING UP OR DOWN...
		m_IsPaused											= false;
		if (m_AudioDefinition.IsSFX())
		{
			// Target -1 lies below the 0 clamp, so the fade always reaches 0 and triggers cleanup
			// in UpdateVolumeFade.
			Fade( -1.0f, Time > 0.0f? Time : (m_AudioDefinition as SFXAudioDefinition).m_FadeOutTime );
		}
		else
		{
			Fade( -1.0f, Time );
		}
	}

	public void Cancel()
	{
		// WE'RE INSIDE A CHAINED SEQUENCE (i.e. no longer just a one shot)...
		FadeAndDisable();

		// THE FADE METHOD TRIGGER OCCURS ON THE AUDIOPLAYER INSTANCE UPDATE IF:
		// 1) AUDIOPLAYER IS NOT FULLY ENDED (PLAYING) AND USES WAIT/TIMER UPDATE INSTEAD...
		// 2) AUDIOPLAYER HAS ENDED (AWAITING DELETE)...

		if (m_AudioDefinition.IsSFX())
		{
			SFXAudioDefinition _SFXAudioDefinition			= m_AudioDefinition as SFXAudioDefinition;

			if (_SFXAudioDefinition.m_SequenceCancelled != 0)
			{
				GameCoreClient.AudioManager.PlaySFX( _SFXAudioDefinition.m_SequenceCancelled, transform, false, m_TrackTransform != null, 1.0f, -1.0f, m_InnerRadiusOverride, m_OuterRadiusOverride );
			}
		}
	}

	public void Complete()
	{
		// WE'RE INSIDE A CHAINED SEQUENCE (i.e. no longer just a one shot)...
		FadeAndDisable();

		// THE FADE METHOD TRIGGER OCCURS ON THE AUDIOPLAYER INSTANCE UPDATE IF:
		// 1) AUDIOPLAYER IS NOT FULLY ENDED (PLAYING) AND USES WAIT/TIMER UPDATE INSTEAD...
		// 2) AUDIOPLAYER HAS ENDED (AWAITING DELETE)...

		if (m_AudioDefinition.IsSFX())
		{
			SFXAudioDefinition _SFXAudioDefinition			= m_AudioDefinition as SFXAudioDefinition;
			if (_SFXAudioDefinition.m_SequenceComplete != 0)
			{
				GameCoreClient.AudioManager.PlaySFX( _SFXAudioDefinition.m_SequenceComplete, transform, false, m_TrackTransform != null, 1.0f, -1.0f, m_InnerRadiusOverride, m_OuterRadiusOverride );
			}
		}
	}


	// MUSIC ONLY FUNCTIONS...
	public float MusicTime()
	{
		if (!m_AudioDefinition.IsMusic())
			return 0.0f;

		if (m_AudioPlayers.Count == 0)
			return 0.0f;

		// Music has only one player, so index 0 holds its clip position.
		return m_AudioPlayers[0].ClipTime;
	}

	public void SetMusicStartTime( float Time )
	{
		if (!m_AudioDefinition.IsMusic())
			return ;

		// THIS IS CALLED BEFORE SETMUSICPLAYERTIME SO IT OVERRIDES FUNCTIONAL ELAPSEDTIME ON INITIAL STARTUP...
		m_MusicStartTime									= Time;
	}

	public void SetMusicClipTime( float Time )
	{
		if (!m_AudioDefinition.IsMusic())
			return ;

		if (m_AudioPlayers.Count == 0)
			return ;

		m_AudioPlayers[0].ClipTime							= Time;
	}
}
