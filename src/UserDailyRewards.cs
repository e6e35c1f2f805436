/*
 * Daily reward state kept on both server and client. The base class holds synced integers (spin
 * sequence position, tokens per day, tokens awarded) that are synced only to the owning client. It
 * also holds a fixed five-step spin pattern: four low-value spins, then one high-value spin. The
 * client subclass registers itself with GameCoreClient while enabled. It receives RPCs that cache
 * the remaining token earn time and reschedule local notifications, and it forwards claim requests
 * to the server by RPC name. Tokens-awarded listeners attach directly to the synced value's change
 * event.
 */
using System;
using Framework;
using UnityEngine;

[NetworkSyncTarget(NetworkSyncTarget.Owner)]
[NetworkSyncId("dailyRewards")]
public class UserDailyRewards : NetworkBehaviour
{
	// <summary>
	// UserDailyReward Lives on Client and Server
	// </summary>


    static public int MG_GOLD_LIMIT = 20000;
    static public int MG_FRAGMENT_LIMIT = 50;
    static public int MG_MYSTERY_LIMIT = 10;

    /// <summary>
    /// These synced values are protected and exposed read-only through the properties below, so the
    /// client only ever reads what the server sent.
    /// </summary>
    [SyncAuto][SerializeField] protected SyncValueInt spinTokensAwardedPerDay = new SyncValueInt();

    [SyncAuto][SerializeField] protected SyncValueInt spinSequenceCtr = new SyncValueInt();

    public int SpinTokensAwardedPerDay { get { return spinTokensAwardedPerDay.Value; } }
    public int SpinSequenceCtr { get { return spinSequenceCtr.Value; } }

    public enum DailyRewardSpinType
    {
        LowValue,
        HighValue,
    }

    /// <summary>
    /// Positions 0 to 3 are low value and position 4 is high value.
    /// </summary>
    static public DailyRewardSpinType[] spinSequence = new DailyRewardSpinType[] {DailyRewardSpinType.LowValue,
                                                                                  DailyRewardSpinType.LowValue,
                                                                                  DailyRewardSpinType.LowValue,
                                                                                  DailyRewardSpinType.LowValue,
                                                                                  DailyRewardSpinType.HighValue };

    /// <summary>
    /// The synced counter indexes the array directly, so it must stay in 0..4. Counter 4 gives
    /// HighValue; 5 or -1 throws IndexOutOfRangeException.
    /// </summary>
    public DailyRewardSpinType GetNextSpinType()
    {
        return spinSequence[SpinSequenceCtr];
    }

    // Tokens awarded. Server and Client must stay in sym.
    [SyncAuto][SerializeField] protected SyncValueInt tokensAwarded = new SyncValueInt();
    public int TokensAwarded { get { return tokensAwarded.Value; } }
}

public class UserDailyRewardsClient : UserDailyRewards
{
	public UserDailyRewardsClient() {}

    // token earn time stuff - period between rewards
    float tokenEarnTimeRemainingSyncTime = 0.0f;
    public int tokenEarnTimeRemaining = 0;
    public int TokenEarnTimeRemaining
    {
        get
        {
            // The countdown runs from when the last RPC value arrived, truncated to whole seconds.
            // Example: 120 cached at 10s and read at 40s gives 120 - 30 = 90. Read at 200s, the
            // clamp holds the result at 0 instead of going negative.
            int timeElapsedSinceUpdate = (int)(Time.realtimeSinceStartup - tokenEarnTimeRemainingSyncTime);
            return tokenEarnTimeRemaining - Mathf.Clamp(timeElapsedSinceUpdate, 0, tokenEarnTimeRemaining);
        }
    }

	// update the client with the cached time remaining
    [NetworkRPC]
    private void UpdateTokenEarnTimeRemaining(int _tokenEarnTimeRemaining)
    {
        // The arrival time is recorded alongside the value so that the getter's countdown starts
        // from this RPC.
        tokenEarnTimeRemainingSyncTime = Time.realtimeSinceStartup;
        tokenEarnTimeRemaining = _tokenEarnTimeRemaining;
    }

