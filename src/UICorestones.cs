using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UICorestones : MonoBehaviour
{
	// object handles
	public GameObject m_corestoneHelpRoot;
	public GameObject m_corestoneOverviewRoot;
	public GameObject m_corestoneDetailsRoot;	
	public GameObject m_corestoneUnlockRoot;
	public GameObject m_corestoneProgressRoot;
		
	public ToggleGroup m_togglegroup;																															// group that the corestonitems define.
	
	public GameObject m_corestoneContentRoot;																													// parent to all of the corestone item prefabs
	public GameObject m_corestoneItemPrefab;																													// corestoneitemprefab.

	//====
	public Text m_overviewCorestonename;
	
	/// <summary>
	/// One entry per stat slot, indexed like m_statinfo.
	/// </summary>
	public Text[] m_overviewStatsStrings;																														// 6 stats.
	/// <summary>
	/// Entries are 0 for rarity, 1 for current power and 2 for potential power.
	/// </summary>
	public Text[] m_overviewOtherStrings;																														// 0=rarity, 1=currentpower, 2=potentialpower
	
	//====

	public ToggleGroup m_progresstogglegroup;																													// group that the corestonitems define.
	
	public GameObject m_progressTier2Available;																													// progress panel change based on how many tiers...
	public GameObject m_progressTier2Unavailable;

	public GameObject m_progressTier3Available;
	public GameObject m_progressTier3Unavailable;

	/// <summary>
	/// These arrays are indexed in parallel with m_progressToggles2, so both must have the same
	/// length.
	/// </summary>
	public Toggle[] m_progressToggles1;																															// 6 stat buttons...
	public Toggle[] m_progressToggles2;																															// 6 stat buttons...

	public GameObject[] m_progressLocks;																														// 6 locks...
	
	public UISplineSprite[] m_progressTierfills1;																												// 3 tier fills
	public UISplineSprite[] m_progressTierfills2;																												// 3 tier fills

	public Image[] m_Icons1;																																	// 6 icons for the first set
	public Image[] m_Icons2;																																	// 6 icons for the setof toggles that are shown when unavailable
	//====
	
	public Button m_detailsAddFragmentsButton;																													
	public Button m_detailsAddFragmentsButton10;																													
	
	public Text m_detailsCorestoneName;
	public Text m_detailsStatName;
	public Text m_detailsStatDescription;
	public Text m_detailsPowerValue;	
	public Text m_detailsFragmentsValue;
	//====
	
	public Button m_unlockUnlockStatButton;
	
	public Text m_unlockCorestoneName;
	public Text m_unlockStatName;
	public Text m_unlockStatDescription;	
	public Text m_unlockFragmentLimit;
	//====

	public Button m_revertButton;
	public Button m_recycleButton;
	public Button m_rerollButton;
	//====
	
	//====
	GameObject[] m_corestoneItems;																																// our 'bag' of items...
	List<int> m_corestones = new List<int>();																													// store the current corestone list...
	//====
	
	int m_selectedcorestoneID;																																	// the selected corestone ID
	int m_selectedcorestoneCurrency;																															// cached the currency for the selected corestone...
	string m_selectedcorestonename;																																// cached the name of the corestone...
	/// <summary>
	/// Values of 2 or 3 show the matching tier sections as available.
	/// </summary>
	int m_selectedcorestonetiers = 1;																															// the tiers of the selected corestone...
	int m_selectedstat;																																			// the selected stat...
	//====
	struct StatInfo
	{
		public bool locked;																																		// stat is locked or not...
		public bool unavailable;																																// stat is unavailable or not...
		public string name;																																		// the soon to be added names or strings for the stats...
		public string description;																																// the placeholder string for the stat description
		
		public int power;																																		// the actual current stat...(base + spent)
		
		public int maxshards;																																	// max number of shards to allow for this stat.
		public int shardsspent;																																	// total shards spent...
		
		public int moduleID;																																	// external dependency

		public int tierindex;																																	// for locate stat during spending shards...
		public int statindex;																																	// for locate stat during spending shards...
		
		public Sprite icon;																																		// the icon for the stat...
		
		public bool canspendfragmentsonstat;																													// cached state for allowing the players to apply shards...
		public bool canunlock;																																	// a stat can be unlocked and applied...
	}

	/// <summary>
	/// There are six flat stat slots, filled in tier order by CacheStatInfo.
	/// </summary>
	StatInfo[] m_statinfo = new StatInfo[6];
	float[] m_tiervals = new float[3];																															// overall tier values from 0-1f;
	int[] m_tiertotals = new int[3];																															// overall number of shards spent in each tier
	//===================================================================================================================
	private void Start()
	{
	}




	//===================================================================================================================

	//===================================================================================================================
	public void OnEnable()
	{
		// add button press listeners..
		m_detailsAddFragmentsButton.onClick.AddListener(SpendFragments);
		m_detailsAddFragmentsButton10.onClick.AddListener(SpendFragments10);
		
		m_revertButton.onClick.AddListener(RevertCorestone);
		m_recycleButton.onClick.AddListener(RecycleCorestone);
		// Nothing in this class ever makes reroll interactable.
		m_rerollButton.interactable = false;						// reroll is disabled...
		
		// for unlocking the stats
		m_unlockUnlockStatButton.onClick.AddListener(UnlockStat);
		
		// data driven UI.
		for(int i=0;i<m_progressToggles1.Length;++i)
		{
			Toggle toggle1 = m_progressToggles1[i];
			toggle1.onValueChanged.AddListener(onProgressToggle);
			
			Toggle toggle2 = m_progressToggles2[i];
			toggle2.onValueChanged.AddListener(onProgressToggle);
		}
		
		// setup...
		m_corestones = CreateCorestoneList();
		CreateCorestoneObjects();
		EnableCorestones();								// and then setup the toggles etc...
		
		// The selection is reset on every enable. The toggles are then cleared so no stone looks
		// picked.
		m_selectedcorestoneID = 0;						// always wipes the chosen corestone out..
		// Clearing the group can fire onToggle with false, which only shows help.
		m_togglegroup.SetAllTogglesOff();
		
		ShowHelp(true);
		
		// want to update if any corestones have changed...
		GameEventManager.OnInventoryChanged.AddListener(OnInventoryChanged);
	}
	//===================================================================================================================
	public void OnInventoryChanged(CharacterBase _CharacterBase)
	{
		// Inventory changes for any character other than the local player are ignored.
		if(PlayerBase.Player == _CharacterBase)
		{
			// see if we need to refresh...
			bool bRefresh = false;
			
			// The lists are compared position by position, so the same stones in a different order
			// also trigger a rebuild.
			List<int> templist = CreateCorestoneList();
			if(templist.Count != m_corestones.Count)
				bRefresh = true;
			else
			{
				for(int i=0;i<templist.Count;++i)
				{
					if(templist[i] != m_corestones[i])
						bRefresh = true;
				}
			}

			// if we need to refresh...
			if(bRefresh)
			{
				Debug.Log("Corestone list changed...");
				m_corestones = templist;
				CreateCorestoneObjects();
				EnableCorestones();
				
				// after rebuilding the list we need to refresh the 
				RefreshSelectedCoreStone();

				// need to refresh any cached corestone states etc and the screens...
				Refresh();
			}
		}
	}

	//===================================================================================================================
	public void RefreshSelectedCoreStone()
	{
		// see if we have a selected stone...
		bool bNoStone = true;
		// ID 0 means no stone is selected. It is also the value used for an empty socket.
		if(m_selectedcorestoneID != 0)
		{
			for(int i=0;i<m_corestones.Count;++i)
			{
				if(m_corestones[i] == m_selectedcorestoneID)
					bNoStone = false;
			}
		}

		// if there is no stone we revert back to the start after lightstones have been added...
		if(bNoStone)
		{
			// kill the selection and show help...
			m_selectedcorestoneID = 0;
			m_togglegroup.SetAllTogglesOff();
			ShowHelp(true);
		}
		else
		{
			// make the correct toggle selected
			for(int i=0;i<m_corestones.Count;++i)
			{
				// set the toggle state for the selected stone.
				UICorestoneItem uiitem = m_corestoneItems[i].GetComponent<UICorestoneItem>();
				if(uiitem.m_ItemID == m_selectedcorestoneID)
				{
					Toggle toggle = m_corestoneItems[i].GetComponent<Toggle>();
					toggle.isOn = true;
				}
			}
		}		
	}
	//===================================================================================================================
	public void OnDisable()
	{
		// Every listener added in OnEnable is removed here, so re-enabling the screen does not
		// subscribe twice.
		GameEventManager.OnInventoryChanged.RemoveListener(OnInventoryChanged);
	
		// remove button press listeners..
		m_detailsAddFragmentsButton.onClick.RemoveListener(SpendFragments);
		m_detailsAddFragmentsButton10.onClick.RemoveListener(SpendFragments10);
		m_revertButton.onClick.RemoveListener(RevertCorestone);
		m_recycleButton.onClick.RemoveListener(RecycleCorestone);
		
		// for unlocking the stats...
		m_unlockUnlockStatButton.onClick.RemoveListener(UnlockStat);
		
		// data driven UI
		for(int i=0;i<m_progressToggles1.Length;++i)
		{
			Toggle toggle1 = m_progressToggles1[i];
			toggle1.onValueChanged.RemoveListener(onProgressToggle);
			
			Toggle toggle2 = m_progressToggles2[i];
			toggle2.onValueChanged.RemoveListener(onProgressToggle);
		}
		
		// cleanup..
		DestroyCorestoneObjects();
	}
	//===================================================================================================================
	private void EnableCorestones()
	{
		for(int i=0;i<m_corestones.Count;++i)
		{
			UICorestoneItem uicoreitem = m_corestoneItems[i].GetComponent<UICorestoneItem>();
			uicoreitem.m_ItemID = m_corestones[i];
			UIHelpers.ShowGameObject(m_corestoneItems[i], true);
			Toggle toggle = m_corestoneItems[i].GetComponent<Toggle>();
			toggle.isOn = false;
		}
	}
	//===================================================================================================================
	public void DestroyCorestoneObjects()
	{
		if(m_corestoneItems != null)
		{
			for(int i=0;i<m_corestoneItems.Length;++i)
				Destroy(m_corestoneItems[i]);
				
			m_corestoneItems = null;
		}
	}
	//===================================================================================================================
	private void CreateCorestoneObjects()
	{
		// Any old item objects are destroyed first, so a rebuild never leaves stale entries in the
		// content root.
		if(m_corestoneItems != null)
			DestroyCorestoneObjects();
			
		// 'extra' memory use until release to free up is okay... too much prefab swapping shenanigans...
		int numitems = m_corestones.Count;
		m_corestoneItems = new GameObject[numitems];
		
		for(int i=0;i<numitems;++i)
		{
			GameObject gameobject = GameObject.Instantiate(m_corestoneItemPrefab);
			gameobject.transform.SetParent(m_corestoneContentRoot.transform);
			gameobject.transform.localScale = Vector3.one;
			gameobject.transform.localPosition = Vector3.zero;
			gameobject.name = "CorestoneItem" + i;

			// link up the corestone to the game object...
			UICorestoneItem uicoreitem = gameobject.GetComponent<UICorestoneItem>();
			// The ID stays 0 until EnableCorestones binds each object to a stone.
			uicoreitem.m_ItemID = 0;
			
			Toggle toggle = gameobject.GetComponent<Toggle>();
			toggle.onValueChanged.AddListener(onToggle);
			toggle.group = m_togglegroup;
			
			// The object starts inactive. EnableCorestones shows it once it is bound.
			gameobject.SetActive(false);

			m_corestoneItems[i] = gameobject;
		}
	}
	//===================================================================================================================

	//===================================================================================================================
	public void onToggle(bool bToggle)
	{
		if(bToggle)
		{
			// The group reports the toggle that is now on. Its object is then matched against the
			// item list to find the stone ID.
			Toggle useToggle = m_togglegroup.ActiveToggles().FirstOrDefault();
			if(useToggle != null)
			{
				for(int i=0;i<m_corestoneItems.Length;++i)
				{
					if(useToggle.gameObject == m_corestoneItems[i])
					{
						m_selectedcorestoneID = m_corestones[i];
						
						// The stat selection from the previous stone is cleared before its panels
						// are filled for the new one.
						ClearProgressToggles();						
						ShowOverview(true);
						ShowProgress(true);
						Refresh();
						
						return;
					}
				}
			}
		}
		else
		{
			ShowHelp(true);
		}
	}
	//===================================================================================================================
	public void ShowHelp(bool bShow)
	{
		UIHelpers.ShowGameObject(m_corestoneHelpRoot, bShow);
		if(bShow)
		{
			ShowOverview(false);
			ShowDetails(false);
			ShowUnlock(false);
			ShowProgress(false);
		}
	}
	//===================================================================================================================
	public void ShowOverview(bool bShow)
	{
		UIHelpers.ShowGameObject(m_corestoneOverviewRoot, bShow);
		if(bShow)
		{
			// Passing false here does not call back into ShowOverview, so the mutual hiding does
			// not recurse.
			ShowHelp(false);
			ShowDetails(false);
			ShowUnlock(false);
		}
	}
	//===================================================================================================================
	public void ShowDetails(bool bShow)
	{
		UIHelpers.ShowGameObject(m_corestoneDetailsRoot, bShow);
		if(bShow)
		{
			ShowHelp(false);
			ShowOverview(false);
			ShowUnlock(false);
			
			// The details panel refills itself every time it is shown, so it reflects the newly
			// picked stat.
			SetupDetailsPanel();
		}
	}
	//===================================================================================================================
	public void ShowUnlock(bool bShow)
	{
		UIHelpers.ShowGameObject(m_corestoneUnlockRoot, bShow);
		if(bShow)
		{
			ShowHelp(false);
			ShowOverview(false);
			ShowDetails(false);
			
			SetupUnlockPanel();
		}		
	}
	//===================================================================================================================
	public void ShowProgress(bool bShow)
	{
		UIHelpers.ShowGameObject(m_corestoneProgressRoot, bShow);
		// Hiding the progress panel also drops the selected stone. ShowHelp(true) always comes
		// through here, so showing help always clears the selection.
		if(!bShow)
		{
			m_selectedcorestoneID = 0;
		}
		
		RefreshRevertRecycleButtons();
	}
	//===================================================================================================================
	public void RefreshRevertRecycleButtons()
	{
		// This is slightly ugly and messy but... ;)
		bool bCanRevert = false;
		bool bCanRecycle = false;
		if(m_selectedcorestoneID != 0)
		{
			// the selected stone should exist if we can revert or recycle
			CorestoneItem corestone = GameCoreClient.UserInventoryClient.GetItem(m_selectedcorestoneID) as CorestoneItem;
			if(corestone != null)
			{
				// Recycling only needs the stone to exist in the inventory.
				bCanRecycle = true;	// always possible to recycle a stone...

				// for reverting a corestone, need to have spent some shards or gotten some charges...
				if(corestone.GetTotalChargestonesInCorestone() > 0 || corestone.GetTotalFragmentsInCorestone() > 0)
					bCanRevert = true;
			}
		}
		
		m_recycleButton.interactable = bCanRecycle;
		m_revertButton.interactable = bCanRevert;
	}
	//===================================================================================================================
	private List<int> CreateCorestoneList()
	{
		List<int> newcorestonelist = new List<int>();		
		newcorestonelist.Clear();
		
		// add the corestones from the equippped armour...
		AddArmourCorestone(newcorestonelist, InventorySlot.Head);
		AddArmourCorestone(newcorestonelist, InventorySlot.Chest);
		AddArmourCorestone(newcorestonelist, InventorySlot.Legs);
		AddArmourCorestone(newcorestonelist, InventorySlot.LeftHand);
		AddArmourCorestone(newcorestonelist, InventorySlot.RightHand);
		
		// add the corestones from the equipped pet slots...
		PlayerBase player = PlayerBase.Player;
		UserProfileClient profile = player.GetUserProfile ();
		
		SyncPetProfileArray pets = profile.PetProfiles ();		// one per pet profile...
		for(int i=0;i<pets.Count;++i)
		{
			// Each pet profile has two stone sockets. A value of 0 means the socket is empty.
			for(int j=0;j<2;++j)
			{
				if(pets[i].m_Corestones[j] != 0)
				{
					int id = pets[i].m_Corestones[j];
					newcorestonelist.Add(id);
				}
			}
		}
		
		// add the loose corestones in the bag...
		int BagSize = 60;
		for(int i=0;i<BagSize;++i)
		{
			// find the corestone items...
			InventoryItem invitem = PlayerBase.Player.GetInventoryItem(InventorySlot.Bag, i);
			if(invitem.IsEmpty == false)
			{
				Item gameitem = invitem.Item(GameCoreClient.UserInventoryClient);
				if(gameitem != null)
				{
						// Armour in the bag adds the stone socketed in it, not the armour item
						// itself.
						if(gameitem.IsArmour())
						{
							if(invitem.m_EquippedCorestoneID != 0)
							{
								newcorestonelist.Add(invitem.m_EquippedCorestoneID);
							}
						}
						else if(gameitem.IsCorestone())
						{
							// A loose stone in the bag is listed by its own item ID.
							int id = invitem.m_ItemID;
							newcorestonelist.Add(id);
						}
				}
			}
		}
		
		return newcorestonelist;
	}
	//===================================================================================================================
	public void AddArmourCorestone(List<int> corestonelist, InventorySlot slot)
	{
		// only ever one item per slot...
		InventoryItem invitem = PlayerBase.Player.GetInventoryItem(slot, 0);
		if(!invitem.IsEmpty)
		{
			if(invitem.m_EquippedCorestoneID != 0)
			{
				int id = invitem.m_EquippedCorestoneID;
				corestonelist.Add(id);
			}
		}
	}
	//===================================================================================================================
	public void Refresh()
	{
		CacheStatInfo();
		
		SetupOverviewPanel();
		SetupProgressPanel();
		SetupDetailsPanel();
		SetupUnlockPanel();
		RefreshRevertRecycleButtons();
	}
	//===================================================================================================================
	// copy the corestone data into the UI bits so we can visualise it...
	//===================================================================================================================
	public void CacheStatInfo()
	{
		CorestoneItem corestone = GameCoreClient.UserInventoryClient.GetItem(m_selectedcorestoneID) as CorestoneItem;
		// If the stone is not found, the previous cached values stay as they were.
		if(corestone != null)
		{
			// extra data about the selected corestone...
			m_selectedcorestoneCurrency = corestone.GetCoreStoneCurrency();			
			int numtiers = corestone.m_TierArray.m_Tiers.Count;
			
			m_selectedcorestonename = corestone.name;
			m_selectedcorestonetiers = numtiers;
			
			// clear out all the stat info, and defaults...
			for(int i=0;i<6;++i)
			{
				m_statinfo[i].name = string.Empty;
				m_statinfo[i].description = "Alex please add player facing stat names and descriptions. kk thx.";
				m_statinfo[i].icon = null;
				m_statinfo[i].moduleID = 0;
				m_statinfo[i].power = 0;
				m_statinfo[i].locked = true;
				m_statinfo[i].unavailable = false;
				m_statinfo[i].maxshards = 0;
				m_statinfo[i].shardsspent = 0;

				m_statinfo[i].tierindex = -1;					// backlink to tier holding the stat...
				m_statinfo[i].statindex = -1;					// backlink to the stat index
				
				m_statinfo[i].canspendfragmentsonstat = false;	// default state...
			}
			
			
			// idx keeps counting across tiers, so the stats pack into the six flat slots in tier
			// order. For example, three tiers of two stats fill slots 0-1, 2-3 and 4-5. The total
			// stat count over all tiers must not go past the six entries of m_statinfo.
			int idx = 0;
			// At most three tiers fit, because m_tiertotals and m_tiervals hold three entries
			// each.
			for(int i=0;i<numtiers;++i)
			{
				// cache the extra data for the stat...
				int maxpointsallowed = corestone.m_TierArray.m_Tiers[i].m_MaxPointsAllowed;
				
				int numstats = corestone.m_TierArray.m_Tiers[i].m_Stats.Count;
				int totalspentpertier = 0;
				for(int j=0;j<numstats;++j)
				{
					// for re-locating...
					m_statinfo[idx].tierindex = i;
					m_statinfo[idx].statindex = j;
				
					StatsComponent.Stat stat = corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_Stat;
		
					// setup the stat overview descriptions...
					int modid = 0;
					// Only the chance-to stats carry a module ID. Every other stat looks up its UI
					// details with module 0.
					if(		stat == StatsComponent.Stat.Chance_To_Buff || 
							stat == StatsComponent.Stat.Chance_To_Summon || 
							stat == StatsComponent.Stat.Chance_To_Debuff)
					{
						modid = m_statinfo[idx].moduleID = corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_ChanceToModuleID;
					}
					
					StatUIDetails details = GameCoreClient.UIDatabase.StatUIDetails(stat, modid);
					
					m_statinfo[idx].name = details.GetStatName(stat, modid);
					m_statinfo[idx].description = details.GetStatDescription(stat, modid);
					m_statinfo[idx].icon = details.GetStatIcon(stat, modid);
					// Displayed power is the base value plus the points spent. For example, a base
					// of 5 with 3 points spent shows 8.
					m_statinfo[idx].power = corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_BaseValue + corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_PointsSpent;
					
					// Locked means anything other than Unlocked, so an Unavailable stat also
					// counts as locked.
					if(corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_Status == CorestoneItem.StatStatus.Unlocked)
						m_statinfo[idx].locked = false;
					else
						m_statinfo[idx].locked = true;

					if(corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_Status == CorestoneItem.StatStatus.Unavailable)
						m_statinfo[idx].unavailable = true;
					else
						m_statinfo[idx].unavailable = false;
					
					// cache the shards info..
					m_statinfo[idx].maxshards = maxpointsallowed;
					m_statinfo[idx].shardsspent = corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_PointsSpent;
					
					totalspentpertier += m_statinfo[idx].shardsspent;
					
					
					// cache extra state for the stats...
					m_statinfo[idx].canspendfragmentsonstat = corestone.CanSpendFragmentsOnStat(i, j);
					m_statinfo[idx].canunlock = corestone.IsStatUnlockable(i, j);
					
					++idx;
				}
				
				// cache the tier overall value...
				m_tiertotals[i] = totalspentpertier;
				// Fraction of the tier's point cap already spent, used as the fill amount. For
				// example, 15 points spent against a cap of 30 gives 0.5.
				m_tiervals[i] = ((float)totalspentpertier/(float)maxpointsallowed);
			}
		}
	}
	//===================================================================================================================
	public void DumpCorestone()
	{
		CorestoneItem corestone = GameCoreClient.UserInventoryClient.GetItem(m_selectedcorestoneID) as CorestoneItem;
		
		Debug.Log("Rarity:" + corestone.m_Rarity);
		
		int numtiers = corestone.m_TierArray.m_Tiers.Count;
		Debug.Log("numtiers:" + numtiers);
		
		for(int i=0;i<numtiers;++i)
		{
			Debug.LogFormat("Tier {0} (m_MaxPointsAllowed: {1})", i, corestone.m_TierArray.m_Tiers[i].m_MaxPointsAllowed);
			int numstats = corestone.m_TierArray.m_Tiers[i].m_Stats.Count;
			
			for(int j=0;j<numstats;++j)
			{
				// cache the extra data for the stat...
				Debug.Log("Stat: " + corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_Stat.ToString());
				Debug.Log("BaseValue: " + corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_BaseValue.ToString());
				Debug.Log("PointsSpent: " + corestone.m_TierArray.m_Tiers[i].m_Stats[j].m_PointsSpent.ToString());
			}
		}
	}
	//===================================================================================================================
	public void SetupOverviewPanel()
	{
		m_overviewCorestonename.text = m_selectedcorestonename;
		
		for(int i=0;i<m_overviewStatsStrings.Length;++i)
		{
			// Locked stat names are tinted with a half-transparent colour.
			if(m_statinfo[i].locked == true)
				m_overviewStatsStrings[i].text = "<color=#4e301280>" + m_statinfo[i].name + "</color>";
			else
				m_overviewStatsStrings[i].text = m_statinfo[i].name;
		}
		
		CorestoneItem corestone = GameCoreClient.UserInventoryClient.GetItem(m_selectedcorestoneID) as CorestoneItem;
		if(corestone != null)
		{
			// some simple stat info...
			m_overviewOtherStrings[0].text = corestone.m_Rarity.ToString();
			m_overviewOtherStrings[1].text = corestone.GetCurrentPower().ToString();
			m_overviewOtherStrings[2].text = corestone.GetPotentialPower().ToString();
		}		
	}
	//===================================================================================================================
	public void SetupProgressPanel()
	{
		SetupProgressTiers();
		SetupProgressStatButtons();
		SetupTierFills();
	}
	//===================================================================================================================
	private void SetupProgressTiers()
	{
		// 'shows' the tier level active etc...
		bool bTier2Available = false;
		bool bTier3Available = false;
		
		if(m_selectedcorestonetiers >= 2)
			bTier2Available = true;
		if(m_selectedcorestonetiers >= 3)
			bTier3Available = true;
			
		UIHelpers.ShowGameObject(m_progressTier2Available, bTier2Available);
		UIHelpers.ShowGameObject(m_progressTier2Unavailable, !bTier2Available);
		
		UIHelpers.ShowGameObject(m_progressTier3Available, bTier3Available);
		UIHelpers.ShowGameObject(m_progressTier3Unavailable, !bTier3Available);
	}
	//===================================================================================================================
	private void SetupProgressStatButtons()
	{
		// for the individual icons (which depending on the available state may or may not be used), we want to 'shuffle'
		// the forward facing stat icon up top (always visible) and the broken icon on the bottom rarely used buttons...
		
		for(int i=0;i<m_statinfo.Length;++i)
		{
			// Both toggle sets get the same icon, because which set is shown depends on
			// availability.
			m_Icons1[i].sprite = m_statinfo[i].icon;
			m_Icons2[i].sprite = m_statinfo[i].icon;
			
			UIHelpers.ShowGameObject(m_progressLocks[i], m_statinfo[i].locked);
			
			if(m_statinfo[i].unavailable)
			{
				// Unavailable stats use the second toggle set, and all others use the first.
				// Exactly one of the two is visible per slot.
				UIHelpers.ShowGameObject(m_progressToggles1[i].gameObject, false);
				UIHelpers.ShowGameObject(m_progressToggles2[i].gameObject, true);
			}
			else
			{
				UIHelpers.ShowGameObject(m_progressToggles1[i].gameObject, true);
				UIHelpers.ShowGameObject(m_progressToggles2[i].gameObject, false);
			}
		}
	}
	//===================================================================================================================
	private void SetupTierFills()
	{
		for(int i=0;i<m_tiervals.Length;++i)
		{
			float v = m_tiervals[i];					// (float)tiertotals / (float)tiermax)
			
			// The fill value is written only when it differs from the current one.
			if(m_progressTierfills1[i].windowX != v)
				m_progressTierfills1[i].windowX = v;
				
			if(m_progressTierfills2[i].windowX != v)
				m_progressTierfills2[i].windowX = v;				
		}
	}
	//===================================================================================================================
	public void onProgressToggle(bool bToggle)
	{
		if(bToggle)
		{
			Toggle useToggle = m_progresstogglegroup.ActiveToggles().FirstOrDefault();
			if(useToggle != null)
			{
				for(int i=0;i<m_progressToggles1.Length;++i)
				{
					// Either toggle in a slot maps to the same stat index.
					if(useToggle == m_progressToggles1[i] || useToggle == m_progressToggles2[i])
					{
						m_selectedstat = i;
						
						// Only a stat that is locked but not unavailable opens the unlock panel.
						// An unavailable stat always opens the details panel.
						if(m_statinfo[i].locked && !m_statinfo[i].unavailable)
							ShowUnlock(true);
						else
							ShowDetails(true);
						
						return;
					}
				}
			}
		}
		else
		{
			ShowOverview(true);
		}
	}
	//===================================================================================================================
	private void ClearProgressToggles()
	{
		// A value of -1 means no stat is picked. Both the details and unlock setups skip work on a
		// negative value.
		m_selectedstat = -1;
		
		m_progresstogglegroup.SetAllTogglesOff();
		
		for(int i=0;i<m_progressToggles1.Length;++i)
		{
			m_progressToggles1[i].isOn = false;
			m_progressToggles2[i].isOn = false;
		}
	}
	//===================================================================================================================
	// show the stat, adding shards to it etc..
	//===================================================================================================================
	public void SetupDetailsPanel()
	{
		if(m_selectedstat >= 0)
		{
			bool bEnable1 = m_statinfo[m_selectedstat].canspendfragmentsonstat;
			// Each button is enabled only if the stat accepts fragments and the player holds
			// enough of this stone's currency for that button's amount, 1 or 10.
			if(GameCoreClient.UserInventoryClient.CanAfford(m_selectedcorestoneCurrency, 1) == false)
				bEnable1 = false;	

			UIHelpers.EnableButton(m_detailsAddFragmentsButton, bEnable1);

			bool bEnable10 = m_statinfo[m_selectedstat].canspendfragmentsonstat;
			if(GameCoreClient.UserInventoryClient.CanAfford(m_selectedcorestoneCurrency, 10) == false)
				bEnable10 = false;	

			UIHelpers.EnableButton(m_detailsAddFragmentsButton10, bEnable10);
			
			m_detailsCorestoneName.text = m_selectedcorestonename;
			m_detailsStatName.text = m_statinfo[m_selectedstat].name;
			m_detailsStatDescription.text = m_statinfo[m_selectedstat].description;
			m_detailsPowerValue.text = m_statinfo[m_selectedstat].power.ToString();
			
			// the overall shard progress for the tier...
			int shardsspent = m_tiertotals[m_statinfo[m_selectedstat].tierindex];
			m_detailsFragmentsValue.text = string.Format("{0}/{1}", shardsspent, m_statinfo[m_selectedstat].maxshards.ToString());
		}		
	}
	//===================================================================================================================
	public void SpendFragments()
	{
		_SpendFragments(1);
	}
	//===================================================================================================================
	public void SpendFragments10()
	{
		_SpendFragments(10);
	}
	//===================================================================================================================
	private void _SpendFragments(int numfragments)
	{
		// spend 'a fragment'...
		int tierindex = m_statinfo[m_selectedstat].tierindex;
		int statindex = m_statinfo[m_selectedstat].statindex;
		int corestoneid = m_selectedcorestoneID;
		
		// The result arrives in SpendCallback, which rebuilds all panels whether or not the spend
		// succeeded.
		PlayerBase.Player.GetPlayerState ().SpendFragments (m_selectedcorestoneCurrency, numfragments, corestoneid, tierindex, statindex, SpendCallback);
	}

	//===================================================================================================================
	public void SpendCallback(bool bOk)
	{
		// rebuild everything...
		Refresh();
	}
	//===================================================================================================================
	public void RevertCorestone()
	{
		string dialogtitle = string.Format(GameCoreClient.TextDatabase.Text("RevertLightstoneMessage"), m_selectedcorestonename);
		UIPopupDialog.ShowDialog(GameCoreClient.TextDatabase.Text("RevertLightstone"), dialogtitle, UIPopupDialog.DialogMode.NoYes, DoRevertCorestone);
	}
	//===================================================================================================================
	public void DoRevertCorestone(UIPopupDialog.DialogResponse response)
	{
		if(response == UIPopupDialog.DialogResponse.Yes)
		{
			// The stone keeps its ID, so only the panels are refreshed afterwards.
			PlayerBase.Player.GetPlayerState ().RevertCorestone(m_selectedcorestoneID, RevertCallback);
		}
	}
	//===================================================================================================================
	public void RevertCallback(bool bOk)
	{
		// rebuild everything...
		Refresh();
	}
	//===================================================================================================================
	public void RecycleCorestone()
	{
		string dialogtitle = string.Format(GameCoreClient.TextDatabase.Text("RecycleLightstoneMessage"), m_selectedcorestonename);
		UIPopupDialog.ShowDialog(GameCoreClient.TextDatabase.Text("RecycleLightstone"), dialogtitle, UIPopupDialog.DialogMode.NoYes, DoRecycleCorestone);
	}
	//===================================================================================================================
	public void DoRecycleCorestone(UIPopupDialog.DialogResponse response)
	{
		if(response == UIPopupDialog.DialogResponse.Yes)
		{
			PlayerBase.Player.GetPlayerState ().RecycleCorestone(m_selectedcorestoneID, RecycleCallback);
		}
	}
	//===================================================================================================================
	public void RecycleCallback(bool bOk)
	{
		// rebuild the corestone list and destroy/create new prefabs...
		m_corestones = CreateCorestoneList();
		CreateCorestoneObjects();
		EnableCorestones();
	
		// remove the selection...
		m_selectedcorestoneID = 0;						// always wipes the chosen corestone out..
		m_togglegroup.SetAllTogglesOff();
		
		// reset back to the start...
		ShowHelp(true);
		
		// rebuild everything...
		Refresh();
	}	
	//===================================================================================================================
	// show the stat, adding shards to it etc..
	//===================================================================================================================
	public void SetupUnlockPanel()
	{
		if(m_selectedstat >= 0)
		{
			bool bEnable = m_statinfo[m_selectedstat].canunlock;			
			// Unlocking costs one ChargeStone item, looked up by name.
			int lsid = GameCore.ItemDatabase.GetItemID("ChargeStone");
			if(GameCoreClient.UserInventoryClient.CanAfford(lsid, 1) == false)
				bEnable = false;	

			UIHelpers.EnableButton(m_unlockUnlockStatButton, bEnable);
			
			m_unlockCorestoneName.text = m_selectedcorestonename;
			m_unlockStatName.text = m_statinfo[m_selectedstat].name;
			m_unlockStatDescription.text = m_statinfo[m_selectedstat].description;
			// The unlock panel shows the tier's point cap, which every stat in that tier shares.
			m_unlockFragmentLimit.text = m_statinfo[m_selectedstat].maxshards.ToString();
		}		
	}
	//===================================================================================================================
	public void UnlockStat()
	{
		// Unlock a stat...
		int tierindex = m_statinfo[m_selectedstat].tierindex;
		int statindex = m_statinfo[m_selectedstat].statindex;
		int corestoneid = m_selectedcorestoneID;
		
		PlayerBase.Player.GetPlayerState ().UnlockCorestoneStat(corestoneid, tierindex, statindex, UnlockCallback);
	}

	//===================================================================================================================
	public void UnlockCallback(bool bOk)
	{
		// rebuild everything...
		Refresh();
		
		// if we are unlocked, show the stat so we can add charges etc...
		if(m_statinfo[m_selectedstat].locked == false)
			ShowDetails(true);
	}
	//===================================================================================================================
}
