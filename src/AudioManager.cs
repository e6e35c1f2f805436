/*
 * Plays music, ambience, spatial sound effects or a reverb zone when something enters this
 * object's trigger, and undoes them on exit. On entry it saves the music, ambience or reverb zone
 * that was current, so exit can restore it when m_RevertToPreviousOnExit is set. Timed music hands
 * a countdown to AudioTriggerUpdater, which calls DurationFinished when time is up; unless
 * m_StopMusicOnExit is set, enter and exit events then only update m_InsideTrigger until the
 * countdown ends. A trigger with no collider fires each time it is enabled instead of on entry.
 */
using UnityEngine;
using System;
using Framework;

public class AudioTrigger : MonoBehaviour
{

    public enum Type
    {
        Music,
        Ambience,
        SFX,
        ReverbZone,
    }

    public Type     m_Type;
    public int      m_AudioDefinition;
    public bool     m_RevertToPreviousOnExit;
    public SplineBase m_AudioSpline;
    public float    m_InnerRadius = 20.0f;
    public float    m_OuterRadius = 50.0f;
    public float    m_FadeTime = 0.5f;
    public float    m_FadeOutTime = 0.5f;
    public float    m_Volume = 1.0f;
    public float    m_SpatialInnerRadius;
    public float    m_SpatialOuterRadius;
    public bool     m_OneShot;
    public float    m_PlayDuration;
    public bool     m_StopMusicOnExit;

    /// <summary>
    /// Music or ambience ID and volume that were current at entry, restored on exit when
    /// m_RevertToPreviousOnExit is set. An ID of 0 means nothing was playing, and the volume then
    /// keeps its earlier value.
    /// </summary>
    private int                         m_PreviousAudioID;
    private float                       m_PreviousVolume;
    /// <summary>
    /// Reverb zone that was registered as current before this one took over; may be null.
    /// </summary>
    private AudioTrigger                m_PreviousReverbZone;
    private AudioController             m_AudioController;
    private AudioReverbZone             m_AudioReverbZone;
    private Collider                    m_Collider;
    private AudioTriggerUpdater         m_Updater;
    /// <summary>
    /// Set by DurationFinished when it has already run exit handling while the player is still
    /// inside, so the later physical exit does not run it a second time.
    /// </summary>
    private bool                        m_IgnoreNextExit;
    /// <summary>
    /// True while timed music counts down; enter and exit then only track m_InsideTrigger.
    /// </summary>
    private bool                        m_IgnoreTrigger;
    private bool                        m_InsideTrigger;
    private void Awake()
    {
        m_Collider       = GetComponent<Collider>();
        m_AudioReverbZone = GetComponent<AudioReverbZone>();

        // The updater exists only for timed triggers. It starts disabled and is enabled by
        // StartDuration, so it does not tick until timed music starts.
        if (m_PlayDuration > 0)
        {
            m_Updater = gameObject.GetComponent<AudioTriggerUpdater>();
            if (m_Updater == null)
            {
                m_Updater = gameObject.AddComponent<AudioTriggerUpdater>();
            }

            m_Updater.enabled = false;
        }
    }

    private void OnEnable()
    {
        // With no collider there is no physical entry, so the trigger fires each time the
        // component is enabled.
        if (m_Collider == null)
        {
            OnTriggerEnter();
        }
    }

