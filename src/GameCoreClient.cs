//////////////////////////////
// GameCoreClient.cs
// Purpose: 
//		Initialisation for the game 
//////////////////////////////

using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework;

public class GameCoreClient : MonoSingleton<GameCoreClient>
{
	private const string HUDScene = "HUDScene";


//////////////////////////////
// Databases
//////////////////////////////
#region Databases

	[SerializeField] private TextDatabase		textDatabase;
	[SerializeField] private GameAssetDatabase	gameAssetDatabase;
	[SerializeField] private ProjectileDatabase	projectileDatabase;
	[SerializeField] private AnimationDatabase	animationDatabase;
	[SerializeField] private StatUIDatabase		uiDatabase;
	[SerializeField] private TutorialDatabase	tutorialDatabase;
	[SerializeField] private TalentDatabase		talentDatabase;
	[SerializeField] private AudioDatabase      audioDatabase;
    [SerializeField] private ToyAudioDatabase   toyAudioDatabase;
    [SerializeField] private ARDatabase      	arDatabase;

	public static TextDatabase		TextDatabase     { get { return MonoSingleton<GameCoreClient>.Instance.textDatabase; } }
	public static GameAssetDatabase	GameAssetDatabase{ get { return MonoSingleton<GameCoreClient>.Instance.gameAssetDatabase; } }
	public static ProjectileDatabase ProjectileDatabase {  get { return MonoSingleton<GameCoreClient>.Instance.projectileDatabase; } }
	public static AnimationDatabase	AnimationDatabase{ get { return MonoSingleton<GameCoreClient>.Instance.animationDatabase; } }
	public static StatUIDatabase	UIDatabase       { get { return MonoSingleton<GameCoreClient>.Instance.uiDatabase; } }
	public static TutorialDatabase  TutorialDatabase { get { return MonoSingleton<GameCoreClient>.Instance.tutorialDatabase; } }
	public static TalentDatabase    TalentDatabase { get { return MonoSingleton<GameCoreClient>.Instance.talentDatabase; } }
	public static AudioDatabase     AudioDatabase    { get { return MonoSingleton<GameCoreClient>.Instance.audioDatabase; } }
    public static ToyAudioDatabase  ToyAudioDatabase { get { return MonoSingleton<GameCoreClient>.Instance.toyAudioDatabase; } }
    public static ARDatabase  		ARDatabase { get { return MonoSingleton<GameCoreClient>.Instance.arDatabase; } }

#endregion


//////////////////////////////
// Managers
//////////////////////////////
#region managers

	[SerializeField] private AbilityManager     m_AbilityManager;
	[SerializeField] private GameAudioManager   audioManager;
	[SerializeField] private EffectsManager     effectsManager;
	[SerializeField] private ModuleEffectObjectManager m_ModuleEffectObjectManager;
	[SerializeField] private InputHub           inputHub;
	[SerializeField] private CombatManager      m_CombatManager;
	[SerializeField] private NPCManager         m_NPCManager;
    [SerializeField] private MiniGameRewardsManager m_MiniGameRewardsManager;

	public static AbilityManager     AbilityManager     { get { return MonoSingleton<GameCoreClient>.Instance.m_AbilityManager; } }
	public static GameAudioManager   AudioManager       { get { return MonoSingleton<GameCoreClient>.Instance.audioManager; } }
	public static EffectsManager     EffectsManager     { get { return MonoSingleton<GameCoreClient>.Instance.effectsManager; } }
	public static ModuleEffectObjectManager ModuleEffectObjectManager { get { return MonoSingleton<GameCoreClient>.Instance.m_ModuleEffectObjectManager; } }
	public static InputHub           InputHub           { get { return MonoSingleton<GameCoreClient>.Instance.inputHub; } }
	public static CombatManager      CombatManager      { get { return MonoSingleton<GameCoreClient>.Instance.m_CombatManager; } }
	public static NPCManager         NPCManager         { get { return MonoSingleton<GameCoreClient>.Instance.m_NPCManager; } }
	public static MiniGameRewardsManager MiniGameRewards{ get { return MonoSingleton<GameCoreClient>.Instance.m_MiniGameRewardsManager; } }

#endregion


//////////////////////////////
// Map
//////////////////////////////
#region map

	public BaseMapDefinition currentMap;
	UILoadingScreen			loadingScreen;
	private System.Action abortLoading;
	static public bool       isLoading;

	public static UILoadingScreen LoadingScreen()
	{
		return MonoSingleton<GameCoreClient>.Instance.loadingScreen;
	}

	/// <summary>
	///  Initialiseing loading screen, call from awake function
	/// </summary>
    void InitialiseLoader()
    {
        UnityEngine.Object canvasPrefab = Resources.Load("LoadingCanvas");

        GameObject canvas = UnityEngine.Object.Instantiate(canvasPrefab, this.transform, false) as  GameObject;
        if ( canvas != null )
            loadingScreen = canvas.GetComponent<UILoadingScreen>();
    }

	#region loading

	/// <summary>
	/// Helper function to transition to a map, sends the map load command to the server
	/// </summary>
	/// <param name="mapID"> Map to transition to</param>
	public static void TransitionToZone(int mapID)
	{
		TransitionToZone(mapID, string.Empty);
	}

	public static void TransitionToZone(int mapID, string ZoneEntryPointName)
	{
		// A transition requested while a load is running is dropped, not queued.
		if (isLoading)
			return;

		MapDefinition map = GameCore.MapDatabase.GetMapDefinition(mapID);
		if (map != null )
		{
			if ( MapDefinitionExt.IsDungeon(map) )
			{
				// When the dungeon dialog is shown, the transition continues only through
				// EnterDungeonCallback, and the zone entry point is not recorded on that path.
				if ( UIDungeonDialog.ShowDungeonEnterDialog(mapID, EnterDungeonCallback) )
					return;
			}
		}
		else
		{
			Debug.LogError("TransitionToZone: Failed to find Map ID " + mapID + ". Zone entry " + ZoneEntryPointName);
			return;
		}
		
        if (CharacterClient != null)
		    CharacterClient.m_CurrentZoneEntryPoint.Value = ZoneEntryPointName;
		ReallyTransitionToZone(mapID);
	}

