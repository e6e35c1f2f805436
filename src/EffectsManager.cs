/*
 * Drives camera shake and fog. Shake entries come from a fixed pool and are kept in an active list
 * that Update advances and prunes. For each player, the most influential entry steers a smoothed
 * rotation offset applied to a camera transform. Fog and far-clip values are rebuilt on every
 * Update by blending a stored default with registered fog triggers, weighted by the player's
 * distance to each. Initialise must run before triggers are registered or Update is called,
 * because it creates the trigger list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Framework;



[System.Serializable]
public class EffectsManager
{
    /// <summary>
    /// Fog colour, fog start and end distances and camera far clip, copied field by field so the
    /// default and current sets stay independent.
    /// </summary>
    [Serializable]
    public struct FogAndFarClipValues
    {
        public Color m_FogColour;
        public float m_FogStart;
        public float m_FogEnd;
        public float m_FarClip;

        public FogAndFarClipValues(Color _Color, float Start, float End, float FarClip)
        {
            m_FogColour = _Color;
            m_FogStart = Start;
            m_FogEnd = End;
            m_FarClip = FarClip;
        }

        public void SetFrom(FogAndFarClipValues From)
        {
            m_FogColour = From.m_FogColour;
            m_FogStart = From.m_FogStart;
            m_FogEnd = From.m_FogEnd;
            m_FarClip = From.m_FarClip;
        }
    }



    /// <summary>
    /// Entries in m_ActiveCameraShakes come from this pool, so removing one from the list must be
    /// paired with FreeCameraShake.
    /// </summary>
    private ObjectPool<CameraShakeEntry> m_CameraShakePool = new ObjectPool<CameraShakeEntry>(16);

    public List<CameraShakeEntry> m_ActiveCameraShakes = new List<CameraShakeEntry>(16);

    /// <summary>
    /// Smoothed Euler offset per player index, read and written by ApplyCameraShake; there are two
    /// slots, for player indices 0 and 1.
    /// </summary>
    public Vector3[] m_LastShakeRotation = new Vector3[2];

    public EffectsManager.FogAndFarClipValues m_DefaultFogAndFarClipValues;
    public EffectsManager.FogAndFarClipValues m_CurrentFogAndFarClipValues;

    public List<FogTrigger> m_FogTriggers;

    public ObjectPool<CameraShakeEntry> CameraShakePool()
    {
        return m_CameraShakePool;
    }

    public CameraShakeEntry AllocateCameraShake()
    {
        return m_CameraShakePool.Allocate();
    }

    public void FreeCameraShake(CameraShakeEntry _CameraShake)
    {
        m_CameraShakePool.Free(_CameraShake);
    }

    /// <summary>
    /// Every active entry goes back to the pool before the list is cleared, so none is lost from
    /// the pool.
    /// </summary>
    public void CancelCameraShakes()
    {
        int Count = m_ActiveCameraShakes.Count;
        for (int i = 0; i < Count; ++i)
        {
            FreeCameraShake(m_ActiveCameraShakes[i]);
        }
        m_ActiveCameraShakes.Clear();
    }

    public void UpdateCameraShake()
    {
        int Count = m_ActiveCameraShakes.Count;
        // Walking backwards means RemoveAt never shifts an unvisited entry into the current index,
        // so no entry is skipped.
        for (int i = Count - 1; i >= 0; --i)
        {
            if (m_ActiveCameraShakes[i].Update())
            {
                FreeCameraShake(m_ActiveCameraShakes[i]);
                m_ActiveCameraShakes.RemoveAt(i);
            }
        }
    }

    public CameraShakeEntry GetMostInfluentCameraShake(Vector3 Position, int PlayerIndex)
    {
        CameraShakeEntry _Best = null;
        // Because the best starts at zero, only positive influences qualify: entries for other
        // players (-1) and fully faded ones are never chosen, and ties keep the earlier entry.
        float BestInfluence = 0.0f;
        int Count = m_ActiveCameraShakes.Count;
        for (int i = 0; i < Count; ++i)
        {
            // CalcInfluence also stores this value in the entry's m_Influence, which
            // ApplyCameraShake reads for the chosen entry.
            float ThisInfluence = m_ActiveCameraShakes[i].CalcInfluence(Position, PlayerIndex);
            if (ThisInfluence > BestInfluence)
            {
                BestInfluence = ThisInfluence;
                _Best = m_ActiveCameraShakes[i];
            }
        }
        return _Best;
    }

    public void ApplyCameraShake(Transform CameraTransform, int PlayerIndex)
    {
        CameraShakeEntry _Entry = GetMostInfluentCameraShake(CameraTransform.position, PlayerIndex);

        // With no shake, the offset eases back toward zero; otherwise it eases toward the entry's
        // wandering point scaled by its influence, at a rate set by the entry's ferocity.
        if (_Entry == null)
        {
            m_LastShakeRotation[PlayerIndex] = Vector3.Lerp(m_LastShakeRotation[PlayerIndex], Vector3.zero, FloatExt.FrameCompensatedInterpRate(30.0f));
        }
        else
        {
            m_LastShakeRotation[PlayerIndex] = Vector3.Lerp(m_LastShakeRotation[PlayerIndex], _Entry.m_CurrentPosition * _Entry.m_Influence,
                FloatExt.FrameCompensatedInterpRate(_Entry.m_Ferocity));
        }

        // Offsets with a squared length of 0.01 or less (up to 0.1 degrees) are skipped.
        // Multiplying on the right turns the camera about its own local axes, on top of the
        // rotation it already has.
        if (m_LastShakeRotation[PlayerIndex].sqrMagnitude > 0.01f)
        {
            Quaternion AddRotation = Quaternion.Euler(m_LastShakeRotation[PlayerIndex]);
            CameraTransform.rotation = CameraTransform.rotation * AddRotation;
        }
    }

    public void Add2DCameraShake(float Ferocity, float Intensity, float Duration, float FadeInTime, float FadeOutTime, int PlayerIndex)
    {
        CameraShakeEntry _Entry = AllocateCameraShake();
        // The timer first measures the fade-in; CameraShakeEntry.Update later restarts it for the
        // hold and the fade-out.
        _Entry.m_Timer.Start(FadeInTime, false);
        _Entry.m_Flags = CameraShakeEntry.Flags.Is2D | CameraShakeEntry.Flags.IsFadingIn;
        // The point starts at the centre and the fade at 0, so the shake has no effect until the
        // fade-in progresses.
        _Entry.m_CurrentPosition = Vector3.zero;
        _Entry.m_Destination = RandomNumber.InsideUnitSphere(RandomNumber.Section.Generic);
        _Entry.m_Fade = 0.0f;
        _Entry.m_Ferocity = Ferocity;
        _Entry.m_Duration = Duration;
        _Entry.m_Intensity = Intensity;
        _Entry.m_FadeOutTime = FadeOutTime;
        _Entry.m_PlayerIndex = PlayerIndex;

        m_ActiveCameraShakes.Add(_Entry);
    }

    public void Add3DCameraShake(Vector3 Origin, float InnerRadius, float OuterRadius, float Ferocity,
        float Intensity, float Duration, float FadeInTime, float FadeOutTime)
    {
        CameraShakeEntry _Entry = AllocateCameraShake();
        _Entry.m_Origin = Origin;
        _Entry.m_InnerRadius = InnerRadius;
        _Entry.m_OuterRadius = OuterRadius;
        _Entry.m_Timer.Start(FadeInTime, false);
        _Entry.m_Flags = CameraShakeEntry.Flags.IsFadingIn;
        _Entry.m_CurrentPosition = Vector3.zero;
        _Entry.m_Destination = RandomNumber.InsideUnitSphere(RandomNumber.Section.Generic);
        _Entry.m_Fade = 0.0f;
        _Entry.m_Ferocity = Ferocity;
        _Entry.m_Duration = Duration;
        _Entry.m_Intensity = Intensity;
        _Entry.m_FadeOutTime = FadeOutTime;
        // 3D shakes affect every player, and their strength comes from the camera's distance to
        // Origin.
        _Entry.m_PlayerIndex = -1;

        m_ActiveCameraShakes.Add(_Entry);
    }

    public void _AddCameraShake(Vector3 Origin, CameraShakeSetup _CameraShake, int PlayerIndex)
    {
        // A null setup adds nothing.
        if (_CameraShake == null)
        {
            return;
        }

        // PlayerIndex is only passed on for 2D shakes; 3D shakes ignore it.
        if (_CameraShake.m_Is2D)
        {
            Add2DCameraShake(_CameraShake.m_Ferocity, _CameraShake.m_Intensity, _CameraShake.m_Duration,
                _CameraShake.m_FadeInTime, _CameraShake.m_FadeOutTime, PlayerIndex);
        }
        else
        {
            Add3DCameraShake(Origin, _CameraShake.m_InnerRadius, _CameraShake.m_OuterRadius, _CameraShake.m_Ferocity, _CameraShake.m_Intensity, _CameraShake.m_Duration,
                _CameraShake.m_FadeInTime, _CameraShake.m_FadeOutTime);
        }
    }

    public void AddCameraShake(Vector3 Origin, string ID, int PlayerIndex)
    {
        // Both overloads look up the setup by ID in the projectile database and share
        // _AddCameraShake.
        _AddCameraShake(Origin, GameCoreClient.ProjectileDatabase.GetCameraShake(ID), PlayerIndex);
    }

    public void AddCameraShake(Vector3 Origin, int ID, int PlayerIndex = -1)
    {
        _AddCameraShake(Origin, GameCoreClient.ProjectileDatabase.GetCameraShake(ID), PlayerIndex);
    }


    //fog stuff-----------------------------------------

    public void Initialise()
    {
        // A repeated call replaces the list, dropping any triggers registered before it.
        m_FogTriggers = new List<FogTrigger>(32);

        // Current and default start identical, so Update yields these values until
        // SetDefaultFogAndFarClip or a trigger changes them.
        m_CurrentFogAndFarClipValues = new FogAndFarClipValues(new Color(0.37f, 0.69f, 0.96f, 1.0f), 5.0f, 59.0f, 60.0f);
        m_DefaultFogAndFarClipValues = new FogAndFarClipValues(new Color(0.37f, 0.69f, 0.96f, 1.0f), 5.0f, 59.0f, 60.0f);
    }

    public void RegisterFogTrigger(FogTrigger _FogTrigger)
    {
        // A duplicate is logged and ignored, so the same trigger is never weighted twice in
        // Update.
        if(m_FogTriggers.Contains(_FogTrigger))
        {
            Debug.LogError("Re-registering fog trigger " + _FogTrigger);
            return;
        }
        m_FogTriggers.Add(_FogTrigger);
    }

    public void DeregisterFogTrigger(FogTrigger _FogTrigger)
    {
        m_FogTriggers.Remove(_FogTrigger);
    }

    public void SetDefaultFogAndFarClip(FogTrigger _FogTrigger)
    {
        // The trigger's far clip is used only when there is no main camera; the fog values are
        // captured from the current RenderSettings.
        if (Camera.main != null)
        {
            m_DefaultFogAndFarClipValues.m_FarClip = Camera.main.farClipPlane;
        }
        else
        {
            m_DefaultFogAndFarClipValues.m_FarClip = _FogTrigger.m_FarClip;
        }

        m_DefaultFogAndFarClipValues.m_FogColour = RenderSettings.fogColor;
        m_DefaultFogAndFarClipValues.m_FogStart = RenderSettings.fogStartDistance;
        m_DefaultFogAndFarClipValues.m_FogEnd = RenderSettings.fogEndDistance;

        m_CurrentFogAndFarClipValues.SetFrom(m_DefaultFogAndFarClipValues);


        RenderSettings.fog = true;
    }

    public void SetFogAndFarClipFromCurrentValues(Camera _Camera)
    {
        _Camera.farClipPlane = m_CurrentFogAndFarClipValues.m_FarClip;

        RenderSettings.fogColor = m_CurrentFogAndFarClipValues.m_FogColour;
        RenderSettings.fogStartDistance = m_CurrentFogAndFarClipValues.m_FogStart;
        RenderSettings.fogEndDistance = m_CurrentFogAndFarClipValues.m_FogEnd;

        // Clearing to the fog colour makes whatever lies past the far clip match the fog.
        _Camera.backgroundColor = m_CurrentFogAndFarClipValues.m_FogColour;
    }

    public void Update()
    {
        // Shakes advance only while this Update is called.
        UpdateCameraShake();

        // Resetting to the defaults every frame means that no triggers, no player, or no trigger
        // in range all leave the defaults in place.
        m_CurrentFogAndFarClipValues.SetFrom(m_DefaultFogAndFarClipValues);

        int Count = m_FogTriggers.Count;

        if (Count == 0)
        {
            return;
        }

        PlayerBase _Player = PlayerBase.Player;

        if (_Player == null)
        {
            return;
        }

        Vector3 CharacterPosition = _Player.transform.position;

        float MaxInfluence = 0.0f;
        float TotalInfluence = 0.0f;

        for (int i = 0; i < Count; ++i)
        {
            FogTrigger _Trigger = m_FogTriggers[i];
            float ThisInfluence = MathUtil.CalculateInnerOuterRadiusInfluence(CharacterPosition,
                _Trigger.transform.position, _Trigger.m_InnerRadius, _Trigger.m_OuterRadius);

            if (ThisInfluence > 0.0f)
            {
                MaxInfluence = Mathf.Max(MaxInfluence, ThisInfluence);
                TotalInfluence += ThisInfluence;
            }
            // The value is stored on the trigger so the second pass can reuse it; non-positive
            // values exclude the trigger there.
            _Trigger.Influence = ThisInfluence;
        }

        float FogR = 0.0f;
        float FogG = 0.0f;
        float FogB = 0.0f;

        float FogStart = 0.0f;
        float FogEnd = 0.0f;
        float FarClip = 0.0f;

        for (int i = 0; i < Count; ++i)
        {
            FogTrigger _Trigger = m_FogTriggers[i];

            // Only positive influences were added to TotalInfluence, so the total here is never
            // zero, and the weights Influence/TotalInfluence sum to 1, forming a weighted average.
            // Example: influences 0.5 and 0.25 give a total of 0.75 and weights of 2/3 and 1/3.
            if (_Trigger.Influence > 0.0f)
            {
                FogR += (_Trigger.m_Colour.r * (_Trigger.Influence / TotalInfluence));
                FogG += (_Trigger.m_Colour.g * (_Trigger.Influence / TotalInfluence));
                FogB += (_Trigger.m_Colour.b * (_Trigger.Influence / TotalInfluence));

                FogStart += (_Trigger.m_Start * (_Trigger.Influence / TotalInfluence));
                FogEnd += (_Trigger.m_End * (_Trigger.Influence / TotalInfluence));

                FarClip += (_Trigger.m_FarClip * (_Trigger.Influence / TotalInfluence));
            }
        }

        FogR = Mathf.Clamp01(FogR);
        FogG = Mathf.Clamp01(FogG);
        FogB = Mathf.Clamp01(FogB);

        // MaxInfluence blends the weighted average with the defaults. Continuing the example with
        // far clips 100 and 40: the average is 80, MaxInfluence is 0.5 and a default of 60 gives
        // 80*0.5 + 60*0.5 = 70. With no positive influence, MaxInfluence is 0 and the defaults
        // stand.
        float InverseMaxInfluence = 1.0f - MaxInfluence;

        m_CurrentFogAndFarClipValues.m_FarClip = FarClip * MaxInfluence + m_DefaultFogAndFarClipValues.m_FarClip * InverseMaxInfluence;

        // Alpha is not blended; it keeps the default alpha copied at the start of Update.
        m_CurrentFogAndFarClipValues.m_FogColour.r = FogR * MaxInfluence + m_DefaultFogAndFarClipValues.m_FogColour.r * InverseMaxInfluence;
        m_CurrentFogAndFarClipValues.m_FogColour.g = FogG * MaxInfluence + m_DefaultFogAndFarClipValues.m_FogColour.g * InverseMaxInfluence;
        m_CurrentFogAndFarClipValues.m_FogColour.b = FogB * MaxInfluence + m_DefaultFogAndFarClipValues.m_FogColour.b * InverseMaxInfluence;

        m_CurrentFogAndFarClipValues.m_FogStart = FogStart * MaxInfluence + m_DefaultFogAndFarClipValues.m_FogStart * InverseMaxInfluence;
        m_CurrentFogAndFarClipValues.m_FogEnd = FogEnd * MaxInfluence + m_DefaultFogAndFarClipValues.m_FogEnd * InverseMaxInfluence;
    }
}
