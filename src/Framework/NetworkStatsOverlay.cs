/*
 * Shows a small top-right text label with the active client's connection state and round-trip
 * time. Awake sets the show flag from whether the build is a debug build, and Start builds the
 * canvas and label when that flag holds. Update then rewrites the label every frame from
 * NetworkClientFactory's active client.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Framework
{
	/// <summary>
	/// Network stats overlay - displays real time networking information about active server / clients.
	/// </summary>
	public class NetworkStatsOverlay : MonoSingleton<NetworkStatsOverlay>
	{
		/// <summary>
		/// Static, so the value is shared; Awake overwrites it, so a value assigned before Awake
		/// runs is lost.
		/// </summary>
		public static bool showOverlay = false;

		public NetworkStatsOverlay()
		{
		}

		public void Awake()
		{
			showOverlay = Debug.isDebugBuild;
		}

		public void Start()
		{
			if (showOverlay)
				CreateOverlay();
		}

		public void Update()
		{
			if (!showOverlay)
				return;

			if (MonoSingleton<NetworkClientFactory>.Instance.UnityNetworkingInited)
			{
				NetworkClient unityClient = MonoSingleton<NetworkClientFactory>.Instance.ActiveClient;
				if (unityClient == null || !unityClient.IsConnected)
				{
					overlayOutput.text = "☍: Disconnected";
				}
				else
				{
					byte error;
					// NetworkTransport reports failure through the error byte, with zero meaning
					// success, so the ping figure is shown only then.
					int ping = NetworkTransport.GetCurrentRtt(unityClient.SocketId, unityClient.ConnectionId, out error);
					if (error != (byte)0)
					{
						overlayOutput.text = "☍: Connected: " + unityClient.ConnectedHostname + " Ping: Unknown";
					}
					else
					{
						overlayOutput.text = "☍: Connected: " + unityClient.ConnectedHostname + " Ping: " + ping + "ms";
					}
				}
			}
			else
			{
				overlayOutput.text = "☍: Unity networking disabled";
			}
		}

		public void CreateOverlay()
		{
			overlayRoot = new GameObject("NetworkStatsCanvas");
			overlayRoot.transform.SetParent(gameObject.transform, false);
			
			Canvas canvas = overlayRoot.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			// A high sorting order draws this canvas over screen-space canvases with lower orders.
			canvas.sortingOrder = 10000;
			
			CanvasScaler scaler = overlayRoot.AddComponent<CanvasScaler>();
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
			
			GameObject textObject = new GameObject("Text");
			textObject.transform.SetParent(overlayRoot.transform, false);
			overlayOutput = textObject.AddComponent<Text>();
			overlayOutput.rectTransform.anchoredPosition = new Vector2(-4f, 0f);
			overlayOutput.rectTransform.sizeDelta = new Vector2(200, 26);
        	// Pivot and both anchors at (1,1) pin the 200x26 label to the top-right corner, and
        	// the -4 x offset moves it four pixels in from the right edge.
        	overlayOutput.rectTransform.pivot = overlayOutput.rectTransform.anchorMax = overlayOutput.rectTransform.anchorMin = new Vector2(1, 1);
			overlayOutput.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
			overlayOutput.fontSize = 10;
			overlayOutput.color = Color.white;
			overlayOutput.alignment = TextAnchor.UpperRight;
			overlayOutput.text = string.Empty;
		}

		public void DestroyOverlay()
		{
			// Destroying the root also removes the child label object.
			if (overlayRoot != null)
				GameObject.Destroy(overlayRoot);
		}
		
		private GameObject overlayRoot;
		private Text overlayOutput;
	}
}
