/*
 * Fills in the game-over rewards panel for a one- or two-player slime round when the panel is
 * enabled. It reads each RobotArm's total and its positive and non-positive tallies, converts
 * totals to stars, and updates the saved personal best. It then asks MiniGameRewards for rewards
 * and hands everything to the panel, with a callback that returns to the front end.
 */
using UnityEngine;
using UnityEngine.UI;
using static GameCoreClient;

public class UIWackaGameOver : MonoBehaviour
{
    public UIMinigameRewards m_Rewards;
    public WackaMoleGame m_GameController;

    public void OnEnable()
    {
        int numPlayers = m_GameController.GetNumPlayers();
        // Player counts other than 1 or 2 show no results, though the content view is still
        // logged.
        if (numPlayers == 1)
        {
            ShowGameOver1();
        }
        else if (numPlayers == 2)
        {
            ShowGameOver2();
        }

        // AppsFlyer Analytics
        AppsFlyerIntegration.Instance.ViewedContent("minigame", "Slime Attack");
    }

    public void ContinueCallback()
    {
        m_GameController.OnClickBackToFrontEnd();
    }

    public void ShowGameOver1()
    {
        int player1score = m_GameController.m_Characters1.GetScore();
        int player1EvilScore = m_GameController.m_Characters1.GetEvilScore();
        int player1FriendlyScore = m_GameController.m_Characters1.GetFriendlyScore();

        int player1stars = CalcStarsFromScore(player1score);

        bool newBest = false;
        int playerBest = MiniGameRewards.GetPersonalBest(m_GameController.mapdef, false);

        if (player1score > playerBest)
        {
            playerBest = player1score;
            MiniGameRewards.SetPersonalBest(m_GameController.mapdef, playerBest, false);
            newBest = true;
        }

        int[] rewards = MiniGameRewards.HandleRewards(m_GameController.mapdef, player1score);

        m_Rewards.SlimeAttackOnePlayer(player1EvilScore, player1FriendlyScore, player1score, player1stars, rewards, playerBest, newBest, ContinueCallback);
    }

    public void ShowGameOver2()
    {
        int player1score = m_GameController.m_Characters1.GetScore();
        int player1EvilScore = m_GameController.m_Characters1.GetEvilScore();
        int player1FriendlyScore = m_GameController.m_Characters1.GetFriendlyScore();

        int player1stars = CalcStarsFromScore(player1score);

        int player2score = m_GameController.m_Characters2.GetScore();
        int player2EvilScore = m_GameController.m_Characters2.GetEvilScore();
        int player2FriendlyScore = m_GameController.m_Characters2.GetFriendlyScore();
        int player2stars = CalcStarsFromScore(player2score);

        bool newBest = false;
        int playerBest = MiniGameRewards.GetPersonalBest(m_GameController.mapdef, false);

        // In two-player games only the higher score is compared with the personal best and used
        // for rewards; for example, 1200 and 900 give 1200.
        int maxScore = Mathf.Max(player1score, player2score);
        if (maxScore > playerBest)
        {
            if (maxScore > playerBest)
            {
                playerBest = maxScore;
            }
            MiniGameRewards.SetPersonalBest(m_GameController.mapdef, playerBest, false);
            newBest = true;
        }

        int[] rewards = MiniGameRewards.HandleRewards(m_GameController.mapdef, maxScore);

        m_Rewards.SlimeAttackTwoPlayer(player1EvilScore, player1FriendlyScore, player1score, player1stars, player2EvilScore, player2FriendlyScore, player2score, player2stars, rewards, playerBest, newBest, ContinueCallback);
    }

    /// <summary>
    /// Starts at one star and adds one for each threshold reached, in whatever order they are
    /// listed. With thresholds 500, 1000 and 2000, a score of 1500 gives 3 stars. Both players are
    /// rated against the one-player thresholds.
    /// </summary>
    int CalcStarsFromScore(int score)
    {
        int[] thresholds = m_GameController.mapdef.m_1PlayerStarThresholds;

        int stars = 1;
        for (int i = 0; i < thresholds.Length; i++)
        {
            if (score >= thresholds[i])
            {
                stars++;
            }
        }

        return stars;
    }
}
