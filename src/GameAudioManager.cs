/*
 * Plays sound effects, music and ambience through pooled AudioController instances. For sound
 * effects it keeps two records: a flat active list, and pooled per-definition SFXEntry lists that
 * enforce m_MaxInstances. DeregisterController undoes what PlaySFX recorded. Music is either a
 * single current track or a stack of tracks layered over it: PlayMusic with PauseCurrentMusic
 * pushes a track, and StopCurrentMusic pops it and resumes the one below. Initialise must run
 * before either master volume setter, because both write to the mixer it assigns.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System;
using Framework;

/// <summary>
/// Holds the controllers currently playing one SFX definition. PoolReset empties the list so a
/// reused entry starts with no controllers.
/// </summary>
public class SFXEntry : IObjectPoolItem
{
	public List<AudioController> m_AudioControllers;

	public SFXEntry()
	{
		m_AudioControllers = new List<AudioController>(8);
	}

	public void PoolReset()
	{
		m_AudioControllers.Clear();
	}
}

[Serializable]
public class GameAudioManager
{
	#region Member Variables

	#region Private
	private AudioController					m_CurrentMusic				= null;
	private AudioController					m_CurrentAmbience			= null;
	private AudioTrigger					m_CurrentReverbZone			= null;

	private AudioMixer						m_MasterAudioMixer			= null;

    /// <summary>
    /// Pool of SFXEntry objects, sized for 64.
    /// </summary>
    private ObjectPool<SFXEntry>            m_SFXEntryPool              = new ObjectPool<SFXEntry>(64);

    /// <summary>
    /// Keyed by audio definition id. An entry exists only while it holds at least one controller;
    /// DeregisterController removes and frees it when it empties.
    /// </summary>
    private Dictionary<int, SFXEntry>       m_SFXEntries                = new Dictionary<int, SFXEntry>(16);
	#endregion

	#region Public
	/// <summary>
	/// Every controller started by PlaySFX. Entries leave this list only through
	/// DeregisterController.
	/// </summary>
	public List<AudioController>			m_ActiveSFXList				= new List<AudioController>(64);
	/// <summary>
	/// The last element is the playing top; earlier tracks are paused beneath it.
	/// </summary>
	public List<AudioController>			m_MusicStack				= new List<AudioController>(4);
	#endregion

    private float                           m_MasterMusicVolume         = 1.0f;
    private float                           m_MasterSFXVolume           = 1.0f;

    #endregion

    #region Accessors
    public AudioController CurrentMusic()
    {
        return m_CurrentMusic;
    }

    public AudioController CurrentAmbience()
    {
        return m_CurrentAmbience;
    }

    public AudioTrigger CurrentReverbZone()
    {
        return m_CurrentReverbZone;
    }

	public float MasterMusicVolume
	{
		get
		{
			return m_MasterMusicVolume;
		}
		set
		{
			// Clamped to 0..1, then converted to decibels for the mixer parameter. For example,
			// 0.5 becomes about -6.02 dB.
			m_MasterMusicVolume = Mathf.Clamp(value, 0.0f, 1.0f);
			m_MasterAudioMixer.SetFloat("MasterMusicVolume", LinearToDecibel(m_MasterMusicVolume));
		}
	}

	public float MasterSFXVolume
	{
		get
		{
			return m_MasterSFXVolume;
		}
		set
		{
            m_MasterSFXVolume = Mathf.Clamp(value, 0.0f, 1.0f);
			m_MasterAudioMixer.SetFloat("MasterSFXVolume", LinearToDecibel(m_MasterSFXVolume));
		}
	}
	#endregion
	
	#region World functions
	public void Initialise()
	{	
		// Must be assigned before the setters below, which dereference the mixer.
		m_MasterAudioMixer = GameCoreClient.AudioDatabase.m_MasterMixer;

		// With no saved preference, volume defaults to 1, which sends 0 dB to the mixer.
		MasterMusicVolume = PlayerPrefs.GetFloat("MasterMusicVolume", 1.0f);
		MasterSFXVolume = PlayerPrefs.GetFloat("MasterSFXVolume", 1.0f);
	}

	public SFXEntry AllocateSFXEntry()
    {
        return m_SFXEntryPool.Allocate();
    }

	public void FreeSFXEntry(SFXEntry _SFXEntry)
    {
        m_SFXEntryPool.Free(_SFXEntry);
    }

	public AudioController InstanceAudioController()
    {
		// Passing false to SetParent keeps the pooled prefab's local transform under
		// InstancedAudioRoot.
		AudioController AudioCon = GameCoreClient.AudioPoolInstantiate(GameCoreClient.AudioDatabase.m_AudioControllerAsset, true) as AudioController;
		if (AudioCon != null)
			AudioCon.transform.SetParent(GameCoreClient.InstancedAudioRoot, false);
        return AudioCon;
    }

	public void DeregisterController(AudioController _AudioController)
	{
		// The controller goes back to the audio pool first. Music and ambience controllers have no
		// SFX bookkeeping, so they return right after this.
		GameCoreClient.AudioPoolDestroy(_AudioController);

		AudioDefinition RegAudioDef = _AudioController.AudioDefinition();
		if (RegAudioDef.IsSFX() == false)
			return;

		m_ActiveSFXList.Remove(_AudioController);

		SFXEntry RegEntry = null;
        m_SFXEntries.TryGetValue(RegAudioDef.m_ID, out RegEntry);
		if (RegEntry == null)
		{
			Debug.LogError("Error trying to deregister SFX ID " + RegAudioDef.m_ID);
			return;
		}

		RegEntry.m_AudioControllers.Remove(_AudioController);

        // Emptied entries are removed and freed so that m_SFXEntries keeps only non-empty entries.
        if (RegEntry.m_AudioControllers.Count == 0)
        {
			m_SFXEntries.Remove(RegAudioDef.m_ID);
            FreeSFXEntry(RegEntry);
        }
	}

	/// <summary>
	/// Called when an entry is already at its instance cap; true lets the new sound play. The 2D
	/// branch counts 2D controllers and fades the one with the greatest StartTime if the count
	/// reaches the cap, and it always returns true. The 3D branch fades the controller farthest
	/// from the camera, but only if it is farther than the new sound. Example: new sound at 10
	/// units (100 squared), existing at 5 and 20 (25 and 400), so the 20-unit one is faded. With
	/// existing sounds at 5 and 8, the new sound is dropped.
	/// </summary>
	private bool HandleMaxInstances(SFXEntry _SFXEntry, SFXAudioDefinition _AudioDefinition, Vector3 Position, bool Is2D)
	{
		int ActiveSFXCount = _SFXEntry.m_AudioControllers.Count;
		int RemoveIdx = -1;

		if (Is2D == true)
		{
			float OldestTime = -1.0f;
			int MaxSFXPlaying = 0;
			for (int i = 0; i < ActiveSFXCount; ++i)
			{
				if (_SFXEntry.m_AudioControllers[i].Is2D() == false)
					continue;

				MaxSFXPlaying++;

				if (_SFXEntry.m_AudioControllers[i].StartTime > OldestTime)
				{
					OldestTime = _SFXEntry.m_AudioControllers[i].StartTime;
					RemoveIdx = i;
				}
			}

			if (MaxSFXPlaying >= _AudioDefinition.m_MaxInstances && RemoveIdx != -1)
				_SFXEntry.m_AudioControllers[RemoveIdx].FadeAndDisable(-1.0f);

			return true;
		}
		else
		{
			GameCameraNew GameCamera = GameCoreClient.GameCamera;
			// With no camera, no distance comparison can be made, so the new sound is dropped.
			if (GameCamera == null)
				return false;

			Vector3 CameraPos = GameCamera.transform.position;
			// Squared distances keep the same ordering without a square root.
			float ClosestDistance = (CameraPos - Position).sqrMagnitude;

			for (int i = 0; i < ActiveSFXCount; ++i)
			{
				float ComparisonDistance = (CameraPos - _SFXEntry.m_AudioControllers[i].transform.position).sqrMagnitude;
				if (ComparisonDistance > ClosestDistance)
				{
					RemoveIdx = i;
					ClosestDistance = ComparisonDistance;
				}
			}
		}

		if (RemoveIdx == -1)
			return false;

		_SFXEntry.m_AudioControllers[RemoveIdx].FadeAndDisable(-1.0f);

		return true;
	}

	public AudioController PlaySFX2D(string Name)
	{
		return PlaySFX(Name, null, true, false);
	}

	public AudioController PlaySFX2D(int ID)
	{
		return PlaySFX(ID, null, true, false);
	}

	public AudioController PlaySFX(string Name, Transform _Transform, bool Force2D = false, bool TrackTransform = false)
	{
		// Resolves the name to an id and defers to the id overload.
		int AudioDefID = GameCoreClient.AudioDatabase.GetAudioDefinitionID(Name);
		return PlaySFX(AudioDefID, _Transform, Force2D, TrackTransform);
	}

	public AudioController PlaySFX(int ID, Transform _Transform, bool Force2D = false, bool TrackTransform = false, float Volume = 1.0f, 
			float FadeTime = -1.0f, float InnerRadius = -1.0f, float OuterRadius = -1.0f)
	{
		AudioDefinition AudioDef = GameCoreClient.AudioDatabase.GetAudioDefinition(ID);
		if (AudioDef == null || AudioDef.IsSFX() == false)
			return null;

		// In split-screen every SFX is played as 2D, at the zero emit position below.
		if (GameCoreClient.IsSplitScreen == true)
			Force2D = true;

		Vector3 EmitPosition = _Transform == null || Force2D == true ? Vector3.zero : _Transform.position;
		
		// The cast relies on every definition that passes IsSFX being an SFXAudioDefinition.
		SFXAudioDefinition SFXAudioDef = AudioDef as SFXAudioDefinition;

        SFXEntry Entry;
        m_SFXEntries.TryGetValue(ID, out Entry);

        // A cap of 0 or less means unlimited. The cap is checked only once the entry already holds
        // that many controllers; for example, with a cap of 3 and 3 playing, a false from
        // HandleMaxInstances returns null.
        if (SFXAudioDef.m_MaxInstances > 0 && Entry != null && Entry.m_AudioControllers.Count >= SFXAudioDef.m_MaxInstances)
		{
			if (HandleMaxInstances(Entry, SFXAudioDef, EmitPosition, Force2D) == false)
				return null;
		}

        AudioController NewAC = InstanceAudioController();
        NewAC.InitialiseSFX(AudioDef, EmitPosition, Force2D, Volume, FadeTime, InnerRadius, OuterRadius);

		if (TrackTransform == true)
			NewAC.SetTrackTransform(_Transform);
        
		m_ActiveSFXList.Add(NewAC);
        // Entries are allocated lazily, on the first instance of a definition.
        if (Entry == null)
        {
            Entry = AllocateSFXEntry();
            m_SFXEntries.Add(ID, Entry);
        }

        Entry.m_AudioControllers.Add(NewAC);
        return NewAC;
	}
	
	public AudioController PlayMusic(string Name, float Volume = 1.0f, float FadeTime = 0.5f, bool PauseCurrentMusic = false, bool MatchMusicTime = false)
	{
		int AudioDefID = GameCoreClient.AudioDatabase.GetAudioDefinitionID(Name);
		return PlayMusic(AudioDefID, Volume, FadeTime, PauseCurrentMusic, MatchMusicTime);
	}

	public AudioController PlayMusic(int ID, float Volume = 1.0f, float FadeTime = 0.5f, bool PauseCurrentMusic = false, bool MatchMusicTime = false)
	{
        // Id 0 stops the current music and clears it. The pause stack is left untouched.
        if (ID == 0)
        {
            if (m_CurrentMusic != null)
                m_CurrentMusic.FadeAndDisable(FadeTime);
			
            m_CurrentMusic = null;
            return null;
        }

        AudioDefinition AudioDef = GameCoreClient.AudioDatabase.GetAudioDefinition(ID);
        if (AudioDef == null || AudioDef.IsMusic() == false)
            return null;

        AudioController NewAC = InstanceAudioController();
        NewAC.InitialiseMusic(AudioDef, Vector3.zero, true, Volume, FadeTime);

		float MusicStartTime = 0.0f;

		// Pausing pauses the stack top, or the current music if the stack is empty, and pushes the
		// new track. m_CurrentMusic is unchanged on this path. Otherwise the current track fades
		// out and is replaced.
		if (PauseCurrentMusic == true)
        {
			int StackIdx = m_MusicStack.Count - 1;
			if (StackIdx >= 0)
            {
				// MatchMusicTime copies the position of the outgoing track. For example, an old
				// track at 42.5 s makes the new one start at 42.5 s.
				if (MatchMusicTime == true)
					MusicStartTime = m_MusicStack[StackIdx].MusicTime ();

                m_MusicStack[StackIdx].Pause(FadeTime);
            }			
			else if (m_CurrentMusic != null)
            {
				if (MatchMusicTime == true)
					MusicStartTime = m_CurrentMusic.MusicTime ();

                m_CurrentMusic.Pause(FadeTime);
            }

            m_MusicStack.Add(NewAC);
        }
        else
        {
            if (m_CurrentMusic != null )
			{
				if (MatchMusicTime == true)
					MusicStartTime = m_CurrentMusic.MusicTime ();

                m_CurrentMusic.FadeAndDisable(FadeTime);
			}

            m_CurrentMusic = NewAC;
        }
		
		// The start position stays 0 unless a playback time was matched above.
		NewAC.SetMusicStartTime (MusicStartTime);
		
        return NewAC;
	}
	
	public AudioController PlayAmbience(int ID, float Volume, float FadeTime)
	{
        // The old ambience fades even if the new id is invalid, so an invalid id simply stops
        // ambience.
        if (m_CurrentAmbience != null)
            m_CurrentAmbience.FadeAndDisable(FadeTime);

        m_CurrentAmbience = null;

        AudioDefinition AudioDef = GameCoreClient.AudioDatabase.GetAudioDefinition(ID);
        if (AudioDef == null || AudioDef.IsAmbience() == false)
            return null;

        AudioController NewAC = InstanceAudioController();
        NewAC.InitialiseMusic(AudioDef, Vector3.zero, true, Volume, FadeTime);
        m_CurrentAmbience = NewAC;

		return NewAC;
	}
	
	/// <summary>
	/// Acts only when the stack has tracks; with an empty stack, m_CurrentMusic keeps playing. The
	/// popped track's time is read before it fades, so the track beneath resumes at that position.
	/// Example: with stack [A, B] and B at 30 s, B fades and A resumes at 30 s.
	/// </summary>
	public void StopCurrentMusic (float FadeTime = 0.5f)
	{
        int StackCount = m_MusicStack.Count - 1;
        if (StackCount >= 0)
        {
			float MusicTime = m_MusicStack [StackCount].MusicTime ();
            m_MusicStack[StackCount].FadeAndDisable(FadeTime);
            m_MusicStack.RemoveAt(StackCount);
            UnpauseMusic(FadeTime, MusicTime);
        }
	}

	/// <summary>
	/// Targets the same track UnpauseMusic does: the stack top first, otherwise the current music.
	/// </summary>
	public void PauseMusic(float FadeTime)
	{
        int StackCount = m_MusicStack.Count - 1;
        if (StackCount >= 0)
            m_MusicStack[StackCount].Pause(FadeTime);
        else if (m_CurrentMusic != null)
            m_CurrentMusic.Pause(FadeTime);
	}

	public void UnpauseMusic(float FadeTime, float StartTime = -1.0f)
	{
        int StackCount = m_MusicStack.Count - 1;
        if (StackCount >= 0)
            m_MusicStack[StackCount].Unpause(FadeTime, StartTime);
        else if (m_CurrentMusic != null)
            m_CurrentMusic.Unpause(FadeTime, StartTime);
	}

	public void SetCurrentReverbZone(AudioTrigger _ReverbZone)
	{
		m_CurrentReverbZone = _ReverbZone;
	}
	
	/// <summary>
	/// Fades every active SFX over 0.25 s and turns off and forgets the current reverb zone.
	/// </summary>
	public void StopAllSFX()
	{
		for (int i = 0; i < m_ActiveSFXList.Count; i++)
			m_ActiveSFXList[i].FadeAndDisable(0.25f);

		if (m_CurrentReverbZone != null)
		{
			m_CurrentReverbZone.SetReverbZoneState(false);
			m_CurrentReverbZone = null;
		}
	}

	public void StopAllAudio()
	{
		StopAllSFX();

		for (int i = 0; i < m_MusicStack.Count; ++i)
			m_MusicStack[i].FadeAndDisable(0.25f);
		
		if (m_CurrentMusic != null)
			m_CurrentMusic.FadeAndDisable(0.25f);
		if (m_CurrentAmbience != null)
			m_CurrentAmbience.FadeAndDisable(0.25f);
		
		// References are cleared immediately while the controllers are still fading out.
		m_CurrentMusic = m_CurrentAmbience = null;
		m_MusicStack.Clear();
	}
	#endregion
	
	#region Utility
	/// <summary>
	/// Computes 20·log10(linear), clamped to -80..1 dB. For example, 1 gives 0, 0.1 gives -20, and
	/// 0.0001 gives -80. Zero or negative input maps straight to -80.
	/// </summary>
	private float LinearToDecibel(float Linear)
	{
		float Result;
		if (Linear > 0.0f)
			Result = Mathf.Clamp(20.0f * Mathf.Log10(Linear), -80.0f, 1.0f);
		else
			Result = -80.0f;
		return Result;
	}
	#endregion
}
