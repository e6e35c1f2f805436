/*
 * Holds a ripple effect handler, the transform it belongs under, and a splash timer that starts at
 * zero.
 */
using UnityEngine;
using Framework;

public class SplashPoint
{
	public VFXHandler m_RippleVFX;
	public Transform m_RippleVFXParent;
	public float m_SplashTimer;
	public SplashPoint(VFXHandler _VFXHandler, Transform Parent)
	{
		m_RippleVFX = _VFXHandler;
		m_RippleVFXParent = Parent;
		m_SplashTimer = 0;
	}
}
