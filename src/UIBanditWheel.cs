/*
 * Runs a slot-machine style reel of UI slots. The float wheelpos is a position measured in items:
 * UpdateSpin moves it each frame, and PopulateSlots turns it into a rotation of m_newrotroot and
 * into the item index each slot shows. A token spin goes SpendToken, then the server spin call,
 * then SpinCallback, which loads the loot table, opens the doors and starts SpinToWin toward the
 * returned index once they are open. Nudges move the wheel one step with a short tween. The busy
 * flag blocks new spins and slot reloads until UpdateSpin lands, tells the token or reward panel
 * that is set, and highlights the item on the win line.
 */
using UnityEngine;
using Framework;
using System;
using UnityEngine.UI;

public class UIBanditWheel : MonoBehaviour
{
    public UIDungeonTokens m_DungeonTokens;
    public UIDailyRewards m_DailyRewards;

    public ToggleGroup m_ItemToggleGroup;
    public UIBanditDoors m_Doors;

	public UIBanditSlot[] m_newslots;
    public GameObject m_newrotroot;

    public int numslots = 10;
    public float wheelpos;
    public float startpos;
    public float targetpos;
    public float curspintime;
    public float spintime = 3.5f;
    public bool busy;
    public bool isnudge;

    public bool DailyRewards;

    /// <summary>
    /// Parallel arrays indexed by wheel item index. They are null when no server items are loaded,
    /// and then GetItem and GetQuantity return 0.
    /// </summary>
    private int[] m_items;
    private int[] m_quantities;

    /// <summary>
    /// Shifts which segment the fill starts from in GetFillValueForSegment.
    /// </summary>
    [Range(0, 11)]
    public int fillstartseg;
    /// <summary>
    /// Slot array index of the win line. Start also flags the slots either side, so it must lie
    /// between 1 and m_newslots.Length-2.
    /// </summary>
    public int m_winlineindex = 4;
    public float m_segmentang = 30f;
    [Range(0, 1f)]
    public float fillval = 1f;

    public bool zrot = false;
    public float m_baserot;

    /// <summary>
    /// Maps normalised spin time (0..1) to wheel position. SpinToWin replaces the key values: start
    /// at the current position, reach target-0.25 at 90% of the time, then settle on the target.
    /// </summary>
    AnimationCurve m_wheelcurve = new AnimationCurve();
    Keyframe key1 = new Keyframe(0, 40, 0, 0);
    Keyframe key2 = new Keyframe(0.9f, 1.75f, 17.1545f, 17.1545f);
    Keyframe key3 = new Keyframe(1, 2, 0, 0);

    // Use this for initialization
    void Start()
    {
        // UpdateItemDetails reads these flags to tell the detail panels whether the highlighted
        // slot is on the win line or just above or below it.
        m_newslots[m_winlineindex - 1].isWinLineTop = true;
        m_newslots[m_winlineindex].isWinLine = true;
        m_newslots[m_winlineindex + 1].isWinLineBottom = true;
        m_wheelcurve.AddKey(key1);
        m_wheelcurve.AddKey(key2);
        m_wheelcurve.AddKey(key3);
    }

	public int GetWinningItemIndex()
	{
		return m_newslots [m_winlineindex].m_ItemIndex;
	}

    public void NudgeUp()
    {
        if (!busy)
        {
            ClearSelectedItem();
            busy = true;
            isnudge = true;
            startpos = wheelpos;
            // Floor keeps the wheel on whole steps: 3.4 and 3.0 both go to 4. NudgeDown from 3.4
            // goes to Floor(2.4) = 2.
            targetpos = Mathf.Floor(wheelpos + 1);
            curspintime = 0;
            // Overwrites the spin length; SpinToWin sets it back to 3.5.
            spintime = 0.2f;
        }
    }

    public void NudgeDown()
    {
        if (!busy)
        {
            ClearSelectedItem();
            busy = true;
            isnudge = true;
            startpos = wheelpos;
            targetpos = Mathf.Floor(wheelpos - 1);
            curspintime = 0;
            spintime = 0.2f;
        }
    }

