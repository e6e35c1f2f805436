/*
 * Shows one player's score, or a race timer and lap counter, rewriting text only when the shown
 * value changes. In race games it reads the matched player's race time; coin collect counts that
 * time down, and other race modes also show laps. Non-race games show the manager's total score.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework;

public class UIFlightMiniGameScore : MonoBehaviour 
{
    public int m_PlayerIndex;
    public Text m_ScoreText;
    public Text m_LapText;

    int m_LastLap;
    int m_LastScore;

    void OnEnable()
    {
        m_LastScore = 0;
        // The lap display starts at 1, so it reads 1 / N before the race begins.
        m_LastLap = 1;

        if (MiniGameManager.Instance.IsRaceGame)
        {
            SetTimerText(0);
            // coin collect shows score that counts up and has a max lap x / y
            if (!MiniGameManager.Instance.IsCoinCollect)
            {
                // {0:D1} writes each integer with at least one digit, e.g. 2 / 3.
                m_LapText.text = string.Format("{0:D1} / {1:D1}", m_LastLap, MiniGameManager.Instance.NumLaps);
            }
        }
        else
        {
            m_ScoreText.text = m_LastScore.ToString();
        }
    }

    public void SetTimerText(float Time)
    {
        // count down
        if (MiniGameManager.Instance.IsCoinCollect)
        {
            // Coin collect counts down: the countdown minus elapsed time, floored at 0, so 60 -
            // 12.5 gives 47.5.
            Time = Mathf.Max(MiniGameManager.Instance.Countdown - Time, 0.0f);
        }

        UIHelpers.SetTimerText(m_ScoreText, Time);
    }

    public void Update()
    {
        if (MiniGameManager.Instance.IsRaceGame)
        {
            int PlayerIndex = -1;
            FlightMiniGamePlayerControl[] PlayerTargets = MiniGameManager.Instance.PlayerTargets();
            for (int Index = 0; Index < MiniGameManager.MaxPlayers; ++Index)
            {
                // Player index -1 takes the first slot. If no slot matches, PlayerIndex stays -1
                // and the update is skipped.
                if ((PlayerTargets[Index] != null && PlayerTargets[Index].PlayerIndex == m_PlayerIndex) || m_PlayerIndex == -1)
                {
                    PlayerIndex = Index;
                    break;
                }
            }
            if (PlayerIndex == -1 || PlayerTargets[PlayerIndex] == null)
            {
                return;
            }
            float Time = PlayerTargets[PlayerIndex].RaceTime;
            SetTimerText(Time);

            // coin collect shows score that counts up and has a max lap x / y
            if (!MiniGameManager.Instance.IsCoinCollect)
            {
                // Clamped to 1..NumLaps, so a CurrentLap of 4 in a 3-lap race still shows 3 / 3.
                int Lap = Mathf.Clamp(PlayerTargets[PlayerIndex].CurrentLap, 1, MiniGameManager.Instance.NumLaps);
                if (m_LastLap != Lap)
                {
                    m_LastLap = Lap;
                    m_LapText.text = string.Format("{0:D1} / {1:D1}", m_LastLap, MiniGameManager.Instance.NumLaps);
                }
            }
        }
        else
        {
            int Score = MiniGameManager.Instance.GetTotalScore();

            if (Score != m_LastScore)
            {
                m_LastScore = Score;
                m_ScoreText.text = m_LastScore.ToString();
            }
        }
    }
}
