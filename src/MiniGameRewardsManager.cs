/*
 * Computes and stores mini-game gold and fragment rewards and personal bests, all in PlayerPrefs.
 * The daily and unclaimed totals are properties that read and write fixed PlayerPrefs keys. Every
 * instance therefore sees the same values, and the static debug helpers reset them through the
 * shared client instance. HandleRewards turns a score or time into gold, capped by what is left of
 * the daily gold limit. It grants one fragment each time the daily gold total crosses a multiple
 * of 400, capped by the fragment limit. It saves the new totals and then asks the daily rewards
 * system to claim offline rewards. Personal bests are keyed by map name, with "Coop" appended for
 * co-op.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MiniGameRewardsManager
{
    //----------------------------------------------------------------------------------------------------
    // Member data

    private int[] m_Rewards = new int[2];

    //----------------------------------------------------------------------------------------------------
    // Public properties

    public int UnclaimedGold
    {
        // Stored in PlayerPrefs under a fixed key, with 0 returned when nothing has been saved.
        get
        {
            return PlayerPrefs.GetInt("MG_UnclaimedGold", 0);
        }
        set
        {
            PlayerPrefs.SetInt("MG_UnclaimedGold", value);
        }
    }
    public int UnclaimedFragments
    {
        get
        {
            return PlayerPrefs.GetInt("MG_UnclaimedFragments", 0);
        }
        set
        {
            PlayerPrefs.SetInt("MG_UnclaimedFragments", value);
        }
    }
    public int DailyGold
    {
        get
        {
            return PlayerPrefs.GetInt("MG_DailyGold", 0);
        }
        set
        {
            PlayerPrefs.SetInt("MG_DailyGold", value);
        }
    }
    public int DailyFragments
    {
        get
        {
            return PlayerPrefs.GetInt("MG_DailyFragments", 0);
        }
        set
        {
            PlayerPrefs.SetInt("MG_DailyFragments", value);
        }
    }

    //----------------------------------------------------------------------------------------------------
    // Public methods

    public MiniGameRewardsManager()
    {
    }

    // Debug - Clears unclaimed and daily rewards
    [Expose("Player Prefs")]
    public static void ClearOfflineRewards()
    {
        // Goes through the shared client instance, but any instance would reset the same
        // PlayerPrefs keys.
        GameCoreClient.MiniGameRewards.UnclaimedGold = 0;
        GameCoreClient.MiniGameRewards.UnclaimedFragments = 0;
        GameCoreClient.MiniGameRewards.DailyFragments = 0;
        GameCoreClient.MiniGameRewards.DailyGold = 0;
    }

    // Debug - Clears personal bests so all maps will default to being 'new' to the player
    [Expose("Player Prefs")]
    public static void ClearPersonalBests()
    {
        List<MiniGameDefinition> miniGameMapDefinitions = GameCore.MapDatabase.MiniGameMapDefinitions;
        foreach (MiniGameDefinition mapDefinition in miniGameMapDefinitions)
        {
            // Writes the same defaults that GetPersonalBest returns for an unset key: 1800000 for
            // time-based maps and 0 for the others.
            GameCoreClient.MiniGameRewards.SetPersonalBest(mapDefinition, mapDefinition.HasTimeBasedRewards() ? 1800000 : 0);
            // Only flight shooter maps have their co-op key reset.
            if (mapDefinition.IsFlightShooter())
                GameCoreClient.MiniGameRewards.SetPersonalBest(mapDefinition, mapDefinition.HasTimeBasedRewards() ? 1800000 : 0, true);
        }
    }

    public void Initialise()
    {
    }

    /// <summary>
    /// Returns null when both daily limits are already used up. Otherwise it returns the shared
    /// m_Rewards array, with index 0 holding the gold granted and index 1 the fragments. A later
    /// call overwrites that same array.
    /// </summary>
    public int[] HandleRewards(MiniGameDefinition _MapDefinition, float ScoreOrTime)
    {
        int currentDailyGold = DailyGold;
        int currentDailyFragments = DailyFragments;

        int goldRemaining = (UserDailyRewards.MG_GOLD_LIMIT - currentDailyGold);
        int fragsRemaining = (UserDailyRewards.MG_FRAGMENT_LIMIT - currentDailyFragments);

        if (goldRemaining <= 0 && fragsRemaining <= 0)
        {
            return null; //Completed for the day
        }

        // The array is cleared each call so that a null map or zero gold yields {0, 0} and not the
        // last result.
        for (int i = 0; i < 2; ++i)
            m_Rewards[i] = 0;

        int currentUnclaimedGold = UnclaimedGold;
        int currentUnclaimedFragments = UnclaimedFragments;

        if (_MapDefinition != null)
        {
            float goldReward = 0.0f;

            if (_MapDefinition.HasTimeBasedRewards())
            {
                // The time-based reward uses star thresholds 3 and 0. For example, with threshold
                // 3 at 90 and threshold 0 at 60, full gold is 90/3600*24000 = 600, and the two
                // breakpoints are 90 and 120.
                float _FullGold = (_MapDefinition.m_1PlayerStarThresholds[3] / 3600.0f) * 24000f;
                float _90PercentTime = (_MapDefinition.m_1PlayerStarThresholds[0] * 2.0f);
                float _75PercentTime = (_MapDefinition.m_1PlayerStarThresholds[3]);

                if (ScoreOrTime >= _75PercentTime)
                {
                    // At or beyond threshold 3, gold falls linearly and bottoms out at a quarter
                    // of full gold. With the numbers above, a time of 105 gives 600 -
                    // (15/30)*0.75*600 = 375, and any time of 120 or more gives 150.
                    goldReward = Mathf.Max(_FullGold - ((ScoreOrTime - _75PercentTime) / (_90PercentTime - _75PercentTime)) * 0.75f * _FullGold, _FullGold * 0.25f);
                }
                else
                {
                    // Below threshold 3, gold rises above full gold. With the numbers above, a
                    // time of 60 gives (1 - 60/90)*600 + 600 = 800.
                    goldReward = (1f - (ScoreOrTime / _75PercentTime)) * _FullGold + _FullGold;
                }
                // If the daily gold is already used up, goldRemaining is 0 or negative, so the
                // reward drops to zero or less and nothing is granted.
                goldReward = Mathf.Min(goldReward, goldRemaining); //Cap at gold remaining for the day
            }
            else
            {
                // Score is converted to gold at this rate. For example, 800 score per minute gives
                // 48000/24000 = 2, so a score of 1000 earns 500 gold before the cap.
                float performanceScorePerSecond = (_MapDefinition.m_ScorePerMinute * 60f) / 24000f;
                goldReward = Mathf.Min(ScoreOrTime / performanceScorePerSecond, goldRemaining); //Cap at gold remaining for the day
            }

            // The cast truncates, so 0.9 gold grants nothing.
            int goldRewarded = (int)goldReward;

            if (goldRewarded > 0)
            {
                // Fragments count how many multiples of 400 the daily total crosses. For example,
                // going from 350 to 450 daily gold crosses one boundary and grants 1 fragment,
                // subject to the remaining fragment limit.
                int initialNumFrags = (currentDailyGold / 400); //Frags returned every 400 gold
                currentDailyGold += goldRewarded;
                currentUnclaimedGold += goldRewarded;
                int finalNumFrags = (currentDailyGold / 400);
                int fragsAwarded = System.Math.Min(finalNumFrags - initialNumFrags, fragsRemaining); //Cap at daily limit
                currentDailyFragments += fragsAwarded;
                currentUnclaimedFragments += fragsAwarded;

                m_Rewards[0] = goldRewarded;
                DailyGold = currentDailyGold;
                UnclaimedGold = currentUnclaimedGold;
                // Fragment totals are only written when at least one fragment is granted. A zero
                // or negative capped value leaves them unchanged.
                if (fragsAwarded > 0)
                {
                    m_Rewards[1] = fragsAwarded;
                    DailyFragments = currentDailyFragments;
                    UnclaimedFragments = currentUnclaimedFragments;
                }
            }
        }

        // This runs even when the map is null or no gold was granted, as long as a limit still had
        // room.
        if (GameCoreClient.UserDailyRewards != null)
        {
            GameCoreClient.UserDailyRewards.ClaimAllOfflineRewards();
        }

        return m_Rewards;
    }

    public int GetPersonalBest(MiniGameDefinition _MapDefinition, bool IsCoop = false)
    {
        string str = _MapDefinition.name;
        if (IsCoop)
            str += "Coop";
        // The default depends on the map type: 1800000 for time-based maps, so any real time beats
        // it, and 0 for score maps.
        return PlayerPrefs.GetInt(str, _MapDefinition.HasTimeBasedRewards() ? 1800000 : 0);
    }

    public void SetPersonalBest(MiniGameDefinition _MapDefinition, int ScoreOrTime, bool IsCoop = false)
    {
        string str = _MapDefinition.name;
        if (IsCoop)
            str += "Coop";
        PlayerPrefs.SetInt(str, ScoreOrTime);
    }

    public bool UpdatePersonalBestScore(MiniGameDefinition _MapDefinition, int Score, bool IsCoop = false)
    {
        string str = _MapDefinition.name;
        if (IsCoop)
            str += "Coop";
        // An unset key reads as 0, so the first positive score always counts as a new best.
        int score = PlayerPrefs.GetInt(str, 0);
        if (Score > score)
        {
            PlayerPrefs.SetInt(str, Score);
            return true;
        }
        return false;
    }
    public bool UpdatePersonalBestTime(MiniGameDefinition _MapDefinition, int Time)
    {
        // Only the non-co-op key is read and written here.
        string str = _MapDefinition.name;
        //Make sure that we get infinite time (1800000) if we havent stored a time yet
        int time = PlayerPrefs.GetInt(str, 1800000);
        if (Time < time)
        {
            PlayerPrefs.SetInt(str, Time);
            return true;
        }
        return false;
    }
}