    private void OnTriggerEnter()
    {
        // Recorded before the ignore check so DurationFinished knows whether the player is still
        // inside.
        m_InsideTrigger = true;

        if (m_IgnoreTrigger)
        {
            return;
        }

        switch (m_Type)
        {
            case Type.SFX:
            {
                // The returned controller is kept so FadeAudio can fade this instance on exit; a
                // null return skips the spline, spatial and one-shot setup.
                m_AudioController = GameCoreClient.AudioManager.PlaySFX(
                    m_AudioDefinition, transform, false, false, m_Volume, m_FadeTime, m_InnerRadius, m_OuterRadius);

                if (m_AudioController == null)
                {
                    break;
                }

                if (m_AudioSpline != null)
                {
                    m_AudioController.SetAudioSpline(m_AudioSpline);
                }

                m_AudioController.SetSpatial(m_SpatialInnerRadius, m_SpatialOuterRadius);

                // One-shot effects disable the collider so later entries do not replay them;
                // triggers without a collider are unaffected.
                if (m_OneShot && m_Collider != null)
                {
                    m_Collider.enabled = false;
                }

                break;
            }
            case Type.Music:
            {
                AudioController backgroundMusicController = GameCoreClient.AudioManager.CurrentMusic();

                if (backgroundMusicController != null)
                {
                    m_PreviousAudioID = backgroundMusicController.AudioDefinition().m_ID;
                    m_PreviousVolume = backgroundMusicController.MaxVolume();
                }
                else
                {
                    m_PreviousAudioID = 0;
                }

                // Entering while the same music already plays does not restart it. Example:
                // current ID 5 and m_AudioDefinition 5 skip PlayMusic, but 5 is still saved as the
                // previous ID.
                if (m_PreviousAudioID != m_AudioDefinition)
                {
                    GameCoreClient.AudioManager.PlayMusic(m_AudioDefinition, m_Volume, m_FadeTime);
                }

                // For timed music the updater later calls DurationFinished. Unless music stops on
                // exit, further enter and exit events are ignored until then, so leaving early
                // does not cut the timed track.
                if (m_PlayDuration > 0 && m_Updater != null)
                {
                    m_Updater.StartDuration(m_PlayDuration);

                    if (!m_StopMusicOnExit && m_Collider != null)
                    {
                        m_IgnoreTrigger = true;
                    }
                }
                else if (m_OneShot && m_Collider != null)
                {
                    m_Collider.enabled = false;
                }

                break;
            }
            case Type.Ambience:
            {
                AudioController ambience = GameCoreClient.AudioManager.CurrentAmbience();

                if (ambience != null)
                {
                    m_PreviousAudioID = ambience.AudioDefinition().m_ID;
                    m_PreviousVolume = ambience.MaxVolume();
                }
                else
                {
                    m_PreviousAudioID = 0;
                }

                if (m_PreviousAudioID != m_AudioDefinition)
                {
                    GameCoreClient.AudioManager.PlayAmbience(m_AudioDefinition, m_Volume, m_FadeTime);
                }

                if (m_OneShot && m_Collider != null)
                {
                    m_Collider.enabled = false;
                }

                break;
            }
            case Type.ReverbZone:
            {
                // One reverb zone is enabled at a time: the current zone is switched off and
                // remembered before this one is registered and enabled.
                m_PreviousReverbZone = GameCoreClient.AudioManager.CurrentReverbZone();
                if (m_PreviousReverbZone != null)
                {
                    m_PreviousReverbZone.SetReverbZoneState(false);
                }

                GameCoreClient.AudioManager.SetCurrentReverbZone(this);
                SetReverbZoneState(true);

                break;
            }
        }
    }

    private void FadeAudio()
    {
        if (m_AudioController != null)
        {
            m_AudioController.FadeAndDisable(m_FadeTime);
        }
    }
    
    /// <summary>
    /// Clears m_InsideTrigger before the ignore checks; a pending m_IgnoreNextExit swallows exactly
    /// one exit.
    /// </summary>
    private void OnTriggerExit()
    {
        m_InsideTrigger = false;

        if (m_IgnoreTrigger)
        {
            return;
        }

        if (m_IgnoreNextExit)
        {
            m_IgnoreNextExit = false;
            return;
        }

        HandleTriggerExit();
    }