    [NetworkRPC]
    private void SetDailyRewardsNotificationState(bool hasUnclaimedReward, long rewardTime)
    {
        // All daily-reward notifications are cancelled first, so each RPC replaces the schedule
        // instead of adding to it.
        NotificationsClient.Instance.CancelAllNotificationsForGroup(LocalNotificationGroup.DailyReward);

        if (hasUnclaimedReward == false)
        {
            // The "reward available" notice is scheduled only when nothing is waiting to be
            // claimed. The overdue reminders below are scheduled in every case.
            NotificationsClient.Instance.ScheduleNotification(LocalNotificationUniqueId.DailyRewardAvailable, rewardTime);
        }

        // 86,400,000 ms, so rewardTime and the offsets are all treated as milliseconds.
        long DaymillSecs = 60L * 60L * 24L * 1000L;    //One day in milliseconds

        // Example: rewardTime T gives reminders at T + 172,800,000, T + 604,800,000 and T +
        // 1,209,600,000 ms.
        NotificationsClient.Instance.ScheduleNotification(LocalNotificationUniqueId.DailyReward2DaysOverdue, rewardTime + (DaymillSecs * 2));
        NotificationsClient.Instance.ScheduleNotification(LocalNotificationUniqueId.DailyReward1WeekOverdue, rewardTime + (DaymillSecs * 7));
        NotificationsClient.Instance.ScheduleNotification(LocalNotificationUniqueId.DailyReward2WeeksOverdue, rewardTime + (DaymillSecs * 14));
    }

    private void OnEnable()
    {
        // The global slot points at this instance only while it is enabled; OnDisable clears it.
        GameCoreClient.UserDailyRewards = this;
    }

    private void OnDisable()
    {
        GameCoreClient.UserDailyRewards = null;           
    }    

    [NetworkRPC]
    public void ClaimAllOfflineRewards()
    {
        // A claim RPC is sent for each non-zero currency, and the local unclaimed counter is
        // zeroed at once without waiting for a reply.
        int GoldToClaim = GameCoreClient.MiniGameRewards.UnclaimedGold;
        if (GoldToClaim > 0)
        {
            ClaimOfflineReward(GameCore.GoldItemID, GoldToClaim);
            GameCoreClient.MiniGameRewards.UnclaimedGold = 0;
        }

        int FragmentsToClaim = GameCoreClient.MiniGameRewards.UnclaimedFragments;
        if (FragmentsToClaim > 0)
        {
            ClaimOfflineReward(GameCore.FragmentItemID, FragmentsToClaim);
            GameCoreClient.MiniGameRewards.UnclaimedFragments = 0;
        }

        // The allowance reset is requested even when nothing was claimed.
        NetworkRPC("ResetDailyOfflineAllowance");        
    }

    [NetworkRPC]
    private void ResetDailyOfflineAllowance()
    {
        // Only the client-side daily counters are zeroed here.
        GameCoreClient.MiniGameRewards.DailyGold = 0;
        GameCoreClient.MiniGameRewards.DailyFragments = 0;
    }

    public void ClaimOfflineReward(int ItemID, int Quantity)
    {
        // Arguments go by position, item id then quantity, under the RPC name.
        NetworkRPC("ClaimOfflineReward", ItemID, Quantity);
    }

    public void DEBUG_SkipDay()
    {
    }

    public void AddTokenAwardedCallback(Action<int> modifiedCallback)
    {
        // Pass the same delegate instance to RemoveTokenAwardedCallback to detach it.
        tokensAwarded.OnSyncValueChanged += modifiedCallback;
    }

    public void RemoveTokenAwardedCallback(Action<int> modifiedCallback)
    {
        tokensAwarded.OnSyncValueChanged -= modifiedCallback;
    }
}
