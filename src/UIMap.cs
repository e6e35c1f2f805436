/*
 * Shows the minimap for one map at a time, starting at the player's current map. Four link arrows
 * move to neighbouring maps and can only be clicked once the target map has been visited. On the
 * player's own map, markers for dungeons, locations, quests and the player are placed under the
 * map image; on any other map a travel button fades to black and transitions there. A static
 * reference to the enabled instance lets marker buttons close the menu.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class UIMap : MonoBehaviour
{
    /// <summary>
    /// Set only when the shown map differs from the player's map, so it holds the last such map;
    /// _PostFade reads it after the fade.
    /// </summary>
    private int TravelHereMapID;

    public UISoftMaskSprite m_MapImage;
    public Text m_MapNameText;
    public Button[] m_Arrows;

	public GameObject		m_Compass;      
	public Button       m_TravelButton;
    
	private Vector2 m_MapBottomLeft = new Vector2(0f, 0f);
    private Vector2 m_MapTopRight = new Vector2(512f, 512f);    
    
	/// <summary>
	/// Map ids of the four neighbouring maps, one for each arrow in m_Arrows at the same index; 0
	/// means there is no neighbour in that direction.
	/// </summary>
	private int[] m_MapLinks = { 0, 0, 0, 0 };

    /// <summary>
    /// Set on enable and cleared on disable, so _CloseMapMenu does nothing when no map is open.
    /// </summary>
    private static UIMap m_Dialog = null;  // Keep track of current map

    private void OnEnable()
    {
        m_Dialog = this;

        MapDatabase db = GameCore.MapDatabase;
        if (db != null)
        {
			// Initially populate the map to the player's current location.
			int map = GameCoreClient.PlayerStateClient.CurrentMapID;
            PopulateMap(map);
        }
    }

    private void OnDisable()
    {
        DestroyMapButtons();
        m_Dialog = null;
    }
    
	// Player wants to travel to the map they're looking at.
	public void OnTravelToMapClicked()
	{
		UIFader.FadeToBlack(UIFader.FadeType.TopBottom, _PostFade);
	}
	
	// After map data has faded out, transition.
	public void _PostFade()
	{
		GameCoreClient.TransitionToZone(TravelHereMapID);
	}

	// A player may only travel to a map after they have visited it.
    public bool HasVisitedMap(int MapID)
    {
		// Map 0 means no map
        if (MapID != 0)
        {
			// Check if the player has visited it
			PlayerStateClient state = GameCoreClient.PlayerStateClient;
            // Only ids in mapsVisited count as visited; a missing player state counts as not
            // visited.
            if (state != null && state.mapsVisited.Contains(MapID))
            {
                return true;
            }
        }

        return false;
    }

    public void PopulateMap(int MapID)
    {
		// Get the player's current location.
		int playerMap = GameCoreClient.PlayerStateClient.CurrentMapID;
	
		// Get map data.
        MapDefinition map = GameCore.MapDatabase.GetMapDefinition(MapID);
        if (map != null)
        {
            // Markers from the previously shown map are removed first. If the definition is null,
            // this step is skipped and the old image and links stay.
            DestroyMapButtons();

            m_MapImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(map.miniMap);
            m_MapNameText.text = GameCoreClient.TextDatabase.Text(map.playerFacingName);
            m_MapBottomLeft = map.miniMapBL;
            m_MapTopRight = map.miniMapTR;
            m_MapLinks[0] = map.miniMapNavigation[0];
            m_MapLinks[1] = map.miniMapNavigation[1];
            m_MapLinks[2] = map.miniMapNavigation[2];
            m_MapLinks[3] = map.miniMapNavigation[3];

            // An arrow is visible whenever its link exists, but it is only interactable when
            // HasVisitedMap is true for that link, so unvisited neighbours appear as disabled
            // arrows.
            UIHelpers.ShowGameObject(m_Arrows[0].gameObject, m_MapLinks[0] != 0);
            UIHelpers.ShowGameObject(m_Arrows[1].gameObject, m_MapLinks[1] != 0);
            UIHelpers.ShowGameObject(m_Arrows[2].gameObject, m_MapLinks[2] != 0);
            UIHelpers.ShowGameObject(m_Arrows[3].gameObject, m_MapLinks[3] != 0);

            UIHelpers.EnableButton(m_Arrows[0], HasVisitedMap(m_MapLinks[0]));
            UIHelpers.EnableButton(m_Arrows[1], HasVisitedMap(m_MapLinks[1]));
            UIHelpers.EnableButton(m_Arrows[2], HasVisitedMap(m_MapLinks[2]));
            UIHelpers.EnableButton(m_Arrows[3], HasVisitedMap(m_MapLinks[3]));
        }

        // Only show player's location (and poi) if this is where the player is.
		UIHelpers.ShowGameObject(m_Compass, MapID == playerMap);
        
		// Save which map we want to travel to when hitting 'Travel'
        if (MapID != playerMap)
        {
            TravelHereMapID = MapID;
        }
        
		// Only allow travel to map when it's something other than
        // the map the player is actually on.
        UIHelpers.ShowGameObject(m_TravelButton.gameObject, MapID != playerMap);

		if (MapID == playerMap)
		{
			GameObject mapImage = GameObjectExt.FindChildGameObjectByName(gameObject, "MapImage", true);
			if (mapImage != null)
			{
				CreateMarkers(mapImage.transform);
				CreatePlayerMarker(mapImage.transform);	
			}
		}
    }

    public void CreatePlayerMarker(Transform roottransform)
    {
        CreateRadarMarker(POI.Player, PlayerBase.Player.transform.position, roottransform, true);
    }
  
    private void CreateMarkers(Transform roottransform)
    {
        // Dungeons
        List<IPOI> dungeons = PointsOfInterest.Category(POI.Dungeon);
        for (int i = 0; i < dungeons.Count; ++i)
        {
            CreateRadarMarker(dungeons[i], roottransform);
        }
        // Locations
        List<IPOI> locations = PointsOfInterest.Category(POI.Location);
        for (int i = 0; i < locations.Count; ++i)
        {
            CreateRadarMarker(locations[i], roottransform);
        }
        // Quests
        List<IPOI> quests = QuestManagerClient.Instance.QuestPOIs;
        for (int i = 0; i < quests.Count; ++i)
        {
            CreateRadarMarker(quests[i], roottransform);
        }
    }

    private GameObject CreateRadarMarker(IPOI poi, Transform root)
    {
        // Each overload calls the next: a point of interest becomes its type and position, then
        // the prefab chosen for that type and active state, then an instance. The button inside
        // the instance, if there is one, is given the point of interest so that clicks reach it.
        GameObject go = CreateRadarMarker(poi.POIType, poi.Position, root, poi.IsPOIActive);
        if (go != null)
        {
            UIMapButton uimapbutton = go.GetComponentInChildren<UIMapButton>();
            if (uimapbutton != null)
            {
                uimapbutton.SetPOI(poi);
            }
        }

        return go;
    }
    
    private GameObject CreateRadarMarker(POI poi, Vector3 worldpos, Transform roottransform, bool isActive)
    {
        GameObject prefab = PointOfInterestIcons.Asset(poi, isActive) as GameObject;
        if (prefab == null)
        {
            return null;
        }
        return CreateRadarMarker(prefab, worldpos, roottransform);
    }

    private GameObject CreateRadarMarker(GameObject prefab, Vector3 worldpos, Transform roottransform)
    {
        GameObject go = Object.Instantiate<GameObject>(prefab, roottransform, true);

        if (go != null)
        {
            Vector2 mappos = WorldPosToMapPos(worldpos);
            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt != null)
            {
                // Setting anchorMin and anchorMax to the same normalized point with zero local
                // offset pins the marker at that fraction of the map image's rectangle, whatever
                // the image's size.
                rt.localPosition = Vector3.zero;
                rt.anchorMin = mappos;
                rt.anchorMax = mappos;
                rt.localScale = Vector3.one;
            }
        }

        return go;
    }

    public Vector2 WorldPosToMapPos(Vector3 worldpos)
    {
        Vector2 result = Vector2.zero;

        float x = worldpos.x;
        // World z, not y, gives the map's vertical coordinate, and m_MapBottomLeft and
        // m_MapTopRight are the world bounds that are mapped onto 0 and 1.
        float y = worldpos.z;

        x = UIHelpers.Remap(x, m_MapBottomLeft.x, m_MapTopRight.x, 0, 1);
        y = UIHelpers.Remap(y, m_MapBottomLeft.y, m_MapTopRight.y, 0, 1);

        result.x = x;
        result.y = y;

        return result;
    }

    public void OnMapLinkClicked(int index)
    {
        if (m_MapLinks[index] != 0)
        {
            PopulateMap(m_MapLinks[index]);
        }
    }

    public void DestroyMapButtons()
    {
        // Only objects that carry a UIMapButton are removed, so a marker prefab without one stays
        // after the map changes.
        UIMapButton[] pois = gameObject.GetComponentsInChildren<UIMapButton>();
        for (int i = 0; i < pois.Length; ++i)
        {
            Object.Destroy(pois[i].gameObject);
        }
    }
    
    // Closes the Map menu
    public void CloseMapMenu()
    {
        UIProxy._ShowMapMenu(false);
    }

	// Closes the map menu from outside, if one is currently open.
    public static void _CloseMapMenu()
    {
        if (m_Dialog != null)
        {
            m_Dialog.CloseMapMenu();
        }
    }
}