    public bool SpendToken(int tokenID)
    {
        if (busy == false)
        {
            // first clear the prices on the slots while spinning
            SetSlotItems(0, null, null);

            // Returns false when busy, when tokenID is -1, or when one token can't be afforded.
            // True only means the request was sent; the result arrives later in SpinCallback.
            if (tokenID != -1 && GameCoreClient.UserInventoryClient.CanAfford(tokenID, 1))
            {
                if (!DailyRewards)
                {
                    GameCoreClient.UserInventoryClient.SpinWheel(tokenID, SpinCallback);
                }
                else
                {
                    GameCoreClient.UserInventoryClient.SpinRewardsWheel(tokenID, SpinCallback);
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Holds the server result while the doors animate, so DoorsOpenedCallback can pass it on.
    /// Being static, it is shared by every wheel instance.
    /// </summary>
    static int templootindex = 0;

    public void SpinCallback(int lootindex)
    {
        if (lootindex >= 0)
        {
            // Reloads the slots with the wheel parked at 40, so the spin curve runs from 40 down
            // to the loot index. A negative lootindex starts no doors and no spin.
            SetSlotItems(40, GameCoreClient.UserInventoryClient.RewardsLootTable(), GameCoreClient.UserInventoryClient.RewardsLootQuantities());

            templootindex = lootindex;
            m_Doors.OpenDoors(DoorsOpenedCallback);
        }
    }

    public void DoorsOpenedCallback()
    {
        SpinToWin(templootindex);
    }

    public void RandomSpin()
    {
		if (!busy)
		{
			// The int overload of Range excludes its maximum, so index falls in 0..numslots-2.
			int index = UnityEngine.Random.Range(0, numslots - 1);

            SpinToWin(index);

			Debug.Log ("Spinning to: " + index);
		}
    }

    public void SpinToWin(int itemindex)
    {
        if (!busy)
        {
            busy = true;
            isnudge = false;

            int whole = Mathf.FloorToInt(wheelpos);
            whole %= numslots;
            if (whole < 0) whole += numslots;

            startpos = wheelpos;
            // The target is the raw item index. PopulateSlots puts item Floor(wheelpos) mod
            // numslots on the win line, so landing on itemindex shows that item there.
            targetpos = (float)itemindex;
            key1.value = startpos;
            key2.value = targetpos - 0.25f;
            key3.value = targetpos;
            m_wheelcurve.keys = new Keyframe[] { key1, key2, key3 };
            curspintime = 0;
            spintime = 3.5f;
        }
    }

    public void UpdateSpin()
    {
        if (busy)
        {
            // Normalised elapsed time. Time is advanced after evaluating, so the last frame is
            // replaced by the snap below.
            float dangle = curspintime * (1.0f / spintime);
            if (isnudge)
            {
                dangle = Mathf.SmoothStep(0.0f, 1.0f, dangle);
                wheelpos = Mathf.Lerp(startpos, targetpos, dangle);
            }
            else
            {
                wheelpos = m_wheelcurve.Evaluate(dangle);
            }
            curspintime += Time.deltaTime;

            if (curspintime >= spintime)
            {
                // Snapping to a whole number lines a slot up exactly with the win line.
                wheelpos = Mathf.Floor(targetpos);
                curspintime = spintime;
                busy = false;


                if (m_DailyRewards != null)
                {
                    m_DailyRewards.FinishSpin(isnudge);
                }

                if (m_DungeonTokens != null)
                {
                    m_DungeonTokens.FinishSpin(isnudge);
                }

                // Cleared only after both panels have been told whether this was a nudge.
                isnudge = false;

                HighlightWinningItem();
            }
        }
    }

    public void PopulateSlots()
    {
        float a = Mathf.Repeat(wheelpos, 1f);

        float anginc = m_segmentang;

        float rotang = UIHelpers.Remap(a, 0, 1, 0, anginc);

        Quaternion quat = Quaternion.Euler(anginc * m_winlineindex + rotang, 0, 0);
        if (zrot)
            quat = Quaternion.Euler(0, 0, m_baserot + anginc * m_winlineindex + rotang);
        m_newrotroot.transform.localRotation = quat;

        // Slot i shows item Floor(wheelpos) - m_winlineindex + i, wrapped. With wheelpos 7 and 10
        // slots, slot 0 shows 3 and slot 4 shows 7.
        int ind = Mathf.FloorToInt(wheelpos - m_winlineindex);

        for (int i = 0; i < m_newslots.Length; i++)
        {
            ind %= numslots;
            // C# % keeps the dividend's sign, so -2 % 10 is -2 and is corrected to 8.
            if (ind < 0) ind += numslots;

            m_newslots[i].SetItemIndex(this, ind);
            ind++;
        }
    }

    void Update()
    {
        UpdateSpin();
        PopulateSlots();
    }

    public void ClearSelectedItem()
    {
        m_ItemToggleGroup.SetAllTogglesOff();
    }

    public void HighlightWinningItem()
    {
        // Refreshes first so the win-line slot's m_ItemIndex matches where the wheel landed.
        PopulateSlots();

        if (!m_newslots[m_winlineindex].m_toggle.isOn)
        {
            m_ItemToggleGroup.SetAllTogglesOff();
            m_newslots[m_winlineindex].m_toggle.isOn = true;
        }

        UpdateItemDetails(m_newslots[m_winlineindex]);
    }

    public void SetSlotItems(int _startpos, SyncArrayInt serveritems, SyncArrayInt serverquantities)
    {
        // Ignored while busy, so a reload can't change a spin already running.
        if (busy)
            return;

        m_ItemToggleGroup.SetAllTogglesOff();

        startpos = _startpos;
        targetpos = _startpos;
        wheelpos = _startpos;

        // With no items the wheel shows four slots, and every GetItem returns 0.
        if( serveritems == null || serveritems.Count == 0 )
        {
            numslots = 4;
            m_items = null;
            m_quantities = null;
        }
        else
        {
            numslots = serveritems.Count;

            int count = serveritems.Count;
            m_items = new int[count];
            m_quantities = new int[count];
            for( int i = 0; i < count; i++ )
            {
                m_items[i] = serveritems[i];
                // Quantities are read with the same index, so serverquantities needs at least as
                // many entries as serveritems.
                m_quantities[i] = serverquantities[i];
            }
        }

        PopulateSlots();
    }

    public int GetQuantity(int index)
    {
        if (m_quantities == null)
            return 0;
        return m_quantities[index];
    }

    public int GetItem(int index)
    {
        if (m_items == null)
            return 0;
        return m_items[index];
    }

    public void UpdateItemDetails(UIBanditSlot banditslot)
    {
        int index = banditslot.m_ItemIndex;
        bool islinept = banditslot.isWinLine;

        Item item = null;
        int itemid = GetItem(index);

        // Item id 0 means an empty slot; the panels then receive a null item.
        if (itemid != 0)
        {
            item = GameCoreClient.UserInventoryClient.GetItem(itemid);
        }

        if (m_DungeonTokens != null)
        {
            m_DungeonTokens.UpdateItemDetails(item, islinept);
        }

        if (m_DailyRewards != null)
        {
            m_DailyRewards.UpdateItemDetails(item, islinept, banditslot.isWinLineTop, banditslot.isWinLineBottom);
        }
    }

    public void OnValidate()
    {
        // OnValidate fires when inspector values change; the fill is only pushed to the slots
        // during play.
        if (Application.isPlaying)
        {
            FillWheel();
        }
    }

    public void FillWheel()
    {
        for (int i = 0; i < m_newslots.Length; i++)
        {
            float val = GetFillValueForSegment(i);
            m_newslots[i].UpdateFill(val);
        }
    }

    /// <summary>
    /// Returns fillval*count minus the shifted segment, unclamped. With 12 slots, fillval 0.5 and
    /// fillstartseg 2: segment 0 gives 6-2 = 4, and segment 11 wraps to 1 and gives 5.
    /// </summary>
    public float GetFillValueForSegment(int segment)
    {
        int count = m_newslots.Length;
        float val = fillval * count;
        segment += fillstartseg;
        if (segment > count-1)
        {
            segment %= count;
        }

        float seg = (float)segment;
        val -= seg;

        return val;
    }
}
