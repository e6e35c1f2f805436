/*
 * Switches the flight mini-game HUD between menu, countdown, in-game, respawn, pause and
 * end-of-game panels. Awake runs Restart for the starting layout, then caches the countdown and
 * menu animators used by Toggle321Go, Toggle321GoPause and RestartConfirmation. GameOver either
 * shows a plain game-over panel or, when none is assigned, scores each player through
 * SetupGameComplete. The results, prizes and quit/restart callbacks then go to the rewards panel.
 * PauseState and Is321TimerActive are public flags this class sets as the HUD changes state.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework;

public class UIFlightMiniGameHUDController : MonoBehaviour
{
    public GameObject m_PlayerConnect;
    public GameObject m_PlayerDeath;
    public GameObject m_CentreBar;
    public GameObject m_InGame;
    public GameObject m_GameOver;
    public UIMinigameRewards m_GameComplete;
    public GameObject m_Menu;

    public GameObject m_1PlayerTimer;
    public GameObject m_2PlayerTimer1;
    public GameObject m_2PlayerTimer2;

    public GameObject m_HowToPlayTablet;
    public GameObject m_HowToPlayToy;

    private Animator m_MenuAnimator;

    public GameObject m_Paused;

    public GameObject m_321Go;
    bool m_ActiveTimer;

    public bool Is321TimerActive
    {
        get { return m_ActiveTimer; }
        set { m_ActiveTimer = value; }
    }

    Animator m_321GoAnimator;

    /// <summary>
    /// Both arrays are indexed by player slot, and EnableInGameHUD and EnablePlayerRespawn expect
    /// at least two entries in them.
    /// </summary>
    public UIFlightMiniGamePlayerHealth[] m_PlayerHealthBars;
    public UIFlightMiniGamePlayerDeath[] m_PlayerRespawns;

    bool m_PauseState;
    public bool PauseState
    {
        get { return m_PauseState; }
        set { m_PauseState = value; }
    }

    public Button m_Player1UseItem;

    public RectTransform m_Player1Connect;

    public void AdjustConnectFor1Player()
    {
        // Moves the panel's right anchor to the full width; AdjustConnectFor2Players moves it to
        // the middle instead.
        m_Player1Connect.anchorMax = m_Player1Connect.anchorMax.WithX(1);
    }

    public void AdjustConnectFor2Players()
    {
        m_Player1Connect.anchorMax = m_Player1Connect.anchorMax.WithX(0.5f);
    }

    public void PlayOnDevice(bool State)
    {
        m_Player1UseItem.interactable = State;
    }

    public void Restart()
    {
        UIHelpers.ShowGameObject(m_PlayerConnect, false);
        UIHelpers.ShowGameObject(m_PlayerDeath, false);
        UIHelpers.ShowGameObject(m_CentreBar, true);
        UIHelpers.ShowGameObject(m_InGame, false);
        UIHelpers.ShowGameObject(m_GameOver, false);
        if (m_GameComplete != null)
        {
            m_GameComplete.Show(false);
        }
        UIHelpers.ShowGameObject(m_Menu, true);

        // Leaves the game unpaused and the player 1 use-item button disabled until PlayOnDevice
        // enables it.
        PauseState = false;
        PlayOnDevice(false);
    }

    void Awake()
    {
        Restart();
        // Passing true finds the Animator even while the countdown or menu object is inactive.
        m_321GoAnimator = m_321Go.GetComponentInChildren<Animator>(true);
        m_MenuAnimator = m_Menu.GetComponentInChildren<Animator>(true);
    }

    public void CountdownComplete()
    {
        Is321TimerActive = false;
        // Reaching the end of the countdown clears the timer flag and calibrates the input device.
        GameCoreClient.InputHub.CalibrateDevice();
    }

    public void Toggle321Go(bool State)
    {
        Is321TimerActive = State;
        UIHelpers.ShowGameObject(m_321Go, State);
        // At most one how-to-play panel shows during the countdown: the tablet one when playing on
        // the device, the toy one otherwise. Both hide when State is false.
        UIHelpers.ShowGameObject(m_HowToPlayTablet, State && MiniGameManager.Instance.PlayingOnDevice ? true : false);
        UIHelpers.ShowGameObject(m_HowToPlayToy, State && !MiniGameManager.Instance.PlayingOnDevice ? true : false);
        if (State)
        {
            // Restores normal speed in case Toggle321GoPause froze the countdown animation.
            m_321GoAnimator.speed = 1.0f;
        }
    }

    public void Toggle321GoPause(bool State)
    {
        // Speed 0 freezes the countdown animation where it is rather than hiding it.
        m_321GoAnimator.speed = State ? 0 : 1;
    }

    public void EnablePlayerConnect()
    {
        UIHelpers.ShowGameObject(m_PlayerConnect, true);
    }

    public void DisableCentreBar()
    {
        UIHelpers.ShowGameObject(m_CentreBar, false);
    }

    public void EnableInGameHUD(int NumPlayers)
    {
        UIHelpers.ShowGameObject(m_InGame, true);
        // The second health bar shows only for two players. Race games also get one timer for one
        // player or two timers for two.
        UIHelpers.ShowGameObject(m_PlayerHealthBars[1].m_Parent, NumPlayers == 2);
        if (MiniGameManager.Instance.IsRaceGame)
        {
            UIHelpers.ShowGameObject(m_1PlayerTimer, NumPlayers == 1);
            UIHelpers.ShowGameObject(m_2PlayerTimer1, NumPlayers == 2);
            UIHelpers.ShowGameObject(m_2PlayerTimer2, NumPlayers == 2);
        }
    }

    public void ResetPlayerHealthHUD(int PlayerIndex)
    {
        m_PlayerHealthBars[PlayerIndex].Reset();
    }

    public void EnablePlayerRespawn(int PlayerIndex)
    {
        UIHelpers.ShowGameObject(m_PlayerDeath, true);
        UIHelpers.ShowGameObject(m_PlayerRespawns[PlayerIndex].m_Parent, true);
        // PlayerIndex ^ 1 picks the other of the two slots (0 gives 1, 1 gives 0), so only the
        // dead player's respawn panel shows.
        UIHelpers.ShowGameObject(m_PlayerRespawns[PlayerIndex ^ 1].m_Parent, false);
    }

    public void DisablePlayerRespawn()
    {
        UIHelpers.ShowGameObject(m_PlayerDeath, false);
    }

    /// <summary>
    /// These hold per-slot results for two players and are overwritten by SetupGameComplete each
    /// time a game ends.
    /// </summary>
    int[] m_PlayerCoins = new int[2];
    int[] m_PlayerTimeBonus = new int[2];
    int[] m_PlayerStars = new int[2];
    float[] m_PlayerScores = new float[2];

    void SetupGameComplete()
    {
        var MiniGameMapDefinition = MiniGameManager.Instance.MiniGameMapDefinition();

        var PlayerTargets = MiniGameManager.Instance.PlayerTargets();

        int PlayerCount = 0;
        for (int Index = 0; Index < MiniGameManager.MaxPlayers; ++Index)
        {
            if (PlayerTargets[Index] != null)
            {
                ++PlayerCount;
            }
        }

        // TwoPlayer is true only when every one of the MaxPlayers slots holds a player.
        bool TwoPlayer = (PlayerCount == MiniGameManager.MaxPlayers);

        if (MiniGameManager.Instance.IsCoinCollect)
        {
            // calculate the number of coins they collected
            for (int Index = 0;Index < MiniGameManager.MaxPlayers;++Index)
            {
                if(PlayerTargets[Index] != null)
                {
                    // Coins are the speed-upgrade count times 100, so 3 upgrades give 300; empty
                    // slots get 0.
                    m_PlayerCoins[Index] = PlayerTargets[Index].PickupHandler().CurrentSpeedUpgrade() * 100;
                }
                else
                {
                    m_PlayerCoins[Index] = 0;
                }
            }
            int PlayerPrizeIndex = -1;
            // The slot with more coins, or player 0 on a tie, becomes the prize player. Only that
            // player gets a time bonus: unused countdown in hundredths of a second, so a 60 s
            // countdown finished in 45.5 s gives 1450.
            if (m_PlayerCoins[0] >= m_PlayerCoins[1])
            {
                float TimeDelta = Mathf.Max(MiniGameManager.Instance.Countdown - PlayerTargets[0].RaceTime, 0.0f);
                TimeDelta *= 100.0f;
                m_PlayerTimeBonus[0] = (int)TimeDelta;
                m_PlayerTimeBonus[1] = 0;
                PlayerPrizeIndex = 0;
            }
            else
            {
                float TimeDelta = Mathf.Max(MiniGameManager.Instance.Countdown - PlayerTargets[1].RaceTime, 0.0f);
                TimeDelta *= 100.0f;
                m_PlayerTimeBonus[1] = (int)TimeDelta;
                m_PlayerTimeBonus[0] = 0;
                PlayerPrizeIndex = 1;
            }
            for (int Index = 0; Index < MiniGameManager.MaxPlayers; ++Index)
            {
                // Score is coins plus bonus, e.g. 300 + 1450 = 1750, and the map definition turns
                // each score into a star rating.
                m_PlayerScores[Index] = m_PlayerCoins[Index] + m_PlayerTimeBonus[Index];
                m_PlayerStars[Index] = MiniGameMapDefinition.CalcStarRating(m_PlayerScores[Index]);
            }

            // Personal best and prizes use only the prize player's score, even in two-player
            // games.
            bool NewPersonalBest = GameCoreClient.MiniGameRewards.UpdatePersonalBestScore(MiniGameMapDefinition, (int)m_PlayerScores[PlayerPrizeIndex]);
            int PersonalBestScore = GameCoreClient.MiniGameRewards.GetPersonalBest(MiniGameMapDefinition);

            int[] Prizes = GameCoreClient.MiniGameRewards.HandleRewards(MiniGameMapDefinition,
                m_PlayerScores[PlayerPrizeIndex]);

            if (TwoPlayer)
            {
                m_GameComplete.CoinChaseTwoPlayer(m_PlayerCoins[0], m_PlayerTimeBonus[0],
                    (int)m_PlayerScores[0], m_PlayerStars[0], m_PlayerCoins[1], m_PlayerTimeBonus[1],
                    (int)m_PlayerScores[1], m_PlayerStars[1], Prizes, PersonalBestScore, NewPersonalBest,
                    QuitButtonClicked, RestartButtonClicked);

            }
            else
            {
                m_GameComplete.CoinChaseOnePlayer(m_PlayerCoins[PlayerPrizeIndex], m_PlayerTimeBonus[PlayerPrizeIndex],
                    (int)m_PlayerScores[PlayerPrizeIndex], m_PlayerStars[PlayerPrizeIndex], Prizes,
                    PersonalBestScore, NewPersonalBest, QuitButtonClicked, RestartButtonClicked);
            }
        }
        else if(MiniGameManager.Instance.IsRaceGame)
        {
            for (int Index = 0; Index < MiniGameManager.MaxPlayers; ++Index)
            {
                if(PlayerTargets[Index] != null)
                {
                    // Race scores are finish times in seconds. An empty slot gets float.MaxValue
                    // and 0 stars so the occupied slot wins the best-time comparison; player 0
                    // wins ties.
                    m_PlayerScores[Index] = PlayerTargets[Index].RaceTime;
                    m_PlayerStars[Index] = MiniGameMapDefinition.CalcStarRating(m_PlayerScores[Index]);
                }
                else
                {
                    m_PlayerScores[Index] = float.MaxValue;
                    m_PlayerStars[Index] = 0;
                }
            }
            int PlayerIndexBestTime =  (m_PlayerScores[0] <= m_PlayerScores[1]) ? 0 : 1;

            // The personal best and the results screen use whole milliseconds, so 42.5 s becomes
            // 42500.
            bool NewPersonalBest = GameCoreClient.MiniGameRewards.UpdatePersonalBestTime(MiniGameMapDefinition, (int)(m_PlayerScores[PlayerIndexBestTime]*1000.0f));
            int PersonalBestScore = GameCoreClient.MiniGameRewards.GetPersonalBest(MiniGameMapDefinition);

            int[] Prizes = GameCoreClient.MiniGameRewards.HandleRewards(MiniGameMapDefinition, m_PlayerScores[PlayerIndexBestTime]);

            if (TwoPlayer)
            {
                m_GameComplete.MomentumTwoPlayer((int)(m_PlayerScores[0]*1000.0f), m_PlayerStars[0], (int)(m_PlayerScores[1]*1000.0f), m_PlayerStars[1],
                    Prizes, PersonalBestScore, NewPersonalBest, QuitButtonClicked, RestartButtonClicked);
            }
            else
            {
                m_GameComplete.MomentumOnePlayer((int)(m_PlayerScores[PlayerIndexBestTime]*1000.0f), m_PlayerStars[PlayerIndexBestTime], Prizes,
                    PersonalBestScore, NewPersonalBest, QuitButtonClicked, RestartButtonClicked);
            }
        }
    }

    public void GameOver()
    {
        GameCoreClient.AudioManager.StopAllSFX();
        GameCoreClient.AudioManager.PlaySFX2D("GameOver");
        UIHelpers.ShowGameObject(m_PlayerDeath, false);
        UIHelpers.ShowGameObject(m_InGame, false);
        UIHelpers.ShowGameObject(m_Menu, false);
        // Without a game-over panel the rewards screen is built instead; either way the HUD ends
        // in the paused state.
        if (m_GameOver != null)
        {
            UIHelpers.ShowGameObject(m_GameOver, true);
        }
        else
        {
            SetupGameComplete();
        }
        PauseState = true;
    }

    public void SetPause(bool State)
    {
        UIHelpers.ShowGameObject(m_Paused, State);
        PauseState = State;
    }

    public void RestartButtonClicked()
    {
        // Both end buttons ask for confirmation first, and only a Yes response acts.
        UIPopupDialog.ShowDialog("Confirm", "Are you sure you want to restart?", UIPopupDialog.DialogMode.NoYes, RestartConfirmation);
    }

    public void RestartConfirmation(UIPopupDialog.DialogResponse response)
    {
        if (response == UIPopupDialog.DialogResponse.Yes)
        {
            MiniGameManager.Instance.RestartFlightMiniGame();
            // Restarting also fires the menu animator's Switch trigger.
            m_MenuAnimator.SetTrigger("Switch");
        }
    }

    public void QuitButtonClicked()
    {
        UIPopupDialog.ShowDialog("Confirm", "Are you sure you want to quit?", UIPopupDialog.DialogMode.NoYes, QuitConfirmation);
    }

    public void QuitConfirmation(UIPopupDialog.DialogResponse response)
    {
        if (response == UIPopupDialog.DialogResponse.Yes)
        {
            // Marks the fade, pauses the game and fades to black. The quit to title happens only
            // in the fade's completion callback, QuitAfterFade.
            MiniGameManager.Instance.IsFading = true;
            GameCoreClient.PauseGame(true);
            UIFader.FadeToBlack(UIFader.FadeType.Wibble, QuitAfterFade);
        }
    }

    private void QuitAfterFade()
    {
        MiniGameManager.Instance.QuitToTitle();
    }

}
