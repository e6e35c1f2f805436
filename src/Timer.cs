/*
 * Timers measure elapsed time from a start stamp and handle a pause by shifting that stamp forward
 * by the paused span on resume. TimerBase holds the state and subscribes to
 * GameEventManager.OnPauseStateChanged while a timer runs, so a global pause pauses every
 * subscribed timer. NUM_PAUSE_LISTENERS counts live subscriptions across all timers. EpochTimer
 * stamps with integer values from DateTimeExt.UnixTime and Timer with Time.time. Start subscribes,
 * Stop and Disable unsubscribe, and infinite or disabled timers report zero elapsed time and never
 * finish.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimerBase
{
    public enum TimerState
    {
        Stopped,
        Running,
        Paused,
        Disabled,
        Infinite
    }

    protected float m_Duration;
    /// <summary>
    /// Set by Pause(true). Such a pause is lifted only by Resume(true), not by a plain Resume or a
    /// global unpause.
    /// </summary>
    protected bool m_PauseIndefinitely;

    protected TimerState m_State;
    public static int NUM_PAUSE_LISTENERS = 0;
    bool m_HasPauseListener;

    public TimerBase() : base()
    {

    }

    public float Duration()
    {
        return m_Duration;
    }

    /// <summary>
    /// A normal pause still counts as running; only an indefinite pause makes this false.
    /// </summary>
    public bool IsRunning()
    {
        return m_State == TimerState.Running || ( m_State == TimerState.Paused && !m_PauseIndefinitely );
    }

    public bool IsPaused()
    {
        return m_State == TimerState.Paused;
    }

    public bool IsStopped()
    {
        return m_State == TimerState.Stopped;
    }

    public bool IsDisabled()
    {
        return m_State == TimerState.Disabled;
    }

    public bool IsInfinite()
    {
        return m_State == TimerState.Infinite;
    }

    /// <summary>
    /// Calls the subclass Pause or Resume without the indefinite flags, so a global unpause leaves
    /// indefinitely paused timers paused.
    /// </summary>
    void OnPauseStateChanged( bool State )
    {
        if( IsInfinite() )
        {
            return;
        }

        if( State )
        {
            Pause();
        }
        else
        {
            Resume();
        }
    }

    public virtual void Pause( bool PauseIndefinitely = false )
    {

    }

    public virtual void Resume( bool IncludeIndefinite = false )
    {

    }

    /// <summary>
    /// The flag keeps each timer subscribed at most once, so repeated Start calls neither add
    /// duplicate listeners nor inflate the count.
    /// </summary>
    protected void AddPauseListener()
    {
        if( m_HasPauseListener )
        {
            return;
        }

        m_HasPauseListener = true;
        NUM_PAUSE_LISTENERS++;
        GameEventManager.OnPauseStateChanged.AddListener( OnPauseStateChanged );
    }

    protected void RemovePauseListener()
    {
        if( !m_HasPauseListener )
        {
            return;
        }

        m_HasPauseListener = false;
        GameEventManager.OnPauseStateChanged.RemoveListener( OnPauseStateChanged );
        NUM_PAUSE_LISTENERS--;
    }

    public void Stop()
    {
        m_State = TimerState.Stopped;
        RemovePauseListener();
    }

    public void Disable()
    {
        m_State = TimerState.Disabled;
        RemovePauseListener();
    }

    public virtual float ElapsedTime( bool AsNormalisedTime = false )
    {
        return 0.0f;
    }

    /// <summary>
    /// Stopped counts as finished, so a newly constructed timer, or one whose Start was rejected,
    /// reports finished.
    /// </summary>
    public bool IsFinished()
    {
        return !IsDisabled() && !IsInfinite() && ( IsStopped() || ElapsedTime( true ) >= 1.0f );
    }
}

public class EpochTimer : TimerBase
{
    public int m_StartTime;
    int m_PauseStartTime;

    public EpochTimer() : base()
    {
        m_State = TimerState.Stopped;
    }

    /// <summary>
    /// Start runs first and then the stamp is overwritten, so the timer behaves as if it began at
    /// StartTime. The stamp is overwritten even when Start stopped the timer.
    /// </summary>
    public void Restart( int StartTime, int Duration, bool InfiniteTime = false )
    {
        Start( Duration, InfiniteTime );
        m_StartTime = StartTime;
    }

    public void Start( int Duration, bool InfiniteTime = false )
    {
        // Unlike Timer.Start, a zero duration also stops here.
        if( Duration <= 0 )
        {
            Stop();
            return;
        }

        m_Duration = Duration;
        m_StartTime = DateTimeExt.UnixTime();

        if( InfiniteTime )
        {
            m_State = TimerState.Infinite;
            RemovePauseListener();
        }
        else
        {
            m_State = TimerState.Running;
            AddPauseListener();
        }
    }

    public override void Pause( bool PauseIndefinitely = false )
    {
        if( IsStopped() || IsDisabled() || IsPaused() )
        {
            return;
        }

        m_PauseStartTime = DateTimeExt.UnixTime();
        m_State = TimerState.Paused;
        m_PauseIndefinitely = PauseIndefinitely;
    }

    public override void Resume(bool IncludeIndefinite = false)
    {
        if( m_State != TimerState.Paused || ( m_PauseIndefinitely && !IncludeIndefinite ) )
        {
            return;
        }

        m_PauseIndefinitely = false;
        // For example, started at 100, paused at 130 and resumed at 200: PauseTime is 30, the
        // start moves to 170, and elapsed time continues from 30.
        int PauseTime = m_PauseStartTime - m_StartTime;
        m_StartTime = DateTimeExt.UnixTime() - PauseTime;
        m_State = TimerState.Running;
    }

    public override float ElapsedTime( bool AsNormalisedTime = false )
    {
        if( IsDisabled() || IsInfinite() )
        {
            return 0.0f;
        }

        if( IsStopped() || m_Duration <= 0f )
        {
            return AsNormalisedTime ? 1.0f : 0.0f;
        }

        // While paused, elapsed time is frozen at the pause stamp.
        int CurrT = m_State == TimerState.Paused ? m_PauseStartTime : DateTimeExt.UnixTime();
        float ElapsedT = CurrT - m_StartTime;
        // Raw elapsed time is capped at the duration, so RemainingTime never drops below zero.
        return AsNormalisedTime ? Mathf.Clamp01( ElapsedT / m_Duration ) : Mathf.Min( ElapsedT, m_Duration );
    }

    public float RemainingTime()
    {
        if( IsDisabled() )
        {
            // A disabled timer reports an effectively endless remaining time, while an infinite
            // one reports its full duration because its elapsed time is zero.
            return float.MaxValue;
        }

        return m_Duration - ElapsedTime();
    }
}

public class Timer : TimerBase
{
    float m_StartTime;
    float m_PauseStartTime;

    public Timer() : base()
    {
        m_State = TimerState.Stopped;
    }

    public void Start( float Duration, bool InfiniteTime = false )
    {
        // A negative duration stops the timer. Zero starts a timer that is finished at once,
        // because ElapsedTime treats a non-positive duration as complete.
        if( Duration < 0 )
        {
            Stop();
            return;
        }

        m_Duration = Duration;
        m_StartTime = Time.time;

        if( InfiniteTime )
        {
            m_State = TimerState.Infinite;
            RemovePauseListener();
        }
        else
        {
            m_State = TimerState.Running;
            AddPauseListener();
        }
    }

    public override void Pause( bool PauseIndefinitely = false )
    {
        if( IsStopped() || IsDisabled() || IsPaused() )
        {
            return;
        }

        m_PauseStartTime = Time.time;
        m_State = TimerState.Paused;
        m_PauseIndefinitely = PauseIndefinitely;
    }

    public override void Resume(bool IncludeIndefinite = false)
    {
        if( m_State != TimerState.Paused || ( m_PauseIndefinitely && !IncludeIndefinite ) )
        {
            return;
        }

        m_PauseIndefinitely = false;
        float PauseTime = m_PauseStartTime - m_StartTime;
        m_StartTime = Time.time - PauseTime;
        m_State = TimerState.Running;
    }

    public override float ElapsedTime( bool AsNormalisedTime = false )
    {
        if( IsDisabled() || IsInfinite() )
        {
            return 0.0f;
        }

        if( IsStopped() || m_Duration <= 0f )
        {
            return AsNormalisedTime ? 1.0f : 0.0f;
        }

        float CurrT = m_State == TimerState.Paused ? m_PauseStartTime : Time.time;
        float ElapsedT = CurrT - m_StartTime;
        // Unlike EpochTimer, raw elapsed time is not capped, so it can exceed the duration and
        // RemainingTime can go negative.
        return AsNormalisedTime ? Mathf.Clamp01( ElapsedT / m_Duration ) : ElapsedT;
    }

    /// <summary>
    /// Positive once the timer has overrun; for example, a 5 s duration checked at 6.5 s elapsed
    /// gives 1.5.
    /// </summary>
    public float OverlapTime()
    {
        return ElapsedTime() - m_Duration;
    }

    public float RemainingTime()
    {
        if( IsDisabled() )
        {
            return float.MaxValue;
        }

        return m_Duration - ElapsedTime();
    }

    /// <summary>
    /// Moving the start stamp later reduces elapsed time, so a positive Amount adds that much
    /// remaining time. With ByPercent, Amount is a fraction of the current remaining time: 0.5 with
    /// 8 s left adds 4 s.
    /// </summary>
    public void ModifyRemainingTime( float Amount, bool ByPercent )
    {
        if( IsDisabled() || IsStopped() )
        {
            return;
        }

        float RemainingT = RemainingTime();
        if( ByPercent )
        {
            Amount = RemainingT * Amount;
        }

        m_StartTime += Amount;
    }

    /// <summary>
    /// Restarts from now with the value as the whole new duration, so normalised progress resets to
    /// zero and a negative value stops the timer.
    /// </summary>
    public void SetRemainingTime( float RemainingTime )
    {
        if( IsDisabled() || IsStopped() || IsInfinite() )
        {
            return;
        }
        Start( RemainingTime );
    }
}
