/*
 * Runs one pooled camera shake: a point wanders inside the unit sphere toward random destinations
 * while a fade value ramps in, holds and ramps out under a single reused timer. Update advances
 * the point and the phase and returns true once fade-out ends, and CalcInfluence scales the shake
 * by distance, intensity and fade for one player.
 */
using System;
using UnityEngine;

public class CameraShakeEntry : Framework.IObjectPoolItem
{
	public enum Flags
	{
		Is2D = 1 << 0,

		IsFadingIn = 1 << 1,
		IsFadingOut = 1 << 2,
	}

	public Vector3 m_Origin;
	public float m_InnerRadius;
	public float m_OuterRadius;
	public float m_Ferocity;
	public float m_Intensity;
	
	public float m_Fade;
	public float m_Duration;
	public float m_FadeOutTime;

	public float m_Influence;

	public Vector3 m_Destination;

	public Vector3 m_CurrentPosition;

	public Flags m_Flags;

	public Timer m_Timer;
	public int m_PlayerIndex;

	public CameraShakeEntry()
	{
		m_Timer = new Timer();
		m_Flags = 0;
	}

	private bool IsFadingIn()
	{
		return (m_Flags & Flags.IsFadingIn) != 0;
	}

	private bool IsFadingOut()
	{
		return (m_Flags & Flags.IsFadingOut) != 0;
	}

	private bool Is2D()
	{
		return (m_Flags & Flags.Is2D) != 0;
	}

	private bool IsFading()
	{
		return (m_Flags & (Flags.IsFadingIn | Flags.IsFadingOut)) != 0;
	}

	/// <summary>
	/// Phases run fade-in (timer holds the fade-in time), then hold (timer restarted with
	/// m_Duration), then fade-out (timer holds m_FadeOutTime); true is returned only when the
	/// fade-out timer has finished.
	/// </summary>
	public bool Update()
	{
		if (IsFadingOut())
		{
			if (m_Timer.IsFinished())
			{
				return true;
			}
			m_Fade = 1.0f - m_Timer.ElapsedTime(true);
		}
		Vector3 CurrentDiff = m_Destination - m_CurrentPosition;
		float DistSqA = CurrentDiff.sqrMagnitude;

		m_CurrentPosition += CurrentDiff.normalized * m_Ferocity * Time.deltaTime;
		CurrentDiff = m_Destination - m_CurrentPosition;

		float DistSqB = CurrentDiff.sqrMagnitude;
		// A larger distance after the step means the point passed its destination, so it snaps
		// there and picks a new random target.
		if(DistSqB > DistSqA)
		{
			m_CurrentPosition = m_Destination;
			m_Destination = RandomNumber.InsideUnitSphere(RandomNumber.Section.Generic);
		}

		if (IsFadingIn())
		{
			if (m_Timer.IsFinished())
			{
				m_Fade = 1.0f;
				m_Flags &= ~Flags.IsFadingIn;
				m_Timer.Start(m_Duration, false);
			}
			else
			{
				m_Fade = m_Timer.ElapsedTime(true);
			}
		}
		else if (!IsFading())
		{
			if (m_Timer.IsFinished())
			{
				m_Timer.Start(m_FadeOutTime, false);
				m_Flags |= Flags.IsFadingOut;
			}
		}
		return false;
	}

	public float CalcInfluence(Vector3 Position, int PlayerIndex)
	{
		// -1 marks an entry for another player, which callers comparing against zero skip; an
		// m_PlayerIndex of -1 matches every player.
		m_Influence = -1.0f;

		if (m_PlayerIndex == -1 || PlayerIndex == m_PlayerIndex)
		{
			if (!Is2D())
			{
				m_Influence = Framework.MathUtil.CalculateInnerOuterRadiusInfluence(Position, m_Origin, m_InnerRadius, m_OuterRadius);
			}
			else
			{
				m_Influence = 1.0f;
			}
			m_Influence = m_Intensity * m_Fade * m_Influence;
		}
		return m_Influence;
	}

	public void PoolReset()
	{
		
	}
}
