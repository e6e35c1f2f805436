/*
 * Turns one player's controller input into attack animations and scores the hits. SetCharacter
 * picks the active character model, caches its EventCatcher and clears the scores. Update then
 * maps buttons and tilt to attack names and sends them through that catcher. When an attack's
 * impact event arrives, PlayImpactVFX asks the matching slime whether it was hittable, plays
 * tinted effects, and updates the running total and the positive and non-positive tallies read at
 * game over.
 */
using UnityEngine;
using UnityEngine.UI;

public class RobotArm : MonoBehaviour
{
    public GameObject[] m_Characters;
    public ParticleSystem[] m_VFXHit;
    public ParticleSystem[] m_VFXMiss;
    public SlimeController[] m_slimes;
    public WackaMoleGame m_GameController;
    public Text m_ScoreText;
    public GameObject m_NegativeScoreIndicator;
    VFXTint[] m_VFXHitTinters;

    public CharacterRace m_race;


    EventCatcher m_Catcher;
    public int playerindex = 0;
    int m_PlayerScore;
    int EvilScore;
    int FriendlyScore;

    public void OnEnable()
    {
        int vfxcount = m_VFXHit.Length;
        m_VFXHitTinters = new VFXTint[vfxcount];

        for (int i = 0; i < vfxcount; i++)
        {
            m_VFXHitTinters[i] = m_VFXHit[i].GetComponent<VFXTint>();
        }
    }

    public void PlayAnim(string name)
    {
        m_Catcher.PlayAnim(name);
    }

    public void SetCharacter(int index)
    {
        m_race = CharacterRace.None;

        if (index == 1)
        {
            m_race = CharacterRace.Tyrax;
        }

        if (index == 2)
        {
            m_race = CharacterRace.Mako;
        }

        // The mask has only bit index set; for example, index 2 gives 4.
        UIHelpers.ShowObjects(m_Characters, 1 << index);
        m_Catcher = m_Characters[index].GetComponent<EventCatcher>();

        m_PlayerScore = 0;
        EvilScore = 0;
        FriendlyScore = 0;
        UpdateScore();
        UIHelpers.ShowGameObject(m_NegativeScoreIndicator, false);

    }

    public void HideAllPlayers()
    {
        UIHelpers.ShowObjects(m_Characters, 0);
        m_ScoreText.text = string.Empty;
    }

    public void UpdateScore()
    {
        m_ScoreText.text = m_PlayerScore.ToString();
    }

    public void TintVFX(int index, int colourindex)
    {
        m_VFXHitTinters[index].SetTint(colourindex);
    }

    /// <summary>
    /// index selects the same slot in m_slimes, m_VFXHit, m_VFXMiss and the tinters, so those
    /// arrays must line up. EventCatcher passes 0 to 3.
    /// </summary>
    public void PlayImpactVFX(int index)
    {
        bool wasDead = m_slimes[index].KillSlime();
        if (wasDead)
        {
            int colIndex = m_slimes[index].GetSlimeColourIndex();
            TintVFX(index, colIndex);
            m_VFXHit[index].Play();
            int scoreGained = m_slimes[index].GetSlimeScore();
            // Positive gains go to EvilScore, and zero or negative ones go to FriendlyScore. The
            // displayed total is clamped at zero: from 300, a -500 slime leaves 0 on screen and
            // -500 in FriendlyScore.
            m_PlayerScore += scoreGained;
            if(scoreGained > 0)
            {
                EvilScore += scoreGained;
            }
            else
            {
                FriendlyScore += scoreGained;
            }
            

            if (m_PlayerScore < 0)
            {
                //Reset player score
                m_PlayerScore = 0;
            }

            UpdateScore();
            m_VFXMiss[index].Play();

            if(colIndex == 1)
            {
                UIHelpers.ShowGameObject(m_NegativeScoreIndicator, true);
            }

            GameCoreClient.AudioManager.PlaySFX2D("SlimeAttack");
        }
        else
        {
            m_VFXMiss[index].Play();
            GameCoreClient.AudioManager.PlaySFX2D("SlimeDamage");
        }
    }

    public void Update()
    {
        if (WackaMoleGame.IsPaused || !m_GameController.IsInGame())
        {
            return;
        }

        MiniGameFigure ply = m_GameController.GetPlayerFigure(playerindex);

        if (ply != null)
        {
            // Button 1 is tested first, so with both buttons held only a right attack is
            // requested. A downward tilt (negative y) selects the 02 variant.
            if (ply.IsButtonDown(1))
            {
                if (ply.AccelerometerJoystickXY.y < 0.0f)
                {
                    PlayAnim("RightAttack02");
                }
                else
                {
                    PlayAnim("RightAttack01");
                }
            }
            else if (ply.IsButtonDown(0))
            {
                if (ply.AccelerometerJoystickXY.y < 0.0f)
                {
                    PlayAnim("LeftAttack02");
                }
                else
                {
                    PlayAnim("LeftAttack01");
                }
            }

        }
    }

    public int GetScore()
    {
        return m_PlayerScore;
    }
    public int GetFriendlyScore()
    {
        return FriendlyScore;
    }

    public int GetEvilScore()
    {
        return EvilScore;
    }
}