	public static void TransitionToCameraFromGame()
	{
		MonoSingleton<GameCoreClient>.Instance.PreLoadResets();
	}
    
	private static void EnterDungeonCallback(int mapID, int selecteddifficulty)
	{
		Debug.Log("Starting Dungeon at Difficulty " + selecteddifficulty);
		ReallyTransitionToZone(mapID);
	}

	private static void ReallyTransitionToZone(int mapID)
	{
		// Set before the server request so a second TransitionToZone call cannot begin a duplicate
		// load; PreLoad sets it again when the load really starts.
		isLoading = true;
		UserClient userClient = NetworkClient.ActiveClient.ServerConnection.networkEntity.GetComponent<UserClient> ();
		if (userClient != null && userClient.selectedCharacter != null)
		{
			// With a selected character the server is asked to move it; otherwise the map is
			// loaded locally at once.
			userClient.selectedCharacter.TransitionToZone(mapID);
		}
		else
		{
			LoadMap(mapID);
		}
	}
	#endregion

	#region map loading
	public static void LoadMap(int mapID)
	{
		// Look up map definition
		MapDefinition map = GameCore.MapDatabase.GetMapDefinition(mapID);
		
		// Check that the map is valid
		if(map != null)
		{
			MonoSingleton< GameCoreClient >.Instance.LoadMapInternal(map);
		}
	}
	
	private void LoadMapInternal(MapDefinition map)
	{
		currentMap = map;
		
		PreLoad();
		
		// Asynchronously load the scene and wait for it to be ready

		var sceneLoader = SceneManager.LoadSceneAsync(map.mainScene.name);
		base.StartCoroutine(LoadMapAsync(map, sceneLoader));
	}
	
	private IEnumerator LoadMapAsync(BaseMapDefinition map, AsyncOperation loader)
	{
		// Wait until the loading has finished
		yield return loader;

		//start loading the non-map load scenes first, VFX scene will take the longest to load so load it first
		loader = SceneManager.LoadSceneAsync("VFX", LoadSceneMode.Additive);
		yield return loader;

		// Character icons are rebuilt after the VFX scene and before the sub-scenes; PreLoadResets
		// destroyed them.
		RuntimeCharacterIcons.Initialise();

		// Load scenes
		for(int i = 0; i < map.subScenes.Length; ++i)
		{
			// If loading has been cancelled, return
			if(abortLoading != null)
			{
				abortLoading();
				yield break;
			}

			loader = SceneManager.LoadSceneAsync(map.subScenes[i].name, LoadSceneMode.Additive);

			yield return loader;
		}
		
		// If loading has been cancelled, return
		if(abortLoading != null)
		{
			abortLoading();
			yield break;
		}
		
		// Finish map loading - returns false if the map isn't ready
		while(PostLoad() == false)
		{
			// Wait for the next frame
			yield return null;
		}
	}
	#endregion
	/// <summary>
	/// PreLoad - show the loading screen, reset some game stuff
	/// </summary>
	private void PreLoad()
	{
		isLoading = true;

		if(loadingScreen != null)
		{
			loadingScreen.Show(true);
		}

		if(playerStateClient != null)
		{
			playerStateClient.OnLevelPreLoad();
		}

		PreLoadResets();
	}

