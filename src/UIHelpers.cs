/*
 * Static helpers shared by UI code. They toggle GameObjects and buttons from bit flags, convert
 * between world, viewport, canvas and screen coordinates, and look up character, element, order
 * and currency data for display. Currency ID lists for each type are built from
 * GameCore.ItemDatabase.currencies on first request and kept in static fields, so later changes to
 * that list are not seen. The dungeon reward lookups read that cache. InstantiateUICharacter
 * builds a self-contained preview rig of model, camera and look-at target on the UI layer.
 * CalcScreenRect reuses two static scratch arrays instead of allocating on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Framework;

// Class for static helper functions used in the UI scripts
public class UIHelpers {
	// toggle a gameobjects active state
	public static void ShowGameObject(GameObject obj, bool bFlag) {
		// SetActive is only called when the state would really change, and a null object is
		// ignored.
		if(obj != null && obj.activeSelf == !bFlag) {
			obj.SetActive(bFlag);
		}
	}
	// set gameobject active states based on bits in showflags
	public static void ShowObjects(GameObject[] objects, int showflags) {
		// Bit i of showflags drives element i. For example, showflags 5 (binary 101) shows
		// elements 0 and 2 and hides element 1. C# masks the shift count, so element 32 would
		// follow bit 0 again.
		for(int i = 0; i < objects.Length; i++) {
			// create boolean from bit in showflags
			bool bflag = ((showflags & (1 << i)) != 0);
			if(objects[i] != null && objects[i].activeSelf == !bflag) {
				objects[i].SetActive(bflag);
			}
		}
	}
	// set gameobject active states bases on bits in showflags
	public static void ShowButtons(Button[] buttons, int showflags) {
		// Uses the same bit mapping as ShowObjects, but toggles each button's GameObject.
		for(int i = 0; i < buttons.Length; i++) {
			// create boolean from bit in showflags
			bool bflag = ((showflags & (1 << i)) != 0);
			if(buttons[i] != null && buttons[i].gameObject.activeSelf == !bflag) {
				buttons[i].gameObject.SetActive(bflag);
			}
		}
	}
	// Enable/Disable buttons selectable state and fix display issue that occurs when disabled in the Disabled animation state
	public static void EnableButton(Button button, bool bFlag) {
		if(button != null) {
			if(button.interactable != bFlag) {
				button.interactable = bFlag;
			}
			// Only the Animation transition drives an Animator, so the other transition modes skip
			// the state replay.
			if(!bFlag && button.transition == Selectable.Transition.Animation) {
				FixDisabledButtonAnimationGlitch(button.gameObject);
			}
		}
	}
	// Play the Disabled animation state causing the button to appear as normal
	public static void FixDisabledButtonAnimationGlitch(GameObject obj) {
		// Only objects active in the hierarchy are touched. obj is dereferenced, so it must not be
		// null.
		if(obj.activeInHierarchy) {
			Animator anim = obj.GetComponent<Animator>();
			if(anim != null) {
				anim.Play("Disabled"); // Animator statemachine will play whatever move it was in previously when reActivated
			}
		}
	}
	/// <summary>
	/// Both arrays are indexed by (int)Order in GetOrderIcon and GetPlainOrderIcon, so their seven
	/// entries must stay in Order value order, and a value outside 0..6 throws.
	/// </summary>
	private static string[] _orderNames = new string[] { "Icon_Blank", "OrderIcon_Storm", "OrderIcon_Nature", "OrderIcon_Mountain", "OrderIcon_Dread", "OrderIcon_Tech", "OrderIcon_Astral" };
	private static string[] _plainOrderIconNames = new string[] { "Icon_Blank", "Icon_Storm", "Icon_Nature", "Icon_Mountain", "Icon_Dread", "Icon_Tech", "Icon_Astral" };
	// Convert world object positions to canvas space
	// canvasrect is the rectransform of the parent canvas
	public static Vector2 WorldPosToCanvasPos(Vector3 worldpos, RectTransform canvasrect) {
		Vector2 pos = Vector2.zero;
		Camera cam = Camera.main;
		if(cam != null) {
			Vector3 vpos = Camera.main.WorldToViewportPoint(worldpos);
			// Viewport coordinates run from 0 to 1, starting at the bottom-left, and subtracting
			// half the canvas size makes the result relative to the canvas centre. For example,
			// viewport (0.75, 0.5) on a 1920x1080 canvas maps to (480, 0). Without a main camera
			// the result stays (0, 0).
			pos.x = (vpos.x * canvasrect.sizeDelta.x) - (canvasrect.sizeDelta.x * 0.5f);
			pos.y = (vpos.y * canvasrect.sizeDelta.y) - (canvasrect.sizeDelta.y * 0.5f);
		}
		return pos;
	}

	/// <summary>
	/// Returns CharacterRace.None when the ID is not found in the character database.
	/// </summary>
	public static CharacterRace GetCharacterRace(int CharacterDatabaseID) {
		CharacterRace race = CharacterRace.None;
		CharacterConfig character = GameCore.CharacterDatabase.GetCharacter(CharacterDatabaseID);
		if(character != null) {
			race = character.race;
		}
		return race;
	}

	/// <summary>
	/// Returns Element.None when the ID is not found in the character database.
	/// </summary>
	public static Element GetCharacterElement(int CharacterDatabaseID) {
		Element element = Element.None;
		CharacterConfig character = GameCore.CharacterDatabase.GetCharacter(CharacterDatabaseID);
		if(character != null) {
			element = character.baseElement;
		}
		return element;
	}

	public static Order GetCharacterOrder(int CharacterDatabaseID) {
		Element element = GetCharacterElement(CharacterDatabaseID);
		// Goes through the base element, so an unknown ID yields whatever order CombatData maps
		// Element.None to.
		Order order = CombatData.GetOrderFromElement(element);
		return order;
	}

	public static bool IsRacePlayable(CharacterRace race) {
		// Only Tyrax and Mako count as playable.
		if((race == CharacterRace.Tyrax) || (race == CharacterRace.Mako)) {
			return true;
		}
		return false;
	}

	public static bool IsRaceUnLocked(CharacterRace race) {
		bool bResult = true;
		// Every race except None counts as unlocked.
		if(race == CharacterRace.None) {
			bResult = false;
		}
		return bResult;
	}

	public static Sprite GetElementIcon(Element element) {
		string assetname;
		if(element != Element.None) {
			// The sprite name is built from the enum member's name, so each Element member needs a
			// sprite named Icon_ followed by that name.
			assetname = "Icon_" + element.ToString();
		} else {
			assetname = "Icon_Blank";
		}
		return GameCoreClient.GameAssetDatabase.Load<Sprite>(assetname);
	}

	public static Sprite GetOrderIcon(Order order) {
		return GameCoreClient.GameAssetDatabase.Load<Sprite>(_orderNames[(int)order]);
	}

	public static Sprite GetPlainOrderIcon(Order order) {
		return GameCoreClient.GameAssetDatabase.Load<Sprite>(_plainOrderIconNames[(int)order]);
	}

	static Vector3[] worldcorners = new Vector3[4];
	static Vector3[] screenCorners = new Vector3[2];

	//Transforms a value from the left bounds to the right bounds 
	public static float Remap(float value, float from1, float to1, float from2, float to2) {
		// Linear mapping with no clamping. For example, Remap(5, 0, 10, 100, 200) = 0.5 * 100 +
		// 100 = 150, and an input of 15 gives 250.
		return((value - from1) / (to1 - from1)) * (to2 - from2) + from2;
	}
	
	//Takes a transform and tries to face it at the main cameras face direction
	public static void BillBoard(Transform t) {
		Camera cam = Camera.main;
		if(cam != null) 
		{
			// -Vector3.back equals Vector3.forward, so the object's forward and up axes copy the
			// camera's. It ends up parallel to the view plane rather than pointing at the camera
			// position.
			t.LookAt(t.position + cam.transform.rotation * -Vector3.back, cam.transform.rotation * Vector3.up);
		}
	}

	/*
		Generic Screenspace function for wherever. 
	*/
	public static Rect CalcScreenRect(RectTransform rectTransform, Canvas canvas) {
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 1 and 3
		// used below are the top-left and bottom-right corners.
		rectTransform.GetWorldCorners(worldcorners);
		
		// Overlay canvases, and world-space canvases with no camera, convert with a null camera,
		// which treats world positions as screen positions.
		if(canvas.renderMode == RenderMode.ScreenSpaceOverlay || (canvas.renderMode == RenderMode.WorldSpace && canvas.worldCamera == null)) {
			screenCorners[0] = RectTransformUtility.WorldToScreenPoint(null, worldcorners[1]);
			screenCorners[1] = RectTransformUtility.WorldToScreenPoint(null, worldcorners[3]);
		} else {
			screenCorners[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldcorners[1]);
			screenCorners[1] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldcorners[3]);
		}

		// Flips Y so the origin is the top-left of the screen, as GUI-style Rects expect.
		screenCorners[0].y = Screen.height - screenCorners[0].y;
		screenCorners[1].y = Screen.height - screenCorners[1].y;

		float x = screenCorners[0].x;
		float y = screenCorners[0].y;
		float width = screenCorners[1].x - screenCorners[0].x;
		float height = screenCorners[1].y - screenCorners[0].y;

		// Any negative extent is normalised by moving the origin, so width and height are never
		// negative. For example, x 300 with width -100 becomes x 200 with width 100.
		if(width < 0) {
			x += width;
			width = -width;
		}

		if(height < 0) {
			y += height;
			height = -height;
		}

		return new Rect(x, y, width, height);
	}

	public static void QuitToFrontend() {
		GameCoreClient.LoadFrontEnd("UIFrontend");
		MonoSingleton<SystemClient>.Instance.Logout();
	}

	/*
		Places object position at the top of the collider with a given offset added to it.
	*/
	public static void PositionIconAtCapsuleTop(GameObject iconobj, CapsuleCollider capsule, float offset) {
		if(iconobj != null && capsule != null) {
			float halfheight = 0f;
			// direction 1 is the Y axis. A Y-aligned capsule's top is the larger of half its
			// height and its radius, because a capsule shorter than its diameter is a sphere. For
			// example, height 2 and radius 0.5 give 1, and height 0.5 and radius 0.5 give 0.5. X-
			// or Z-aligned capsules reach one radius above the centre.
			if(capsule.direction == 1) {
				halfheight = (capsule.height * 0.5f > capsule.radius) ? capsule.height * 0.5f : capsule.radius;
			} else {
				halfheight = capsule.radius;
			}
			Vector3 capsuleTop = capsule.center + (Vector3.up * halfheight);
			// The collider centre is in the capsule's local space and only local Y is set, so the
			// result lines up only when iconobj shares that space.
			iconobj.transform.localPosition = iconobj.transform.localPosition.WithY(capsuleTop.y + offset);
		}
	}


	/*
		Responds to a double click on the GameObject. 
	*/
 	public static UIDoubleClick AddDoubleClickComponent(GameObject obj, Action<GameObject> callback) {
  		// Each call adds a new UIDoubleClick, so calling it twice on one object adds two
  		// components, each with its own callback.
  		UIDoubleClick doubleclick = obj.AddComponent<UIDoubleClick>();
  		doubleclick.DoubleClickCallback += callback;
  		return doubleclick;
 	}

 	public static void PlayUIAudio_Tap() {
 		GameCoreClient.AudioManager.PlaySFX2D("UI_Tap");
 	}
 	public static void PlayUIAudio_Fail() {
 		GameCoreClient.AudioManager.PlaySFX2D("UI_Fail");
 	}

	//Returns null for unknown types, an empty array when there are no matches
	public static int[] GetCurrencies(CurrencyItem.Type type) {
 		// Each branch returns a cached array, so every caller shares the same instance, and
 		// changing its contents changes later results.
 		if(type == CurrencyItem.Type.Crafting) {
 			return GetCraftingCurrencies();
 		} else if(type == CurrencyItem.Type.ZoneCurrency) {
 			return GetZoneCurrencies();
 		} else if(type == CurrencyItem.Type.Fragment) {
	 		return GetFragmentCurrencies();
 		} else if(type == CurrencyItem.Type.DungeonToken) {
 			return GetDungeonCurrencies();
 		}  else if(type == CurrencyItem.Type.ChestKey) {
 			return GetChestKeyCurrencies();
 		} else if(type == CurrencyItem.Type.DailyRewardToken) {
 			return GetDailyRewardTokenCurrencies();
 		}
 		return null;
	}

 	/// <summary>
 	/// Null means not built yet. Each array is filled once, on first request, and is not rebuilt
 	/// afterwards.
 	/// </summary>
 	static int[] m_craftingcurrencyIDs = null, m_zonecurrencyIDs = null, m_fragmentcurrencyIDs = null, m_dungeoncurrencyIDs = null, m_chestkeycurrencyIDs = null, m_DailyRewardcurrencyIDs = null;
	static int[] GetCraftingCurrencies() {
		if(m_craftingcurrencyIDs == null) {
			m_craftingcurrencyIDs = CreateCurrencyArray(CurrencyItem.Type.Crafting);
		}
		return m_craftingcurrencyIDs;
	}
	static int[] GetZoneCurrencies() {
		if(m_zonecurrencyIDs == null) {
			m_zonecurrencyIDs = CreateCurrencyArray(CurrencyItem.Type.ZoneCurrency);
		}
		return m_zonecurrencyIDs;
	}
	static int[] GetFragmentCurrencies() {
		if(m_fragmentcurrencyIDs == null) {
			m_fragmentcurrencyIDs = CreateCurrencyArray(CurrencyItem.Type.Fragment);
		}
		return m_fragmentcurrencyIDs;
	}

	static int[] GetDungeonCurrencies() {
		if(m_dungeoncurrencyIDs == null) {
			m_dungeoncurrencyIDs = CreateCurrencyArray(CurrencyItem.Type.DungeonToken);
		}
		return m_dungeoncurrencyIDs;
	}
	static int[] GetChestKeyCurrencies() {
		if(m_chestkeycurrencyIDs == null) {
			m_chestkeycurrencyIDs = CreateCurrencyArray(CurrencyItem.Type.ChestKey);
		}
		return m_chestkeycurrencyIDs;
	}
	static int[] GetDailyRewardTokenCurrencies() {
		if(m_DailyRewardcurrencyIDs == null) {
			m_DailyRewardcurrencyIDs = CreateCurrencyArray(CurrencyItem.Type.DailyRewardToken);
		}
		return m_DailyRewardcurrencyIDs;
	}

	/// <summary>
	/// Makes two passes over the currency list, one to size the array exactly and one to fill it in
	/// list order.
	/// </summary>
	static int[] CreateCurrencyArray(CurrencyItem.Type type) {
		int count = CountCurrencyType(type);
		int[] array = new int[count];
		int index = 0;
		List<CurrencyItem> currencies = GameCore.ItemDatabase.currencies;
		int numcurrencies = currencies.Count;
		for(int i = 0; i < numcurrencies; i++) {
			CurrencyItem currency = currencies[i];
			if(currency.currencytype == type) {
				array[index] = currency.id;
				index++;
			}
		}
		return array;
	}

	static int CountCurrencyType(CurrencyItem.Type type) {
		int count = 0;
		List<CurrencyItem> currencies = GameCore.ItemDatabase.currencies;
		int numcurrencies = currencies.Count;
		for(int i = 0; i < numcurrencies; i++) {
			CurrencyItem currency = currencies[i];
			if(currency.currencytype == type) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts the Item-type entries first so the array is sized exactly, then copies their values
	/// in table order. Returns null when no drop table is found and an empty array when it has no
	/// item entries.
	/// </summary>
	public static int[] CreateItemArrayFromLootTable(int lootTableID) {
		int[] list = null;
		DropTable drop = GameCore.LootDatabase.GetDropTable(lootTableID);

		if(drop != null) {
			int itemCount = 0;
			foreach(var entry in drop.array.entries) {
				if(entry.type == LootDropItemType.Item) {
					itemCount++;
				}
			}
			int index = 0;
			list = new int[itemCount];
			foreach(var entry2 in drop.array.entries) {
				if(entry2.type == LootDropItemType.Item) {
					list[index] = entry2.value;
					index++;
				}
			}
		}
		return list;
	}

	public static int GetDungeonLootRarity(int dungeonlevel) {
		int rarity = 0;
		// Gives rarity 0 up to level 10, 1 for 11 to 20, 2 for 21 to 35 and 3 for 36 to 50. For
		// example, level 30 gives 2. Levels above 50 keep the default 0.
		int[] m_levelRarity = new int[] { 10, 20, 35, 50 };
		for(int i = 0; i < m_levelRarity.Length; i++) {
			if(dungeonlevel <= m_levelRarity[i]) {
				rarity = i;
				break;
			}
		}
		return rarity;
	}

	public static int[] GetDungeonRewardTokens(int dungeonmap, int dungeonlevel) {
		int rarity = GetDungeonLootRarity(dungeonlevel);
		List<int> list = new List<int>();
		int[] dungeonCurrencies = GetCurrencies(CurrencyItem.Type.DungeonToken);
		for(int i = 0; i < dungeonCurrencies.Length; i++) {
			CurrencyItem currency = GameCore.ItemDatabase.GetItem(dungeonCurrencies[i]) as CurrencyItem;
			// The integer rarity is cast to TokenRarity, so those enum values must follow the
			// threshold order used by GetDungeonLootRarity.
			if(currency.tokenRarity == (CurrencyItem.TokenRarity)(rarity) && dungeonmap == currency.dungeonMapID) {
				list.Add(dungeonCurrencies[i]);
			}
		}
		return list.ToArray();
	}

	public static int[] GetAllDungeonRewardTokens(int dungeonmap) {
		List<int> list = new List<int>();
		int[] dungeonCurrencies = GetCurrencies(CurrencyItem.Type.DungeonToken);
		for(int i = 0; i < dungeonCurrencies.Length; i++) {
			CurrencyItem currency = GameCore.ItemDatabase.GetItem(dungeonCurrencies[i]) as CurrencyItem;
			// Same as GetDungeonRewardTokens but without the rarity filter.
			if(dungeonmap == currency.dungeonMapID) {
				list.Add(dungeonCurrencies[i]);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// col1 is plain white, leaving the graphic untinted, and col2 is a blue tint. bFlag true
	/// applies col2, and false restores white.
	/// </summary>
	static Color col1 = new Color(1f, 1f, 1f, 1f);
	static Color col2 = new Color(0f, 0.5f, 1f, 1f);
	public static void SetUIElementBlackAndWhite(Graphic element, bool bFlag) {
		if(bFlag) {
			element.color = col2;
		} else {
			element.color = col1;
		}
	}

	public static Color GetElementColor(Element element) {
		Order order = CombatData.GetOrderFromElement(element);
		// Looks up the colour by (int)Order, so m_OrderColours needs an entry for every order
		// value.
		Color col = CombatData.m_OrderColours[(int)order];
		return col;
	}

	public static Color GetOrderColor(Order order) {
		Color col = CombatData.m_OrderColours[(int)order];
		return col;
	}

	public static void SetTimerText(Text TimerText, float _Time)
	{
		// The third field holds hundredths of a second, and minutes wrap at 60. For example,
		// 75.256 s gives 1 minute, 15 seconds and 25 hundredths, shown as 1:15:25.
		int milliseconds = Mathf.FloorToInt((_Time * 100) % 100);
		int minutes = Mathf.FloorToInt((_Time / 60) % 60);
		int seconds = Mathf.FloorToInt(_Time % 60);
		TimerText.text = string.Format("{0:D1}:{1:D2}:{2:D2}", minutes, seconds, milliseconds);		
	}

	/// <summary>
	/// Builds a root named UICharacter plus the ID that holds the model, a depth-only camera and
	/// its look-at target, all on the UI layer. An ID of 0, an unknown character, or a UI config
	/// whose asset is 0 returns a plain UI3DCharacterUnknown instance with no camera.
	/// </summary>
	public static UnityEngine.GameObject InstantiateUICharacter(int CharacterDatabaseID, int CameraIndex,bool UseDiffuseShader, int[] extraobjects) {
		CharacterUIConfig asset = null;
		CharacterConfig character = null;
		if(CharacterDatabaseID != 0) {
			character = GameCore.CharacterDatabase.GetCharacter(CharacterDatabaseID);
			if(character != null) {
				asset = GameCore.CharacterDatabase.GetUICharacter(character.uiCharacter);
			}
		}

		UnityEngine.GameObject obj = null;
		if(character != null && asset != null && asset.asset != 0) {
			obj = GameCoreClient.GameAssetDatabase.Instantiate(character.asset) as GameObject;
		}
		if(obj == null) {
			return GameCoreClient.GameAssetDatabase.Instantiate<GameObject>("UI3DCharacterUnknown");
		}
		// The model stays inactive while components are added and set up, and becomes active only
		// after UICharacterControl is initialised.
		obj.SetActive(false);
		GameObject uichar = new GameObject("UICharacter" + CharacterDatabaseID.ToString());
		GameObject cameraobj = new GameObject("Camera");
		GameObject camtarget = new GameObject("CamTarget");

		CapsuleCollider col = obj.GetComponent<CapsuleCollider>();
		if(col != null) {
			col.enabled = false;
		}
		
		Camera cam = cameraobj.AddComponent<Camera>();
		cam.clearFlags = CameraClearFlags.Depth;
		float fov = 60f;
		Vector3 campos = new Vector3(0f,1f,4.5f);
		Vector3 lookatpos = new Vector3(0f,1f,0f);
		// CameraIndex -1, or an empty cameraData, keeps the default 60 degree FOV and positions,
		// and -1 also sets m_bUseCameraBone below. An index past the end falls back to entry 0, so
		// index 3 with two entries uses entry 0.
		if(CameraIndex != -1 && asset.cameraData.Length > 0) {
			if(CameraIndex > asset.cameraData.Length - 1) {
				CameraIndex = 0;
			}
			fov = asset.cameraData[CameraIndex].FOV;
			campos = asset.cameraData[CameraIndex].cameraPos;
			lookatpos = asset.cameraData[CameraIndex].lookatPos;
		}
		cam.fieldOfView = fov;
		cameraobj.transform.localPosition = campos;
		camtarget.transform.localPosition = lookatpos;
		cameraobj.transform.LookAt(camtarget.transform);
		// The camera renders only the UI layer, which matches the layer set on the whole rig at
		// the end.
		cam.cullingMask = Layers.UIMask;
		
		Animator anim = obj.GetComponent<Animator>();
		anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		anim.runtimeAnimatorController = GameCoreClient.GameAssetDatabase.Load<RuntimeAnimatorController>(asset.animController);

		UICharacterControl uichracter = obj.AddComponent<UICharacterControl>();
		uichracter.m_CharacterConfig = character;
		uichracter.Create();
		uichracter.Initialise(null,null,null);
		obj.SetActive(true);


		UICharacterCamera camlink = cameraobj.AddComponent<UICharacterCamera>();
		camlink.m_objects = obj.GetComponentsInChildren<Renderer>();
		if(CameraIndex == -1) {
			camlink.m_bUseCameraBone = true;
		}

		Shader uiShader = Shader.Find("Mobile/Diffuse");

		for(int i = 0; i < camlink.m_objects.Length; i++) {
			camlink.m_objects[i].lightProbeUsage = LightProbeUsage.Off;
			if(UseDiffuseShader && !(camlink.m_objects[i] is ParticleSystemRenderer)) {
				// Reading .material gives this renderer its own material instance, which is
				// assigned back as the shared material so the shader change stays on that copy.
				Material m = camlink.m_objects[i].material;
				m.shader = uiShader;
				camlink.m_objects[i].sharedMaterial = m;
				camlink.m_objects[i].receiveShadows = false;
			}
			// Every renderer is left disabled here and handed to UICharacterCamera through
			// m_objects.
			camlink.m_objects[i].enabled = false;
		}

		// The camera and target were positioned before parenting. The new root sits at the origin,
		// so those positions carry over as local offsets.
		camtarget.transform.parent = uichar.transform;
		cameraobj.transform.parent = uichar.transform;
		obj.transform.parent = uichar.transform;

		if(extraobjects != null) {
			// Extra object 0 attaches to the weapon's first child, or to the root if there is no
			// weapon. The others attach to the root, and zero IDs are skipped.
			GameObject baseObj = uichracter.GetLastWeapon();
			if(baseObj != null) {
				GameObject modelwep = baseObj.transform.GetChild(0).gameObject;
				if(modelwep != null) {
					baseObj = modelwep;
				}
			}
			if(baseObj == null) {
				baseObj = uichar;
			}

			for(int i = 0; i < extraobjects.Length; i++) {
				if(extraobjects[i] == 0) {
					continue;
				}
				if(i == 0) { //add to weapon clone for yagan projetile
					GameObject ob = GameCoreClient.GameAssetDatabase.Instantiate(extraobjects[i], baseObj.transform, true) as GameObject;
					ob.transform.localScale = Vector3.one; 
					ob.transform.localPosition = Vector3.zero;
					uichracter.SetHUDVFX(baseObj, ob);
				} else {
					GameObject ob = GameCoreClient.GameAssetDatabase.Instantiate(extraobjects[i], uichar.transform, true) as GameObject;
				}
			}
		}

		// The layer is set last so every object added above, extras included, ends up on the UI
		// layer.
		GameObjectExt.SetLayerRecursive(uichar, Layers.UIBit);
		return uichar;
	}

	public static void SimulateButtonClick(GameObject obj) {
		// Sends a pointer-click event straight to obj's handlers, with no raycast by the event
		// system.
		ExecuteEvents.Execute( obj,  new PointerEventData(EventSystem.current),ExecuteEvents.pointerClickHandler );
	}

	public static void OpenURL(string url) {
		// URLs ending in cards or figures are reported as upsell content views before opening, and
		// any other URL just opens.
		if(url.EndsWith("cards")) {
			MonoSingleton<AppsFlyerIntegration>.Instance.ViewedContent("upsell","cards");
		} else if(url.EndsWith("figures")) {
			MonoSingleton<AppsFlyerIntegration>.Instance.ViewedContent("upsell","figures");
		}
		Application.OpenURL(url);
	}
}
