/*
 * Shows a countdown overlay while a toy is reported disconnected, keeping the game paused during
 * that time. When the disconnect goes on too long it hands off to a callback. Each Update polls
 * toyIsDisconnected, and expiryTime being NaN marks that no disconnect is in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIDisconnect : MonoBehaviour
{
	/// <summary>
	/// Points to the most recently awoken instance; OnDestroy clears it only if it still points to
	/// this one.
	/// </summary>
	public static UIDisconnect instance;
	public GameObject			m_DisconnectCanvas = null;
	public Text					m_CountdownText = null;
	public Func<bool>			toyIsDisconnected = null;
	public Action				onDisconnectedTooLong = null;
	/// <summary>
	/// Seconds of real time allowed before onDisconnectedTooLong fires.
	/// </summary>
	const float					timeLimit = 30f;
	float						expiryTime = float.NaN;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if( object.ReferenceEquals(instance, this) )
			instance = null;
        if ((m_DisconnectCanvas != null) && (m_DisconnectCanvas.activeInHierarchy))
        {
            m_DisconnectCanvas.SetActive(false);
        }
	}
	void Update()
	{
		if( toyIsDisconnected != null && toyIsDisconnected() == true )
		{
			// Runs on the first disconnected frame only: adds a pause reason and starts a
			// real-time deadline, which is not affected by time scale.
			if( float.IsNaN(expiryTime) )
			{
				MonoSingleton<GamePauser>.Instance.AddReasonToPause( gameObject );
				expiryTime = Time.realtimeSinceStartup + timeLimit;
				m_DisconnectCanvas.SetActive(true);
			}

			if( m_DisconnectCanvas.activeSelf == true )
			{
				float remaining = expiryTime - Time.realtimeSinceStartup;
				if (remaining <= 0.0f)
				{
					remaining = 0.0f;
				}

				// Whole seconds left, truncated, e.g. 12.7 shows "12".
				m_CountdownText.text = string.Format("{0:00}", (int)remaining);

				// Keeps firing every frame once the deadline has passed, until the toy reconnects.
				if (0f >= remaining && onDisconnectedTooLong != null)
				{
					onDisconnectedTooLong();
				}
			}
		}
		else 
		{
			// After reconnecting, removes the pause reason once and resets the deadline, so a
			// later disconnect starts a fresh 30 seconds.
			if( !float.IsNaN(expiryTime) )
			{
				MonoSingleton<GamePauser>.Instance.RemoveReasonToPause( gameObject );
				expiryTime = float.NaN;
			}

            if (m_DisconnectCanvas.activeInHierarchy)
            {
                m_DisconnectCanvas.SetActive(false);
            }
		}
	}
}
