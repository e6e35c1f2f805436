/*
 * Animates a three-wheel slot machine. Each public spin method proceeds only if no wheel reports
 * busy, writes three target icons into the shared m_fruits array and starts a coroutine. The
 * coroutine spins the wheels one after another with a fixed delay between them. The coroutines
 * differ only in the direction argument, spin time and minimum spin value passed to SpinWheel.
 * m_wheels needs at least three entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class Bandit : MonoBehaviour
{
    public BanditWheelMesh[] m_wheels;
	/// <summary>
	/// Filled by the spin methods and passed by reference to the coroutine, which reads each entry
	/// only when it starts that wheel.
	/// </summary>
	private BanditWheelMesh.BanditIcons[] m_fruits = new BanditWheelMesh.BanditIcons[]{BanditWheelMesh.BanditIcons.Apple,BanditWheelMesh.BanditIcons.Apple,BanditWheelMesh.BanditIcons.Apple};

	private IEnumerator NormalSpin(BanditWheelMesh.BanditIcons[] fruits, float delaytime)
	{
		Debug.LogFormat ("Spinning to: {0} {1} {2})", fruits [0], fruits[1], fruits[2]);
		int minspinval = 40;
		float desiredspintime = 3.5f;
		// The second SpinWheel argument is -1 for all three wheels here, 1 for all in
		// BackwardSpin, and alternates in MixedDirectionSpin.
		m_wheels [0].SpinWheel(fruits[0], -1, desiredspintime, minspinval);
		yield return new WaitForSeconds (delaytime);
		m_wheels [1].SpinWheel(fruits[1], -1, desiredspintime, minspinval);
		yield return new WaitForSeconds (delaytime);
		m_wheels [2].SpinWheel(fruits[2], -1, desiredspintime, minspinval);
	}

	private IEnumerator BackwardSpin(BanditWheelMesh.BanditIcons[] fruits, float delaytime)
	{
		Debug.LogFormat ("Spinning to: {0} {1} {2})", fruits [0], fruits[1], fruits[2]);
		int minspinval = 40;
		float desiredspintime = 3.5f;
		m_wheels [0].SpinWheel(fruits[0],1, desiredspintime, minspinval);
		yield return new WaitForSeconds (delaytime);
		m_wheels [1].SpinWheel(fruits[1],1, desiredspintime, minspinval);
		yield return new WaitForSeconds (delaytime);
		m_wheels [2].SpinWheel(fruits[2],1, desiredspintime, minspinval);
	}

	private IEnumerator MixedDirectionSpin(BanditWheelMesh.BanditIcons[] fruits, float delaytime)
	{
		Debug.LogFormat ("Spinning to: {0} {1} {2})", fruits [0], fruits[1], fruits[2]);
		// A shorter spin than the other two coroutines: time 2 instead of 3.5 and minimum 24
		// instead of 40, with direction arguments -1, 1, -1.
		int minspinval = 24;
		float desiredspintime = 2; 
		m_wheels [0].SpinWheel(fruits[0],-1, desiredspintime, minspinval);
		yield return new WaitForSeconds (delaytime);
		m_wheels [1].SpinWheel(fruits[1],1, desiredspintime, minspinval);
		yield return new WaitForSeconds (delaytime);
		m_wheels [2].SpinWheel(fruits[2],-1, desiredspintime, minspinval);
	}

	public void RandomSpin()
	{
		if(!m_wheels[0].busy && !m_wheels[1].busy && !m_wheels[2].busy)
		{
			// The int overload of Random.Range excludes its upper bound, so each wheel
			// independently gets an enum value from 0 to 7.
			m_fruits[0] = (BanditWheelMesh.BanditIcons)UnityEngine.Random.Range(0,8);
			m_fruits[1] = (BanditWheelMesh.BanditIcons)UnityEngine.Random.Range(0,8);
			m_fruits[2] = (BanditWheelMesh.BanditIcons)UnityEngine.Random.Range(0,8);
			StartCoroutine(NormalSpin(m_fruits,0.11f));
		}
	}
	
	public void WinSpin()
	{
		if(!m_wheels[0].busy && !m_wheels[1].busy && !m_wheels[2].busy)
		{
			// One random icon is assigned to all three wheels, so they land matching.
			m_fruits[0] = m_fruits[1] = m_fruits[2] = (BanditWheelMesh.BanditIcons)UnityEngine.Random.Range(0,8);
			StartCoroutine(MixedDirectionSpin(m_fruits, 0.2f) );
		}
	}
	
	public void JackpotSpin()
	{
		if(!m_wheels[0].busy && !m_wheels[1].busy && !m_wheels[2].busy)
		{
			// All three wheels target the same fixed enum value.
			m_fruits[0] = m_fruits[1] = m_fruits[2] = (BanditWheelMesh.BanditIcons)5;
			StartCoroutine(BackwardSpin(m_fruits,0.11f));
		}
	}
}
