/*
 * Builds the end-of-game screen when enabled: it stops sounds, counts players in the first two
 * target slots, then scores by game mode. Coin collect games score the leader's coins plus a time
 * bonus, race games use the fastest time, and other games use the total score, with separate
 * two-player thresholds. In every mode four thresholds decide which extra stars appear. The star
 * count then picks a ceremony sound, and the result is passed to the rewards handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFlightMiniGameGameOver : MonoBehaviour
{
    /// <summary>
    /// Indexed by star count minus one, so 1 to 5 stars map to entries 0 to 4.
    /// </summary>
    public static string[] s_StarSFX = { "Flight_GameEnd_Ceremony_1Star",
                                         "Flight_GameEnd_Ceremony_2Star",
                                         "Flight_GameEnd_Ceremony_3Star",
                                         "Flight_GameEnd_Ceremony_4Star",
                                         "Flight_GameEnd_Ceremony_5Star" };

    public UnityEngine.UI.Text m_OverallScore;
    public UIGameText m_Player1ScoreTitle, m_Player1Score;
    public UIGameText m_Player2ScoreTitle, m_Player2Score;
    public UIGameText m_Record;
    public UnityEngine.UI.Image[] m_Stars;

    void OnEnable()
    {
        GameCoreClient.AudioManager.StopAllSFX();
        GameCoreClient.AudioManager.PlaySFX2D("GameOver");
        MiniGameDefinition Definition = MiniGameManager.Instance.MiniGameMapDefinition();
        FlightMiniGamePlayerControl[] Targets = MiniGameManager.Instance.PlayerTargets();

        int PlayerCount = 0;
        // Only the first two target slots are read; when both are filled, the per-player score
        // lines are shown.
        for (int i = 0; i < 2; ++i)
        {
            if (Targets[i] != null)
            {
                PlayerCount++;
            }
        }
        bool DoubleScores = (PlayerCount == 2);

        UIHelpers.ShowGameObject(m_Player1ScoreTitle.gameObject, DoubleScores);
        UIHelpers.ShowGameObject(m_Player1Score.gameObject, DoubleScores);
        UIHelpers.ShowGameObject(m_Player2ScoreTitle.gameObject, DoubleScores);
        UIHelpers.ShowGameObject(m_Player2Score.gameObject, DoubleScores);

        UIHelpers.ShowGameObject(m_Record.gameObject, false);
        // The first star is always shown and counted, so StarsToSend starts at 1.
        UIHelpers.ShowGameObject(m_Stars[0].gameObject, true);
        int StarsToSend = 1;
        
        if(MiniGameManager.Instance.IsCoinCollect)
        {
            int HighestScorerIndex = -1;
            int LeastocoreScore = -1;
            // Picks the player with the most speed upgrades, multiplied by 100 for the coin score;
            // on a tie the first player keeps the lead because the comparison is strict.
            for(int i = 0; i < 2; ++i)
            {
                if(Targets[i] != null && Targets[i].PickupHandler().CurrentSpeedUpgrade() * 100 > LeastocoreScore)
                {
                    HighestScorerIndex = i;
                    LeastocoreScore = Targets[i].PickupHandler().CurrentSpeedUpgrade() * 100;
                }
            }

            // The bonus is the time left on the countdown, floored at zero, times 100: a countdown
            // of 60 and a race time of 45.5 give 1450, added to, say, 1200 coins for 2650.
            float TimeBonus = (Mathf.Max(MiniGameManager.Instance.Countdown - Targets[HighestScorerIndex].RaceTime, 0f)) * 100f;
            int OverallScore = LeastocoreScore + (int)TimeBonus;
            m_OverallScore.text = OverallScore.ToString();

            if (DoubleScores)
            {
                // Only the leader's line includes the time bonus; the other line shows coins
                // alone.
                m_Player1Score.text = HighestScorerIndex == 0 ? OverallScore.ToString() : (Targets[0].PickupHandler().CurrentSpeedUpgrade() * 100).ToString();  // Multiple by 100 for coin amount
                m_Player2Score.text = HighestScorerIndex == 1 ? OverallScore.ToString() : (Targets[1].PickupHandler().CurrentSpeedUpgrade() * 100).ToString();  // Multiple by 100 for coin amount
            }

            // Thresholds 3 down to 0 control stars 4 down to 1, and meeting threshold i earns i+2
            // stars, so meeting index 3 gives 5.
            for (int i = 3; i >= 0; --i)
            {
                if (OverallScore >= Definition.m_1PlayerStarThresholds[i] && i + 2 > StarsToSend)
                {
                    StarsToSend = i + 2;
                }

                UIHelpers.ShowGameObject(m_Stars[i + 1].gameObject, (OverallScore >= Definition.m_1PlayerStarThresholds[i]));
            }

            GameCoreClient.MiniGameRewards.HandleRewards(MiniGameManager.Instance.MiniGameMapDefinition(), OverallScore);
        } 
        else if(MiniGameManager.Instance.IsRaceGame)
        {
            // Starts at float.MaxValue so that any present player's time replaces it.
            float Time = float.MaxValue;
            for (int i = 0; i < 2; ++i)
            {
                if (Targets[i] != null && Targets[i].RaceTime < Time)
                {
                    Time = Targets[i].RaceTime;
                }
            }

            UIHelpers.SetTimerText(m_OverallScore, Time);

            if (DoubleScores)
            {
                UIHelpers.SetTimerText(m_Player1Score, Targets[0].RaceTime);
                UIHelpers.SetTimerText(m_Player2Score, Targets[1].RaceTime);
            }

            for (int i = 3; i >= 0; --i)
            {
                // Race thresholds are times to beat, so only a strictly lower time earns the star.
                if (Time < Definition.m_1PlayerStarThresholds[i] && i + 2 > StarsToSend)
                {
                    StarsToSend = i + 2;
                }

                UIHelpers.ShowGameObject(m_Stars[i + 1].gameObject, (Time < Definition.m_1PlayerStarThresholds[i]));
            }

            GameCoreClient.MiniGameRewards.HandleRewards(MiniGameManager.Instance.MiniGameMapDefinition(), Time);
        }
        else
        {
            int OverallScore = MiniGameManager.Instance.GetTotalScore();

            m_OverallScore.text = OverallScore.ToString();

            if (DoubleScores)
            {
                m_Player1Score.text = Targets[0].Score().ToString();
                m_Player2Score.text = Targets[1].Score().ToString();
            }

            for (int i = 3; i >= 0; --i)
            {
                // With two players, the two-player thresholds apply to the combined total.
                if (DoubleScores)
                {
                    if (OverallScore >= Definition.m_2PlayerStarThresholds[i] && i + 2 > StarsToSend)
                    {
                        StarsToSend = i + 2;
                    }

                    UIHelpers.ShowGameObject(m_Stars[i + 1].gameObject, (OverallScore >= Definition.m_2PlayerStarThresholds[i]));
                } 
                else
                {
                    if (OverallScore >= Definition.m_1PlayerStarThresholds[i] && i + 2 > StarsToSend)
                    {
                        StarsToSend = i + 2;
                    }

                    UIHelpers.ShowGameObject(m_Stars[i + 1].gameObject, (OverallScore >= Definition.m_1PlayerStarThresholds[i]));
                }
            }

            GameCoreClient.MiniGameRewards.HandleRewards(MiniGameManager.Instance.MiniGameMapDefinition(), OverallScore);
        }

        // StarsToSend is between 1 and 5 here and selects the matching ceremony sound.
        GameCoreClient.AudioManager.PlaySFX2D(s_StarSFX[StarsToSend - 1]);

        // Appsflyer
        AppsFlyerIntegration.Instance.ViewedContent("minigame", Definition.name);
    }
}