    /// <summary>
    /// Shared by physical exit and DurationFinished. Music exit stops the updater, so a running
    /// countdown cannot call DurationFinished afterwards.
    /// </summary>
    private void HandleTriggerExit()
    {
        switch (m_Type)
        {
            case AudioTrigger.Type.SFX:
                {
                    FadeAudio();
                    break;
                }
            case AudioTrigger.Type.Music:
                {
                    if (m_RevertToPreviousOnExit)
                    {
                        GameCoreClient.AudioManager.PlayMusic(m_PreviousAudioID, m_PreviousVolume, m_FadeOutTime);
                    }

                    if (m_Updater != null)
                    {
                        m_Updater.Stop();
                    }

                    if (m_OneShot && m_Collider != null)
                    {
                        m_Collider.enabled = false;
                    }

                    break;
                }
            case AudioTrigger.Type.Ambience:
                {
                    if (m_RevertToPreviousOnExit)
                    {
                        GameCoreClient.AudioManager.PlayAmbience(m_PreviousAudioID, m_PreviousVolume, m_FadeOutTime);
                    }

                    break;
                }
            case Type.ReverbZone:
                {
                    // Without m_RevertToPreviousOnExit the zone stays enabled and current after
                    // exit until another zone replaces it.
                    if (m_RevertToPreviousOnExit)
                    {
                        SetReverbZoneState(false);

                        GameCoreClient.AudioManager.SetCurrentReverbZone(m_PreviousReverbZone);
                        if (m_PreviousReverbZone != null)
                        {
                            m_PreviousReverbZone.SetReverbZoneState(true);
                        }
                    }

                    break;
                }
        }
    }

    public void SetReverbZoneState(bool State)
    {
        if (m_AudioReverbZone != null)
        {
            m_AudioReverbZone.enabled = State;
        }
    }

    /// <summary>
    /// Called by AudioTriggerUpdater when timed play ends. It runs exit handling, then, if the
    /// player is still inside, marks the coming physical exit to be ignored.
    /// </summary>
    public void DurationFinished()
    {
        m_IgnoreTrigger = false;
        HandleTriggerExit();

        if (m_InsideTrigger)
        {
            m_IgnoreNextExit = true;
        }

        // Re-enables the collider for repeat play unless the trigger is one-shot or stops music on
        // exit.
        if (!m_StopMusicOnExit && !m_OneShot && m_Collider != null)
        {
            m_Collider.enabled = true;
        }

        // When the earlier music is not restored, music definition 0 is requested at zero volume
        // over m_FadeOutTime.
        if (!m_RevertToPreviousOnExit)
        {
            GameCoreClient.AudioManager.PlayMusic(0, 0.0f, m_FadeOutTime, false, false);
        }
    }

    private void OnDrawGizmos()
    {
        // For SFX triggers only: red spheres show the outer (translucent) and inner radii, grey
        // spheres the spatial radii.
        if (m_Type == Type.SFX)
        {
            Gizmos.color = Color.red.WithA(0.5f);
            Gizmos.DrawWireSphere(transform.position, m_OuterRadius);

            Gizmos.color = Color.red.WithA(1.0f);
            Gizmos.DrawWireSphere(transform.position, m_InnerRadius);

            Gizmos.color = Color.grey * 0.75f;
            Gizmos.DrawWireSphere(transform.position, m_SpatialInnerRadius);

            Gizmos.color = Color.grey * 1.25f;
            Gizmos.DrawWireSphere(transform.position, m_SpatialOuterRadius);
        }
    }
}

/// <summary>
/// Countdown helper for the AudioTrigger on the same object; it ticks only while enabled and
/// reports back once per countdown.
/// </summary>
public class AudioTriggerUpdater : MonoBehaviour
{
    private AudioTrigger m_AudioTrigger;
    private Timer m_PlayTimer = new Timer();

    private void Awake()
    {
        m_AudioTrigger = GetComponent<AudioTrigger>();
        // Starting disabled makes IsDurationFinished true before any StartDuration call.
        m_PlayTimer.Disable();
    }

    public void StartDuration(float Duration)
    {
        m_PlayTimer.Start(Duration);
        enabled = true;
    }

    /// <summary>
    /// Used by music exit handling; disabling the component stops Update, so a cancelled countdown
    /// never calls back.
    /// </summary>
    public void Stop()
    {
        m_PlayTimer.Disable();
        enabled = false;
    }

    public bool IsDurationFinished()
    {
        return m_PlayTimer.IsDisabled();
    }

    private void Update()
    {
        if (m_PlayTimer.IsRunning() && m_PlayTimer.IsFinished())
        {
            // The timer is disabled before the callback, so IsDurationFinished already reads true
            // inside DurationFinished and the callback cannot fire twice.
            m_PlayTimer.Disable();
            m_AudioTrigger.DurationFinished();
            enabled = false;
        }
    }
}
