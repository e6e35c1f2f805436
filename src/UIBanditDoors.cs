/*
 * Animates the door fill of a UIBanditWheel between three stored positions and reports the
 * position it settles at as a DoorState. A call such as OpenDoors starts a smoothstepped move from
 * the current position to a target over half a second. Update advances the move each frame and
 * pushes the value to the wheel. On arrival it runs the caller's callback once.
 */
using UnityEngine;
using System;

public class UIBanditDoors : MonoBehaviour
{

    public UIBanditWheel m_Wheel;

    /// <summary>
    /// Indexed by DoorState, so Closed is 1, Open is 0 and HalfOpen is 0.916; Busy has no entry.
    /// </summary>
    public float[] m_doorpositions = new float[] {1f, 0f, 0.916f };

    public enum DoorState
    {
        Closed=0,
        Open,
        HalfOpen,
        Busy
      
    }

    public DoorState m_doorstate;
    float doorpos;
    float doorstart;
    float doortarget;

    float curtime;
    float animtime;
    bool busy;
    public int startseg1;
    public int startseg2=7 ;


    Action m_DoorAnimationCallback;

    public void OnEnable()
    {
        busy = false;
        doorpos = 1f;
        doorstart = 1f;
        doortarget = 0f;
        curtime = 0; 
        animtime = 0; 
        m_doorstate = DoorState.Closed;
        UpdateDoorPosition();
    }

    public void Update()
    {
        if (busy)
        {
            // Curve time is taken before this frame's delta is added, so the first frame draws the
            // start position.
            float t = curtime * (1/animtime);

            t = Mathf.SmoothStep(0f, 1f, t);


            doorpos = Mathf.Lerp(doorstart, doortarget, t);

            curtime += Time.deltaTime;

            if ( curtime >= animtime)
            {
                doorpos = doortarget;
                curtime = animtime;
                busy = false;

                if (m_DoorAnimationCallback != null)
                {
                    // Cleared before the call so it runs once; a callback that starts a new
                    // animation keeps its new callback.
                    Action callback = m_DoorAnimationCallback;
                    m_DoorAnimationCallback = null;
                    callback();
                }

                // Exact float matching works because the final position is a value copied from
                // m_doorpositions; a target that is not in the array leaves the state as Busy.
                for(int i=0;i<m_doorpositions.Length; ++i)
                {
                    if( doorpos == m_doorpositions[i] )
                    {
                        m_doorstate = (DoorState)i;
                        break;
                    }
                }

            }
            UpdateDoorPosition();
        }

    }

    public void CloseDoors( Action callback)
    {
        DoAnimation(m_doorpositions[(int)DoorState.Closed], 0.5f, callback);
    }
    public void OpenDoors( Action callback)
    {
        // Opening and half-closing set the wheel's fill start segment before the move begins.
        m_Wheel.fillstartseg = startseg1;
        DoAnimation(m_doorpositions[(int)DoorState.Open], 0.5f, callback);
    }

    public void HalfCloseDoors( Action callback)
    {

        m_Wheel.fillstartseg = startseg2;
        DoAnimation(m_doorpositions[(int)DoorState.HalfOpen], 0.5f, callback);
    }
    public void DoAnimation(float target, float time, Action callback)
    {
        m_DoorAnimationCallback = callback;

        animtime = time;
        curtime = 0;
        // Starting from the current position lets a new animation take over partway through a move
        // without a jump.
        doorstart = doorpos;
        doortarget = target;
        busy = true;
        m_doorstate = DoorState.Busy;

    }

    public void UpdateDoorPosition()
    {
        m_Wheel.fillval = doorpos;
        m_Wheel.FillWheel();
    }
}
