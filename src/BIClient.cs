/*
 * Sends telemetry from the client: a smoothed frame rate every 5 seconds, the player's position
 * and joystick flag every 2 seconds, and a UIClick RPC with the selected object's name whenever a
 * touch starts on one. Both coroutines wait until the entity is connected. Instance is only set
 * while the component is enabled.
 */
using Framework;
using System.Collections;
using UnityEngine;

public sealed class BIClient : BI
{
    public static BIClient Instance { get; private set; }

	void OnEnable ()
	{
		Instance = this;
		StartCoroutine(FPS());
		StartCoroutine(PlayerPos());
	}

	void OnDisable()
	{
		StopAllCoroutines();
		Instance = null;
	}

	private int fps;
	private float deltaTime;
	private readonly WaitForSeconds fpsTxRate = new WaitForSeconds(5);
	private readonly WaitForSeconds playerPosTxRate = new WaitForSeconds(2);

	void Update()
	{
		// Moving average with weight 0.1: an average of 0.016 and a frame of 0.026 gives 0.017,
		// which is 58 fps after the int cast truncates.
		deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
		fps = (int)(1 / deltaTime);

		if (NetworkEntity.IsConnected && GameCoreClient.InputHub.GetTouchDown(false) && !GameCoreClient.InputHub.SelectedGameObjectName.IsNullOrEmpty())
		{
			NetworkRPC("UIClick", GameCoreClient.InputHub.SelectedGameObjectName);
		}
	}

	private IEnumerator FPS()
	{
		while(!NetworkEntity.IsConnected)
		{
			yield return null;
		}
		while(true)
		{
			NetworkRPC("FPS", fps);
			yield return fpsTxRate;
		}
	}

	private IEnumerator PlayerPos()
	{
		while (!NetworkEntity.IsConnected)
		{
			yield return null;
		}
		while (true)
		{
			var player = PlayerBase.Player;
			if(player != null)
			{
				var p = player.transform.position;
				NetworkRPC("MovementType", p.x, p.y, p.z, InputHub.IsJoystickEnabled ? 1 : 0);
			}
			yield return playerPosTxRate;
		}
	}
}
