/*
 * Zone-transition trigger. Any collider entering it, or a click on its point of interest, sends
 * the player to mapID at zoneEntryPoint. When showPOI is set, the handler registers as a point of
 * interest on activation and unregisters when disabled.
 */
using UnityEngine;
using Framework;
using System;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// trigger that transitions the player to another zone, optionally shown as a point of interest
public sealed class LevelLoaderItemHandler : ImportantTriggerHandler, IPOI
{
	[Map]
	public int mapID;

	public string zoneEntryPoint;

	[SerializeField]
	private bool showPOI;
	[SerializeField]
	private POI poi = POI.Location;
	[SerializeField, Text]
	private int label;

	private void OnDisable()
	{
		if (showPOI)
		{
			PointsOfInterest.UnRegister(this);
		}
	}

	public override void OnActivate()
	{
		if (showPOI)
		{
			PointsOfInterest.Register(this);
		}

		base.OnActivate();
	}

	/// <summary>
	/// Does not check which collider entered.
	/// </summary>
	public void OnTriggerEnter(Collider collider)
	{
		GameCoreClient.TransitionToZone(mapID, zoneEntryPoint);
	}

	public POI POIType { get { return poi; } }
	public int Label { get { return label; } }
	public bool ShowPOI { get { return showPOI; } }
	/// <summary>
	/// Always reports active, so a registered POI can always be clicked.
	/// </summary>
	public bool IsPOIActive { get { return true; } }

	public bool OnPOIClicked()
	{
		GameCoreClient.TransitionToZone(mapID, zoneEntryPoint);
		return true;
	}
}