	private void PreLoadResets()
	{
		ImportantItem.Reset();
		InteractableItem.Reset();
		PointsOfInterest.Reset();

		// Replaces the pool dictionaries instead of destroying pooled objects; those belonged to
		// the old scene, which the single-mode load unloads.
		ResetPools();

		// Restarting the frame count matches the new pools, whose timestamps start from zero.
		pauseableFrameCount = 0;

		if(QuestManagerClient.Instance)
		{
			QuestManagerClient.Instance.OnLevelPreLoad();
		}

        RuntimeCharacterIcons.Destroy();

        // Unloading and collecting here frees the old level's assets before the new scene is
        // loaded.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
	
	/// <summary>
	/// Post Load - hide the loading screen, ready the player for the game
	/// </summary>
	/// <returns></returns>
	private bool PostLoad()
	{
		isLoading = false;

        // Minigames only hide the loading screen; zones leave it to the HUD event and the player
        // state coroutine.
        if (currentMap is MiniGameDefinition)
        {
            if (loadingScreen != null)
            {
                loadingScreen.Show(false);
            }
        }
		else
        {
			GameEventManager.OnHUDSceneLoaded.Invoke();

			if ( playerStateClient != null )
				playerStateClient.StartLevelReadyCoroutine();
			else
				Debug.LogError("No playerStateClient - level won't initialise properly");

			if ( QuestManagerClient.Instance ) 
				QuestManagerClient.Instance.OnLevelLoaded();
		}
		
		// Deallocate asset bundles and other resources
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		return true;
	}

    public static void LoadFrontEnd(string sceneName)
    {
		MonoSingleton<GameCoreClient>.Instance.LoadFrontEndInternal(sceneName);
    }
    
    private void LoadFrontEndInternal(string sceneName)
    {
		PreLoad();

		// Asynchronously load the scene and wait for it to be ready
		var sceneLoader = SceneManager.LoadSceneAsync(sceneName);
		StartCoroutine(LoadFrontEndAsync(sceneLoader));
    }
    
    private IEnumerator LoadFrontEndAsync(AsyncOperation loader)
    {
		// Wait until the loading has finished
		yield return loader;

		// If loading has been cancelled, return
		if(abortLoading != null)
		{
			abortLoading();
			yield break;
		}
		
		if(loadingScreen != null)
		{
			loadingScreen.Show(false);
		}
		
		isLoading = false;
    }
    
	/// <summary>
	///	Mildly obsorlete concept of "Quitting" and going back to th e front end ( which we don't do anymore since you can suspend the app outside of game ) 
	/// </summary>
	public static void QuitToTitle()
	{
		if(MonoSingleton<SystemClient>.IsInstantiated)
		{
			// Disconnect
			MonoSingleton<SystemClient>.Instance.Logout();
		}
		
		if ( isLoading )
		{
			// A load in progress cannot be stopped right away, so the front-end load is deferred
			// to the next cancellation check in the running coroutine. The delegate clears itself
			// first so that check does not fire again.
			MonoSingleton<GameCoreClient>.Instance.abortLoading = delegate() 
			{ 
				MonoSingleton<GameCoreClient>.Instance.abortLoading = null;
				MonoSingleton<GameCoreClient>.Instance.LoadFrontEndInternal("UIFrontend");
			};
		}
		else
		{
			// Load the main menu
			MonoSingleton<GameCoreClient>.Instance.LoadFrontEndInternal("UIFrontend");
		}
        
        
    }
    #endregion
    
    public static void LoadMinigame(int mapID)
    {
		MiniGameDefinition map = GameCore.MapDatabase.GetMiniGameDefinition(mapID);

		if ( map != null )
		{
			MonoSingleton<GameCoreClient>.Instance.LoadMiniGameInternal(map);
		}
	}
	
	public static void LoadMinigame(string name)
	{
		MiniGameDefinition map = GameCore.MapDatabase.GetMiniGameDefinition(name);
		
		if ( map != null )
		{
			MonoSingleton<GameCoreClient>.Instance.LoadMiniGameInternal(map);
		}
	}

    private void LoadMiniGameInternal(MiniGameDefinition map)
	{
		currentMap = map;
		
		PreLoad();
		
		// Asynchronously load the scene and wait for it to be ready
		var sceneLoader = SceneManager.LoadSceneAsync(map.mainScene.name);
		StartCoroutine(LoadMapAsync(map, sceneLoader));
	}
	
	#region Scenes
	public static void LoadHUDIfRequired()
	{
		if(!isLoading)
		{
			// The HUD is loaded additively at most once; if it is already among the open scenes
			// nothing happens.
			for( int i = 0; i < SceneManager.sceneCount; ++i )
			{
				Scene scene = SceneManager.GetSceneAt(i);
				if(scene.name.Equals(HUDScene))
					return;
			}

			PlayerStateClient psc = PlayerStateClient;
			if ( psc != null )
			{
				psc.OnLevelPreLoad();
			}

			RuntimeCharacterIcons.Initialise();
			
			var sceneLoader = SceneManager.LoadSceneAsync(HUDScene, LoadSceneMode.Additive);
			MonoSingleton<GameCoreClient>.Instance.StartCoroutine(MonoSingleton<GameCoreClient>.Instance.LoadSceneAsync(sceneLoader));
		}
	}
	
	private void LoadSceneInternal(string sceneName)
	{
		PreLoad();
		
		// Asynchronously load the scene and wait for it to be ready
		var sceneLoader = SceneManager.LoadSceneAsync(sceneName);
		StartCoroutine(LoadSceneAsync(sceneLoader));
	}
	
	private IEnumerator LoadSceneAsync(AsyncOperation loader)
	{
		// Wait until the loading has finished
		yield return loader;

		// Wait for the character, returning if loading has been cancelled
		while(characterClient == null)
		{
			if(abortLoading != null)
			{
				abortLoading();
				yield break;
			}
			yield return null;
		}
		
		// If loading has been cancelled, return
		if(abortLoading != null)
		{
			abortLoading();
			yield break;
		}
		
		// Finish map loading
		while(PostLoad() == false)
		{
			// Wait for the next frame
			yield return null;
		}
	}
	#endregion
	
	
	#region Pooling
	private static int pauseableFrameCount = 0;

	public class AssetPool : BaseObjectPool<GameObject, int>
	{ 
		public AssetPool(System.Func<int, GameObject> factory, int argument = 0, int capacity = 0 ) : base(factory, argument, capacity ) 
        {
        }
	}
	
	// Similar to pooling a character, but where we want to decay the pool so removing rarely used assets
	public sealed class DecayingAssetPool : AssetPool
    {      	
		private const int	halfLife = 900;
		public int			timeStamp;

        public DecayingAssetPool(System.Func<int, GameObject> factory, int argument = 0, int capacity = 0) : base(factory, argument, capacity)
        {
			// The pool's idle clock starts at creation, so a pool made and never used still
			// decays.
			timeStamp = GameCoreClient.pauseableFrameCount;
		}

		public bool Tick()
		{
			int now = GameCoreClient.pauseableFrameCount;
			// The elapsed count is in pauseable frames, not half-lives: once more than 900 frames
			// pass with no Allocate or Free, capacity halves and the removed instances are
			// destroyed. For example, capacity 8 with no use shrinks to 4, then 2, then 1, one
			// step per idle period of over 900 frames.
			int numHalfLivesElapsed = now - timeStamp;
			if ( numHalfLivesElapsed > halfLife )
			{
				// Mathf.Max keeps capacity at least 1, so a pool never resizes to zero; Capacity 1
				// / 2 would otherwise give 0.
				Resize( Mathf.Max( Capacity / 2, 1 ), itemsToDelete );

				for ( int itemToDelete = 0; itemToDelete < itemsToDelete.Count; itemToDelete++ )
					GameObject.Destroy( itemsToDelete[itemToDelete] );

				timeStamp = now;
			
				// Returns false once nothing is left available, but TickCharacterPool ignores the
				// result, so an empty pool stays in the dictionary.
				return Available != 0;	// Terminate the pool if all elements of the pool have been destroyed
			}

			return true;
		}

		public new GameObject Allocate(int argument)
		{
			// Every Allocate or Free restarts the idle clock, so a pool in regular use never
			// decays.
			timeStamp = GameCoreClient.pauseableFrameCount;
			return base.Allocate(argument);
		}

		public new void Free(GameObject argument)
		{
			timeStamp = GameCoreClient.pauseableFrameCount;
			base.Free(argument);
		}

		/// <summary>
		/// Shared scratch list across all DecayingAssetPool instances; it is filled by Resize and
		/// read straight after, so Tick must not run from more than one thread.
		/// </summary>
		static private List<GameObject> itemsToDelete = new List<GameObject>(10);
	
	}

	// defines types that can be pooled as items
	// must be of type PooledItemHandler
	//
	// example:
	//	type instantiation:
	//	 [SerializeField] pooledItemHandler boss1bullet;
	//
	//	how to instantiate:
	//	 GameCoreClient.PooledItemInstantiate( _PooledItemHandler, _Position, _rotation);
	
	public class ItemPool : ObjectPool<PooledItemHandler, int>
	{
		public ItemPool(System.Func<int, PooledItemHandler> factory, int argument = 0, int capacity = 0 ) : base(factory, argument, capacity ) 
		{
		}
	}
	
	public sealed class DecayingItemPool : ItemPool
	{
		private const int	halfLife = 900;
		public int			timeStamp;

		public DecayingItemPool(System.Func<int, PooledItemHandler> factory, int argument = 0, int capacity = 0) : base(factory, argument, capacity)
		{
			timeStamp = GameCoreClient.pauseableFrameCount;
		}

		public bool Tick()
		{
			int now = GameCoreClient.pauseableFrameCount;
			// Same decay rule as DecayingAssetPool: over 900 idle pauseable frames halves
			// capacity, with a floor of 1.
			int numHalfLivesElapsed = now - timeStamp;
			if ( numHalfLivesElapsed > halfLife )
			{
				Resize( Mathf.Max( Capacity / 2, 1 ), itemsToDelete );

				for ( int itemToDelete = 0; itemToDelete < itemsToDelete.Count; itemToDelete++ )
				{
					// A pooled handler may already have been destroyed by a scene unload, so
					// destroyed entries are logged and skipped instead of passed to Destroy.
					if (itemsToDelete[itemToDelete] == null || itemsToDelete[itemToDelete].gameObject == null )
					{
						Debug.LogError("Error trying to destroy a pooled item");
						continue;
					}
						
					GameObject.Destroy(itemsToDelete[itemToDelete].gameObject);
				}

				timeStamp = now;

				return Available != 0;	// Terminate the pool if all elements of the pool have been destroyed
			}
			
			return true;
		}

		public new PooledItemHandler Allocate(int argument)
		{
			timeStamp = GameCoreClient.pauseableFrameCount;
			return base.Allocate(argument);
		}

		public new void Free(PooledItemHandler argument)
		{
			timeStamp = GameCoreClient.pauseableFrameCount;
			base.Free(argument);
		}

		/// <summary>
		/// Shared scratch list for all DecayingItemPool instances, separate from the GameObject one
		/// because the element type differs.
		/// </summary>
		static private List<PooledItemHandler> itemsToDelete = new List<PooledItemHandler>(10);
	}
	
	
	private Dictionary< int, DecayingAssetPool >   characterPool            = new Dictionary< int, DecayingAssetPool>();
	public static Dictionary< int, DecayingAssetPool > CharacterPool                         { get { return MonoSingleton<GameCoreClient>.Instance.characterPool; } }

	private static GameObject Instantiator(int assetID)
	{
		return GameAssetDatabase.Instantiate(assetID) as GameObject;
	}
	
	public static GameObject PoolInstantiate( CharacterConfig characterConfig)
	{
		int							assetID		= characterConfig.asset;
		Dictionary< int,  DecayingAssetPool > characterPool = CharacterPool;

		DecayingAssetPool pool;
		if ( characterPool.TryGetValue(assetID, out pool) == false )
		{
			// Pools are created lazily per asset ID, with the asset ID also used as the factory
			// argument.
			pool = new DecayingAssetPool(Instantiator, assetID);
			
			characterPool.Add(assetID, pool);
		}
			
		GameObject boss = pool.Allocate(assetID);
		
		return boss;
	}


	public static void PoolDestroy(GameObject gameObject)
	{
		// Only objects with a CharacterBase are pooled; anything else is destroyed outright.
		CharacterBase characterBase = gameObject.GetComponent<CharacterBase>();
		if ( characterBase == null )
		{
			Destroy(gameObject);		// We don't pool non-character assets
			return;
		}
		
		// from the RuntimeCharacterInfo retrieve the CharacterConfig and unpack the asset
		int							assetID		= characterBase.m_CharacterConfig.asset;
		Dictionary< int,  DecayingAssetPool > characterPool = CharacterPool;
		
		DecayingAssetPool pool;
		// A character whose pool is gone, for instance after ResetPools replaced the dictionary
		// during a load, belongs to the old level and is destroyed with it.
		if ( characterPool.TryGetValue(assetID, out pool) == false )
		{
			Destroy(gameObject);
			return;
		}
		
		// Disable the character control - this keeps the character code that is running when the character
		// is active being executed when the obejct is pooled
		
		PlayerControl	player	= gameObject.GetComponent<PlayerControl>();
		if ( player != null )
			player.enabled = false;

		CombatNPCControl	combatNPC	= gameObject.GetComponent<CombatNPCControl>();
		if ( combatNPC != null )
			combatNPC.enabled = false;

		NonCombatNPCControl	interactiveNPC	= gameObject.GetComponent<NonCombatNPCControl>();
		if ( interactiveNPC != null )
			interactiveNPC.enabled = false;

		PetControl pet = gameObject.GetComponent<PetControl>();
		if ( pet != null )
			pet.enabled = false;

		// The include-inactive flag also disables VFX handlers on children that are already
		// inactive.
		VFXHandler [] vfxchildren = gameObject.GetComponentsInChildren<VFXHandler>(true);
		foreach(VFXHandler vfxchild in vfxchildren)
			vfxchild.enabled = false;			// vfxHandler remains active as that stops the coroutines updating

		// Deactivated only after the controls are disabled, so no control code runs on the object
		// while it sits in the pool.
		gameObject.SetActive(false);
		
		pool.Free(gameObject);		// return the character to the pool
		
	}
		
	public void TickCharacterPool()
	{
		// Tick must not add or remove pools, since that would invalidate this enumerator.
		var poolEnum = characterPool.GetEnumerator ();
		while (poolEnum.MoveNext ())
		{
			poolEnum.Current.Value.Tick();
		}
		
	}

	private Dictionary< int, DecayingItemPool >    objectPool             = new Dictionary< int, DecayingItemPool >();
	private Dictionary< int, ObjectPool<PooledItemHandler, int> >    audioPool              = new Dictionary< int, ObjectPool<PooledItemHandler, int> >();
    	
	public static Dictionary< int, DecayingItemPool >  ObjectPool                        { get { return MonoSingleton<GameCoreClient>.Instance.objectPool; } }
	public static Dictionary< int, ObjectPool<PooledItemHandler, int> >  AudioPool       { get { return MonoSingleton<GameCoreClient>.Instance.audioPool; } }

    private static PooledItemHandler PooledItemInstantiator(int assetID)
	{
		GameObject	gameObject	        = GameAssetDatabase.Instantiate(assetID) as GameObject;
		if ( gameObject == null )
		{
			Debug.LogError("PooledItemInstantiator: Failed to find assetID " + assetID);
			return null;
		}
		
		PooledItemHandler pooledItemHandler = gameObject.GetComponent<PooledItemHandler>();

		// On a missing component the instance is destroyed and null returned, so callers get null,
		// not a half-built item.
		if ( pooledItemHandler == null )
		{
			GameAsset asset = GameAssetDatabase.Asset(assetID);
			Debug.LogError("No PooledItemHandler component on asset " + asset.name );
			GameObject.DestroyImmediate(gameObject);
		}
		
		return pooledItemHandler;
	}
	

	private static PooledItemHandler PoolInstantiate( int assetID )
	{
		DecayingItemPool pool;
		if ( ObjectPool.TryGetValue(assetID, out pool) == false )
		{
			pool = new DecayingItemPool(PooledItemInstantiator, assetID);
			ObjectPool.Add(assetID, pool);
		}
		
		PooledItemHandler item = pool.Allocate(assetID);
		if ( item != null )
		{
			// set the asset so we free from the right pool
			item.AssetID        = assetID;
		}
		
		return item;	
	}
	
	public static PooledItemHandler PoolInstantiate( int AssetID, bool Activate = true, bool IgnoreLoadingCheck = false)
	{
		// While a level loads, requests return null unless IgnoreLoadingCheck is set, as the pools
		// are about to be replaced.
		if ( IgnoreLoadingCheck == false && isLoading )
			return null;

		PooledItemHandler	_PooledItemHandler    = PoolInstantiate(AssetID);
		
		if ( _PooledItemHandler != null )
		{		
			_PooledItemHandler.gameObject.SetActive(Activate);
		}
		
		return _PooledItemHandler;
	}

	public static PooledItemHandler PoolInstantiate( int AssetID, Vector3 Position, Quaternion Rotation, bool Activate = true, bool IgnoreLoadingCheck = false)
	{
		if ( IgnoreLoadingCheck == false && isLoading )
			return null;

		PooledItemHandler	_PooledItemHandler    = PoolInstantiate(AssetID);
		
		if ( _PooledItemHandler != null )
		{		
			_PooledItemHandler.transform.position = Position;
            _PooledItemHandler.transform.rotation = Rotation;
			
			_PooledItemHandler.gameObject.SetActive(Activate);
		}
		
		return _PooledItemHandler;
	}

	public static void PoolDestroy(PooledItemHandler _PooledItemHandler)
	{
		DecayingItemPool pool;
		// Items whose pool is gone, for example after ResetPools, are left as they are: neither
		// deactivated nor destroyed.
		if ( ObjectPool.TryGetValue(_PooledItemHandler.AssetID, out pool) )
		{
			_PooledItemHandler.gameObject.SetActive( false );
			
			pool.Free(_PooledItemHandler);
		}
	}
	
	// Audio pool - same as above main pool but wont delete items
	public static PooledItemHandler AudioPoolInstantiate(int AssetID, bool Activate = true)
	{
		ObjectPool<PooledItemHandler, int> pool;
		if ( AudioPool.TryGetValue(AssetID, out pool) == false )
		{
			// Audio pools never decay and are not cleared by ResetPools, so audio items last
			// across loads; their root is kept by DontDestroyOnLoad.
			pool = new ObjectPool<PooledItemHandler, int>(PooledItemInstantiator, AssetID, 0);
			AudioPool.Add(AssetID, pool);
		}
		
		PooledItemHandler item = pool.Allocate(AssetID);
		if ( item != null )
		{
			// set the asset so we free from the right pool
			item.AssetID = AssetID;
			item.gameObject.SetActive( Activate );
		}
		
		return item;
	}
	
	public static void AudioPoolDestroy(PooledItemHandler _PooledItemHandler)
	{
		ObjectPool<PooledItemHandler, int> pool;
		if ( AudioPool.TryGetValue(_PooledItemHandler.AssetID, out pool) )
		{
			_PooledItemHandler.gameObject.SetActive( false );
			
			pool.Free(_PooledItemHandler);
		}
	}
	
	public void TickItemPool()
	{
		var poolEnum = objectPool.GetEnumerator ();
		while (poolEnum.MoveNext ()) {
			poolEnum.Current.Value.Tick();
		}
	}

	private Dictionary<int, AssetPool>           lylatWarsCharacterPool = new Dictionary<int, AssetPool>();
	public static Dictionary<int, AssetPool> FlightMiniGameCharacterPool { get { return MonoSingleton<GameCoreClient>.Instance.lylatWarsCharacterPool; } }
	
	
	public static GameObject PoolInstantiate( FlightMiniGameCharacterConfig characterConfig)
	{
		int							assetID		= characterConfig.asset;
		Dictionary< int, AssetPool > characterPool = FlightMiniGameCharacterPool;
		
		AssetPool pool;
		if ( characterPool.TryGetValue(assetID, out pool) == false )
		{
			pool = new AssetPool(Instantiator, assetID);
			
			characterPool.Add(assetID, pool);
		}
		
		GameObject boss = pool.Allocate(assetID);
		
		return boss;
	}


	public static void PoolDestroy(FlightMiniGameEnemyControl EnemyControl)
	{
		// from the RuntimeCharacterInfo retrieve the CharacterConfig and unpack the asset
		int							assetID		= EnemyControl.CharacterConfig().asset;
		Dictionary< int, AssetPool > characterPool = FlightMiniGameCharacterPool;
		
		AssetPool pool;
		if ( characterPool.TryGetValue(assetID, out pool) == false )
		{
			pool = new AssetPool(Instantiator, assetID);
			
			characterPool.Add(assetID, pool);
		}

		EnemyControl.gameObject.SetActive(false);
		
		pool.Free(EnemyControl.gameObject);		// return the character to the pool

	}
	
	#region PoolMaintenance
	/// <summary>
	/// Called occasionally during GameCore.
	/// </summary>
	public void UpdatePools()
	{
		// Pausing freezes the item pool update.
		if (!m_IsPaused)
			pauseableFrameCount++;
		
		TickCharacterPool();
		TickItemPool();
	}
	
	public static void ResetPools()
	{
		// Only the decaying character, item and flight minigame pools are replaced; the audio pool
		// is kept.
		MonoSingleton< GameCoreClient >.Instance.characterPool       = new Dictionary< int,  DecayingAssetPool >();
		MonoSingleton< GameCoreClient >.Instance.objectPool          = new Dictionary< int, DecayingItemPool >();
		MonoSingleton< GameCoreClient >.Instance.lylatWarsCharacterPool = new Dictionary< int, AssetPool >();

		VFXTrail.ResetPools();

    }

	#endregion
	#endregion
	
	#region ZoneEntryPoints
	public ZoneEntryPoint	m_DefaultZoneEntryPoint;
	public List<ZoneEntryPoint>		m_ZoneEntryPoints;
	public Dictionary<string, ZoneEntryPoint>	m_ZoneEntryPointLookup = new Dictionary< string, ZoneEntryPoint >();
	
	public static ZoneEntryPoint DefaultZoneEntryPoint()
	{
		return MonoSingleton<GameCoreClient>.Instance.m_DefaultZoneEntryPoint;
	}
	
	public static void InitialiseZoneEntryPoints()
	{
		MonoSingleton<GameCoreClient>.Instance._InitialiseZoneEntryPoints();
	}
	
	public void _InitialiseZoneEntryPoints()
	{
		m_ZoneEntryPoints    = RuntimeSceneUtil.GetComponents<ZoneEntryPoint>(false);
		
		m_ZoneEntryPointLookup.Clear();
		// Entry point names must be unique, since a duplicate name makes Dictionary.Add throw. If
		// several carry the Default flag, the last one wins.
		for ( int zoneEntryPointIndex = 0, numZoneEntryPoints = m_ZoneEntryPoints.Count; zoneEntryPointIndex < numZoneEntryPoints; zoneEntryPointIndex++ )
		{
			m_ZoneEntryPointLookup.Add(m_ZoneEntryPoints[zoneEntryPointIndex].name, m_ZoneEntryPoints[zoneEntryPointIndex]);
			if ( (m_ZoneEntryPoints[zoneEntryPointIndex].m_Flags & ZoneEntryPoint.Flags.Default) != 0 )
				m_DefaultZoneEntryPoint = m_ZoneEntryPoints[zoneEntryPointIndex];
		}
		
		// An empty scene list makes this index fail; it also requires CharacterClient to be set.
		if ( m_DefaultZoneEntryPoint == null )
		{
			Debug.LogError("No default zone entry point, setting to the first in the list.");
			// A default left from an earlier scene is never cleared here, so it is replaced only
			// when the new scene has a flagged entry point.
			m_DefaultZoneEntryPoint = m_ZoneEntryPoints[0];
		}
		
		// An empty or unknown stored entry point name is replaced with the default's name, so
		// later lookups always find a match.
		if ( StringExt.IsNullOrEmpty(CharacterClient.m_CurrentZoneEntryPoint.Value) || !m_ZoneEntryPointLookup.ContainsKey(CharacterClient.m_CurrentZoneEntryPoint.Value) )
			CharacterClient.m_CurrentZoneEntryPoint.Value = m_DefaultZoneEntryPoint.name;
		
	}
	
	public static ZoneEntryPoint GetCurrentZoneEntryPoint()
	{
		return GetZoneEntryPoint(CharacterClient.m_CurrentZoneEntryPoint.Value);
	}
	
	public static ZoneEntryPoint GetZoneEntryPoint(string Name)
	{
		// Both an empty name and an unknown name fall back to the default entry point.
		ZoneEntryPoint ZoneEntryPoint = MonoSingleton<GameCoreClient>.Instance.m_DefaultZoneEntryPoint;
		if ( !Name.IsNullOrEmpty() )
		{
			if ( !MonoSingleton<GameCoreClient>.Instance.m_ZoneEntryPointLookup.TryGetValue(Name, out ZoneEntryPoint) )
				return MonoSingleton<GameCoreClient>.Instance.m_DefaultZoneEntryPoint;
		}
		return ZoneEntryPoint;
	}
	#endregion
	

	#region unity calls
	void Awake()
	{

		// Load databases from assets bundles
		textDatabase		= TextDatabase.Load(TextDatabase.Language.English);
		gameAssetDatabase	= GameAssetDatabase.CreateFrom("GameAssets");
		projectileDatabase	= ProjectileDatabase.CreateFrom("Projectiles");
		animationDatabase	= AnimationDatabase.CreateFrom("Animations");
		uiDatabase			= StatUIDatabase.CreateFrom("StatUIDetails");
		tutorialDatabase	= TutorialDatabase.CreateFrom("Tutorials");
		talentDatabase      = TalentDatabase.CreateFrom("Talents");
		audioDatabase       = AudioDatabase.CreateFrom("AudioDefinitions");
		audioDatabase.LoadMixers();
        toyAudioDatabase    = ToyAudioDatabase.CreateFrom("ToyAudio");
        arDatabase          = ARDatabase.CreateFrom("ARConfig");

		audioManager = new GameAudioManager();		

		effectsManager = new EffectsManager();
		effectsManager.Initialise();

		m_ModuleEffectObjectManager = new ModuleEffectObjectManager();
		
		m_AbilityManager = new AbilityManager();
		m_AbilityManager.Initialise();
		// Create and initialise any other managers core to the running of the game
		inputHub = new InputHub();
		inputHub.Initialise();

		m_CombatManager = new CombatManager();
		
		m_NPCManager    = new NPCManager();
		m_NPCManager.Initialise();
		
		m_MiniGameRewardsManager = new MiniGameRewardsManager();

		// The loading screen must exist before any PreLoad call can show it.
		InitialiseLoader();

		Object canvasPrefab = Resources.Load("PopupCanvas");
		Instantiate(canvasPrefab, this.transform, false);

		Object fade_canvasPrefab = Resources.Load("FaderCanvas");
		Instantiate(fade_canvasPrefab, this.transform, false);
	}

	void OnEnable()
	{
		// Set in OnEnable, so it is applied again each time this object is re-enabled.
		Application.targetFrameRate = 60;
	}

	void Start()
	{
		// Audio manager and rewards start in Start, after every Awake has run.
		audioManager.Initialise();
		m_MiniGameRewardsManager.Initialise();
	}

	private int touchcooldown;

	void Update()
	{
		InputHub inputHub = this.inputHub;

		// set it to false by default, its up to others to consume the input later in the frame
		inputHub.inputEaten     = false;
		
		// hax to allow input processing over the UI (normally inputs get eaten at this level
		bool    touchDown = inputHub.GetTouchDown(false);
		bool    touchUp   = inputHub.GetTouchUp(false);
		bool    touching  = inputHub.GetTouch();

		// input touch has been detected
		if ( touchDown || touchUp || touching )
		{
			// Not sure about this line of code.  As far as we understand it, it cancels any currently 
			// ongoing interaction.
			if ( Camera.main == null || inputHub.IsTouchOverUI() )
			{
				inputHub.inputEaten       = InteractableItem.CancelInteraction();
			}
			else
			{
				// First see if the player is dead.  If so, then it doesn't make sense to allow the player
				// to try an interaction as he is unable to move there.
				PlayerBase playerBase = PlayerBase.Player;
				// Being in combat counts the same as being dead here, so touches during combat
				// cancel interactions instead of starting one.
				bool playerDead			    = playerBase != null ? playerBase.CombatHandler().IsInCombat() | playerBase.IsDead() : false;
				if (playerDead)
				{
					// Player is dead, so we cancel the interaction so that the death interaction pop-up can
					// take preference.
					InteractableItem.CancelInteraction();
				}
				else
				{
					if (touchDown || touching)
					{
						// if input has been detected over valid area, check for interactableItems at the point we touched				
						Ray ModelRay            = Camera.main.ScreenPointToRay(inputHub.GetTouchPosition());
							
						RaycastHit  TerrainhitInfo = new RaycastHit();
						// If the ray misses the terrain within 200 units, its far end 200 units
						// away is used so interactables along the ray can still be found.
						Vector3     finalPos = ModelRay.origin + ModelRay.direction * 200.0f;  // spoof a ray endpoint if its not hit the ground

						if( PhysicsUtil.RayCast(ModelRay.origin, ModelRay.direction, Layers.TerrainMask, 200.0f, out TerrainhitInfo) == true )
						{
							finalPos = TerrainhitInfo.point;
						}
						
						IInteractable interactable;
						if ( InteractableItem.CheckInteractables(ModelRay.origin, finalPos, out interactable) )
						{
							// Only a fresh touch starts an interaction; a held touch over an
							// interactable just keeps the input eaten.
							if ( touchDown )
								InteractableItem.Interact(interactable);
							
							inputHub.inputEaten   = true;
						}
						else
						{
							InteractableItem.CancelInteraction();
						}
					}
					else if ( touchUp )
					{
						inputHub.inputEaten   = InteractableItem.EndInteraction();
					}
				}
			}
		}
		else			// force the interacables canceling into a state of canceling even if not yet null
		{
			inputHub.inputEaten   = InteractableItem.CancelInteraction();    
		}
		
		// This runs after the interaction checks, so it overrides whatever inputEaten they set.
		if ( IsGamePaused() )
		{
			// Eating input for two more frames after a pause stops the touch that closed the pause
			// from reaching the world.
			touchcooldown = 2;
		}
		
		if ( touchcooldown > 0 )
		{
			inputHub.inputEaten = true;
			touchcooldown--;
		}

		effectsManager.Update();
		m_CombatManager.Update();
		UpdatePools();
	}
	#endregion

#region Server Global Managers
	
	private UserDailyRewardsClient	userDailyRewards;
	public static UserDailyRewardsClient	UserDailyRewards	
	{
		get 
		{
			return MonoSingleton<GameCoreClient>.Instance.userDailyRewards;
		} 
		set
		{
			MonoSingleton<GameCoreClient>.Instance.userDailyRewards	= value;
		} 
	}


	private UserClient		userClient;
	public static UserClient UserClient
	{
		get 
		{
			return MonoSingleton<GameCoreClient>.Instance.userClient;
		} 
		set
		{
			MonoSingleton<GameCoreClient>.Instance.userClient	= value;
		} 
	}

	private UserProfileClient		userProfile;
	public static UserProfileClient UserProfile
	{
		get 
		{
			return MonoSingleton<GameCoreClient>.Instance.userProfile;
		} 
		set
		{
			MonoSingleton<GameCoreClient>.Instance.userProfile	   = value;
		} 
	}
	
	private CharacterClient		characterClient;
	public static CharacterClient CharacterClient
	{
		get 
		{
			return MonoSingleton<GameCoreClient>.Instance.characterClient;
		} 
		set
		{
			MonoSingleton<GameCoreClient>.Instance.characterClient	   = value;
		} 
	}
	
	// always persists in level loads
	private PlayerStateClient		playerStateClient;
	public static PlayerStateClient PlayerStateClient
	{
		get 
		{
			return MonoSingleton<GameCoreClient>.Instance.playerStateClient;
		} 
		set
		{
			MonoSingleton<GameCoreClient>.Instance.playerStateClient	   = value;
		} 
	}
	
	// always persists in level loads
	private PlayerInventoryClient		playerInventoryClient;
	public static PlayerInventoryClient  PlayerInventoryClient
	{
		get 
		{
			return MonoSingleton<GameCoreClient>.Instance.playerInventoryClient;
		} 
		set
		{
			MonoSingleton<GameCoreClient>.Instance.playerInventoryClient	   = value;
		}
	}
	
	// always persists in level loads
	private UserInventoryClient		userInventoryClient;
	public static UserInventoryClient  UserInventoryClient
	{
		get 
		{
			return MonoSingleton<GameCoreClient>.Instance.userInventoryClient;
		} 
		set
		{
			MonoSingleton<GameCoreClient>.Instance.userInventoryClient	   = value;
		}
	}
	#endregion
	
	#region Splitscreen
	private bool	m_IsSplitScreen;
	public static bool IsSplitScreen
	{
		get
		{
			return MonoSingleton<GameCoreClient>.Instance.m_IsSplitScreen;
		}
		set
		{
			MonoSingleton<GameCoreClient>.Instance.m_IsSplitScreen = value;
		}
	}
	
	public static bool IsInMainGame()
	{
		return MonoSingleton<GameCoreClient>.Instance.characterClient != null;
	}
	#endregion
	
	#region Camera
	
	[SerializeField] private GameCameraNew		m_GameCamera;
	
	public static GameCameraNew GameCamera 
	{
		get
		{
			return MonoSingleton<GameCoreClient>.Instance.m_GameCamera; 
		}
		set
		{
			MonoSingleton<GameCoreClient>.Instance.m_GameCamera = value; 
		}
	} 
	#endregion
	
	#region Pausing
	private bool	m_IsPaused;
	
	public static void PauseGame(bool Pause)
	{
		if ( MonoSingleton<GameCoreClient>.Instance.m_IsPaused == Pause )
			return;		// no state change
		
		// Only a real state change raises the event and clears input axes.
		MonoSingleton<GameCoreClient>.Instance.m_IsPaused = Pause;
			
        GameEventManager.OnPauseStateChanged.Invoke(Pause);
		
		// Prevent accumulated input state to hit the game when we come out of pausing
		Input.ResetInputAxes();
	}
	
	public static bool IsGamePaused()
	{
		return MonoSingleton<GameCoreClient>.Instance.m_IsPaused;
	}
	#endregion
	
	
	#region ScreenCulling

	private GameObject instancedObjectRoot;
	private GameObject instanceNPCRoot;
	private GameObject instancedAudioRoot;

	public static Transform InstancedObjectRoot
	{
		get
		{
			GameObject root = MonoSingleton<GameCoreClient>.Instance.instancedObjectRoot;
			if (root == null)
			{
				root = new GameObject("** Instanced Objects **");
				
				MonoSingleton<GameCoreClient>.Instance.instancedObjectRoot = root;
			}
			return root.transform;
		}
	}

	public static Transform InstancedNPCRoot
	{
		get
		{
			GameObject root = MonoSingleton<GameCoreClient>.Instance.instanceNPCRoot;
			if (root == null)
			{
				root = new GameObject("** NPCs **");
				
				MonoSingleton<GameCoreClient>.Instance.instanceNPCRoot = root;
                // The NPC root is placed under the object root, so it goes with that root on scene
                // unload.
                MonoSingleton<GameCoreClient>.Instance.instanceNPCRoot.transform.SetParent(InstancedObjectRoot, false);
            }
			return root.transform;
		}
	}

	public static Transform InstancedAudioRoot
	{
		get
		{
			GameObject root = MonoSingleton<GameCoreClient>.Instance.instancedAudioRoot;
			if (root == null)
			{
				root = new GameObject("** Audio **");
				
				// Audio objects outlive scene loads, unlike the object and NPC roots, which the
				// next single-mode load destroys and this code then rebuilds on demand.
				DontDestroyOnLoad(root);

				MonoSingleton<GameCoreClient>.Instance.instancedAudioRoot = root;
			}
			return root.transform;
		}
	}
#endregion
	
	#region Game Triggers

	// GameTrigger pool
	private BaseObjectPool<LinkedListNode<GameTrigger>> gameTriggerPool = new BaseObjectPool<LinkedListNode<GameTrigger>>(() => { return new LinkedListNode<GameTrigger>((GameTrigger)null); }, 64 );
	
	public static BaseObjectPool<LinkedListNode<GameTrigger>> GameTriggerPool { get { return MonoSingleton<GameCoreClient>.Instance.gameTriggerPool; } }

	
	
	
	private Dictionary<Collider, GameTriggerList> colliderToTriggerList = new Dictionary<Collider, GameTriggerList>(16);

	public static void Register(Collider collider, GameTriggerList character)
	{
		Dictionary<Collider, GameTriggerList> map = MonoSingleton<GameCoreClient>.Instance.colliderToTriggerList;
		// First registration wins; a later call for the same collider is ignored, not overwritten.
		if (map.ContainsKey(collider) == false)
		{
			map.Add(collider, character);
		}
	}
	public static void UnRegister(Collider collider)
	{
		Dictionary<Collider, GameTriggerList> map = MonoSingleton<GameCoreClient>.Instance.colliderToTriggerList;
		map.Remove(collider);
	}

	public static GameTriggerList TriggerList(Collider collider)
	{
		Dictionary<Collider, GameTriggerList> map = MonoSingleton<GameCoreClient>.Instance.colliderToTriggerList;
		GameTriggerList list;
		map.TryGetValue(collider, out list);
		return list;
	}
	
#endregion


	public enum DeviceSpec
	{
		Low,
		Medium,
		High
	}
	
	public static GameCoreClient.DeviceSpec Device
	{
		get
		{
			// Reported in megabytes: up to 512 is Low, up to 1024 is Medium, and anything above is
			// High.
			int ram = UnityEngine.SystemInfo.systemMemorySize;
			// iPhone 4
			if ( ram <= 512 )
			{
				return DeviceSpec.Low;
			}
			// iPhone 4S
			else if ( ram <= 1024 )
			{
				return DeviceSpec.Medium;
			}
			// iPhone 5/5S, iPad3 and above.
			else
			{
				return DeviceSpec.High;
			}
		}
	}
	
	
	#region End of Game
	public void ExitMinigame()
	{
		var client = GameCoreClient.CharacterClient;

		// If the character is there, transition to the zone.
		if (client != null)
		{
		    var minigameMap = currentMap as MiniGameDefinition; 

		    // Find out which zone to go back to and take a note of its
		    // entry point... We'll transition to it (rather than send the
		    // message to the server and let it tell us where to go).
		    var zoneId = client.CurrentMapID;
		    var entryPoint = client.m_CurrentZoneEntryPoint.Value;
    
		    // If the map specifies a particular zone to go back to, then go
		    // back there specifically, possibly with an overridden entry
		    // point.
		    if (minigameMap.m_ExitMapID != 0) 
		    {
			    zoneId = minigameMap.m_ExitMapID;
			    if (StringExt.IsNullOrEmpty(minigameMap.m_EntryPointName))
			    {
				    entryPoint = string.Empty;
			    }
			    else
			    {
				    entryPoint = minigameMap.m_EntryPointName;
			    }
            }
 
		    TransitionToZone(zoneId, entryPoint);
		}
        else
        {
			// With no character there is no zone to return to, so the game goes back to the front
			// end.
			QuitToTitle();
        }
	}
	#endregion
}
