/*
 * Fills in and shows an end-of-minigame results panel for three game modes, each with a one-player
 * and a two-player form. Each mode method follows the same sequence: set the player layout, set up
 * buttons and their callbacks, fill the stat rows and score values, pick the winner, show the
 * personal best and rewards, then make the panel visible. The winner's star count and the
 * personal-best and reward flags are stored in fields so the SFX methods, called later, can pick
 * or skip sounds. Button clicks go to whichever callbacks the last mode method stored.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIMinigameRewards : MonoBehaviour {

    public Button[] m_Buttons;
    public GameObject[] m_RewardRoots;

    public GameObject[] m_StatRoots;
    public GameObject[] m_ScoreRoots;   // stat root, score root

    public GameObject[] m_StatRootsP1;
    public GameObject[] m_StatRootsP2;

    public Text[] m_StatTextP1;
    public UIValueText[] m_StatTextValueP1;
    public Text[] m_StatTextP2;
    public UIValueText[] m_StatTextValueP2;

    public UIValueText m_ScoreTextValueP1;
    public UIValueText m_ScoreTextValueP2;

    public GameObject[] m_PersonalBestRoots;
    public UIValueText m_PersonalBestValue;

    public GameObject[] m_StarRoots;
    public Text m_FinalScoreText;
    public UIValueText m_FinalScoreTextValue;

    public UIValueText m_GoldRewardTextValue;
    public UIValueText m_FragmentsRewardTextValue;    

    /// <summary>
    /// Sound ids indexed by the SFX methods: 0 is game complete, 1 the score loop, 3 the final
    /// score, 4 to 8 one per star count from 1 to 5, and 9 the personal best. The array therefore
    /// needs at least ten entries.
    /// </summary>
    [SFX]
	public int[] m_sfx;
    /// <summary>
    /// Set by ShowPersonalBest and ShowRewards. Read only by SFX_PersonalBest and
    /// SFX_ScoreloopStart2, which use them to decide whether their sounds play.
    /// </summary>
    private bool m_ispersonalbest = false;
    private bool m_hasrewards = false;
    /// <summary>
    /// Handle of the running score loop, kept so SFX_ScoreloopStop can fade it out. It is null when
    /// no loop was started or after the loop was stopped.
    /// </summary>
    private AudioController m_scoresound;


    /// <summary>
    /// Each event holds one callback at a time, because the Show...Button methods assign rather
    /// than add. A new results screen therefore replaces the previous game's handlers.
    /// </summary>
    private event Action m_QuitButtonCallback;
    private event Action m_RestartButtonCallback;
    private event Action m_ContinueButtonCallback;

    /// <summary>
    /// Star count of the winning score, stored by SetWinningScore for SFX_Stars. Starts at 1.
    /// </summary>
    private int m_numstars = 1;

    public void Show( bool bShow ) {
        UIHelpers.ShowGameObject( this.gameObject, bShow );
    }

    /// <summary>
    /// Passes 1 for any player count other than 2, and 3 (bits 0 and 1) for two players, so the
    /// stat and score roots switch together. It also resets both score values to plain numbers,
    /// which is why the time modes set isTime only after calling this.
    /// </summary>
    public void SetNumPlayerLayout( int numplayers ) {
        int rootindex = 1;
        if( numplayers == 2 ) {
            rootindex = 3;
        }
        UIHelpers.ShowObjects( m_StatRoots, rootindex );
        UIHelpers.ShowObjects( m_ScoreRoots, rootindex );
        m_ScoreTextValueP1.isTime = false;
        m_ScoreTextValueP2.isTime = false;
    }

    /// <summary>
    /// Builds a value with the low winningstars bits set: 3 stars gives 1|2|4 = 7, while 0 or a
    /// negative count gives 0. The star count is also kept for SFX_Stars, which clamps it to 1–5.
    /// </summary>
    public void SetWinningScore( string winningscorestring, int winningscore, int winningstars, bool isTime ) {

        m_FinalScoreText.text = winningscorestring;
        m_FinalScoreTextValue.isTime = isTime;
        m_FinalScoreTextValue.Val = winningscore;
        int rootindex = 0;
        for( int i = 0; i < winningstars; ++i ) {
            rootindex = rootindex | ( 1 << i );
        }
        UIHelpers.ShowObjects( m_StarRoots, rootindex );
        m_numstars = winningstars;
    }

    /// <summary>
    /// index must be valid in both m_StatTextP1 and m_StatTextValueP1; the mode methods use only 0
    /// and 1.
    /// </summary>
    public void ShowStatP1( int index, string name, int value ) {
        m_StatTextP1[ index ].text = name;
        m_StatTextValueP1[ index ].Val = value;
    }

    public void ShowStatP2( int index, string name, int value ) {
        m_StatTextP2[ index ].text = name;
        m_StatTextValueP2[ index ].Val = value;
    }

    /// <summary>
    /// Passes 2 to the personal-best roots when this result is a new best and 1 otherwise.
    /// PersonalBest is displayed in both cases, formatted as a time when isTime is set.
    /// </summary>
    public void ShowPersonalBest(int PersonalBest, bool IsPersonalBest, bool isTime) {
        m_ispersonalbest = IsPersonalBest;
        m_PersonalBestValue.isTime = isTime;
        m_PersonalBestValue.Val = PersonalBest;
        if( IsPersonalBest ) {
            UIHelpers.ShowObjects( m_PersonalBestRoots, 2 );
        } else {
            UIHelpers.ShowObjects( m_PersonalBestRoots, 1 );
        }
    }

    /// <summary>
    /// A null array means no rewards: both values show 0, root value 2 is used, and
    /// SFX_ScoreloopStart2 stays silent. A non-null array must have at least two entries, gold at
    /// index 0 and fragments at index 1; for {100, 100} both show 100 and root value 1 is used.
    /// </summary>
    public void ShowRewards( int[] Rewards ) {

        m_hasrewards = false;

        int rewardroot_index = 2;
        int goldreward = 0;
        int fragmentsreward = 0;

        if( Rewards != null ) {
            goldreward = Rewards[0];
            fragmentsreward = Rewards[1];
            rewardroot_index = 1;
            m_hasrewards = true;
        }

        m_GoldRewardTextValue.Val = goldreward;
        m_FragmentsRewardTextValue.Val = fragmentsreward;

        UIHelpers.ShowObjects( m_RewardRoots, rewardroot_index );
    }

    /// <summary>
    /// Score-mode layout with a single continue button; the winner data is simply player one's
    /// score and stars. The layout call must come before the score values are set, since
    /// SetNumPlayerLayout resets their time formatting.
    /// </summary>
    public void SlimeAttackOnePlayer( int EvilSlimeScoreP1, int FriendlySlimeScoreP1, int FinalScoreP1, int numstarsP1, int[] Rewards, int PersonalBest, bool IsPersonalBest, Action ContinueCallback ) {

        SetNumPlayerLayout( 1 );
        ShowContinueButton( ContinueCallback );

        UIHelpers.ShowObjects( m_StatRootsP1, 3 );  // evil slimes, friendly slimes
        ShowStatP1( 0, "EVIL SLIMES", EvilSlimeScoreP1 );
        ShowStatP1( 1, "FRIENDLY SLIMES", FriendlySlimeScoreP1 );

        m_ScoreTextValueP1.Val = FinalScoreP1;

        int winningscore = FinalScoreP1;
        int winningstars = numstarsP1;
        
        SetWinningScore( "FINAL SCORE", winningscore, winningstars, false );
        ShowPersonalBest( PersonalBest, IsPersonalBest, false );
        ShowRewards( Rewards );

        Show( true );
    }

    /// <summary>
    /// Both players' rows are filled, then the higher final score decides the banner, score and
    /// stars. Because the test is strictly greater, a tie is shown as a player one win.
    /// PersonalBest and Rewards are single values for the whole screen, not per player.
    /// </summary>
    public void SlimeAttackTwoPlayer( int EvilSlimeScoreP1, int FriendlySlimeScoreP1, int FinalScoreP1, int numstarsP1, int EvilSlimeScoreP2, int FriendlySlimeScoreP2, int FinalScoreP2, int numstarsP2, int[] Rewards, int PersonalBest, bool IsPersonalBest, Action ContinueCallback ) {

        SetNumPlayerLayout( 2 );
        ShowContinueButton( ContinueCallback );

        UIHelpers.ShowObjects( m_StatRootsP1, 3 );  // evil slimes, friendly slimes
        UIHelpers.ShowObjects( m_StatRootsP2, 3 );  

        ShowStatP1( 0, "EVIL SLIMES", EvilSlimeScoreP1 );
        ShowStatP1( 1, "FRIENDLY SLIMES", FriendlySlimeScoreP1 );

        ShowStatP2( 0, "EVIL SLIMES", EvilSlimeScoreP2 );
        ShowStatP2( 1, "FRIENDLY SLIMES", FriendlySlimeScoreP2 );

        m_ScoreTextValueP1.Val = FinalScoreP1;
        m_ScoreTextValueP2.Val = FinalScoreP2;

        string winningscorestring = "PLAYER 1 WINS!";
        int winningscore = FinalScoreP1;
        int winningstars = numstarsP1;
        if( FinalScoreP2 > FinalScoreP1 ) {            
            winningscorestring = "PLAYER 2 WINS!";
            winningscore = FinalScoreP2;
            winningstars = numstarsP2;
        }

        SetWinningScore( winningscorestring, winningscore, winningstars, false );
        ShowPersonalBest( PersonalBest, IsPersonalBest, false );
        ShowRewards( Rewards );

        Show( true );
    }


    /// <summary>
    /// Same flow as the slime one-player screen, but with quit and restart buttons in place of
    /// continue.
    /// </summary>
    public void CoinChaseOnePlayer( int CoinBonusP1, int TimeBonusP1, int FinalScoreP1, int numstarsP1, int[] Rewards, int PersonalBest, bool IsPersonalBest, Action QuitCallack, Action RestartCallback ) {

        SetNumPlayerLayout( 1 );
        ShowQuitRestartButtons( QuitCallack, RestartCallback );

        //coin rush only scene
        UIHelpers.ShowObjects( m_StatRootsP1, 3 );  // coinbonusp1, timebonusp1
        ShowStatP1( 0, "COIN BONUS", CoinBonusP1 );
        ShowStatP1( 1, "TIME BONUS", TimeBonusP1 );
        
        m_ScoreTextValueP1.Val = FinalScoreP1;
        
        int winningscore = FinalScoreP1;
        int winningstars = numstarsP1;

        SetWinningScore( "FINAL SCORE", winningscore, winningstars, false );
        ShowPersonalBest( PersonalBest, IsPersonalBest, false );
        ShowRewards( Rewards );

        Show( true );
    }

    /// <summary>
    /// The winner is chosen as in SlimeAttackTwoPlayer: the higher final score wins, and a tie goes
    /// to player one.
    /// </summary>
    public void CoinChaseTwoPlayer( int CoinBonusP1, int TimeBonusP1, int FinalScoreP1, int numstarsP1, int CoinBonusP2, int TimeBonusP2, int FinalScoreP2, int numstarsP2, int[] Rewards, int PersonalBest, bool IsPersonalBest, Action QuitCallack, Action RestartCallback) {

        SetNumPlayerLayout( 2 );
        ShowQuitRestartButtons( QuitCallack, RestartCallback );

        //coinrush only scene
        UIHelpers.ShowObjects( m_StatRootsP1, 3 );  // coinbonusp1, timebonusp1
        UIHelpers.ShowObjects( m_StatRootsP2, 3 );  // coinbonusp2, timebonusp2

        ShowStatP1( 0, "COIN BONUS", CoinBonusP1 );
        ShowStatP1( 1, "TIME BONUS", TimeBonusP1 );

        ShowStatP2( 0, "COIN BONUS", CoinBonusP2 );
        ShowStatP2( 1, "TIME BONUS", TimeBonusP2 );

        m_ScoreTextValueP1.Val = FinalScoreP1;
        m_ScoreTextValueP2.Val = FinalScoreP2;

        string winningscorestring = "PLAYER 1 WINS!";
        int winningscore = FinalScoreP1;
        int winningstars = numstarsP1;
        if( FinalScoreP2 > FinalScoreP1 ) {
            winningscorestring = "PLAYER 2 WINS!";
            winningscore = FinalScoreP2;
            winningstars = numstarsP2;
        }

        SetWinningScore( winningscorestring, winningscore, winningstars, false );
        ShowPersonalBest( PersonalBest, IsPersonalBest, false );
        ShowRewards( Rewards );

        Show( true );
    }




    /// <summary>
    /// Time mode: value 0 hides every stat row, and the score, winning score and personal best are
    /// all formatted as times.
    /// </summary>
    public void MomentumOnePlayer( int TimeP1, int numstarsP1, int[] Rewards, int PersonalBest, bool IsPersonalBest, Action QuitCallack, Action RestartCallback ) {

        SetNumPlayerLayout( 1 );
        ShowQuitRestartButtons( QuitCallack, RestartCallback );

        UIHelpers.ShowObjects( m_StatRootsP1, 0 );
        // isTime is set here after SetNumPlayerLayout has cleared it, so a later score game reusing
        // the panel shows a plain score again.
        m_ScoreTextValueP1.isTime = true;
        m_ScoreTextValueP1.Val = TimeP1;

        int winningscore = TimeP1;
        int winningstars = numstarsP1;
        SetWinningScore( "FINAL SCORE", winningscore, winningstars, true );
        ShowPersonalBest( PersonalBest, IsPersonalBest, true );

        ShowRewards( Rewards );

        Show( true );
    }

    /// <summary>
    /// The lower time wins here, so the comparison is the reverse of the score modes; equal times
    /// still go to player one. For example, 42 against 39 shows PLAYER 2 WINS! with 39 and player
    /// two's stars.
    /// </summary>
    public void MomentumTwoPlayer( int TimeP1, int numstarsP1, int TimeP2, int numstarsP2, int[] Rewards, int PersonalBest, bool IsPersonalBest, Action QuitCallack, Action RestartCallback ) {

        SetNumPlayerLayout( 2 );
        ShowQuitRestartButtons( QuitCallack, RestartCallback );

        UIHelpers.ShowObjects( m_StatRootsP1, 0 );
        UIHelpers.ShowObjects( m_StatRootsP2, 0 );
        
        m_ScoreTextValueP1.isTime = true;
        m_ScoreTextValueP1.Val = TimeP1;
        m_ScoreTextValueP2.isTime = true;
        m_ScoreTextValueP2.Val = TimeP2;

        string winningscorestring = "PLAYER 1 WINS!";
        int winningscore = TimeP1;
        int winningstars = numstarsP1;
        if( TimeP2 < TimeP1 /* Less Time = Better! */ ) {
            winningscorestring = "PLAYER 2 WINS!";
            winningscore = TimeP2;
            winningstars = numstarsP2;
        }

        SetWinningScore( winningscorestring, winningscore, winningstars, true );
        ShowPersonalBest( PersonalBest, IsPersonalBest, true );
        ShowRewards( Rewards );

        Show( true );
    }

    /// <summary>
    /// Fills the coin chase one-player screen with fixed sample values, where the 7500 coin bonus
    /// plus the 1000 time bonus matches the 8500 final score. The null callbacks make the buttons
    /// do nothing.
    /// </summary>
    public void OnePlayerGameOverTest() {
        
        int coinbonus = 7500;
        int timebonus = 1000;
        int finalscore = 8500;
        int numstars = 5;
        int[] rewards = { 100,100 };
        int pb = 150000;
        bool ispb = false;

        CoinChaseOnePlayer( coinbonus, timebonus, finalscore, numstars, rewards, pb, ispb, null, null );
    }

    /// <summary>
    /// Sample two-player coin chase: 11500 beats 8500, so player two wins. The null rewards show
    /// the no-reward root with zeros, and the personal-best flag is set.
    /// </summary>
    public void TwoPlayerGameOverTest() {

        int coinbonusp1 = 7500;
        int timebonusp1 = 1000;
        int finalscorep1 = 8500;
        int numstarsp1 = 5;
        int coinbonusp2 = 9500;
        int timebonusp2 = 2000;
        int finalscorep2 = 11500;
        int numstarsp2 = 5;
        int[] rewards = null;
        int pb = 150000;
        bool ispb = true;

        CoinChaseTwoPlayer( coinbonusp1, timebonusp1, finalscorep1, numstarsp1, coinbonusp2, timebonusp2, finalscorep2, numstarsp2, rewards, pb, ispb, null, null );

    }

    //ui callbacks
    public void ShowQuitRestartButtons( Action QuitCallback, Action RestartCallback ) {
        UIHelpers.ShowButtons( m_Buttons, 3 );
        m_QuitButtonCallback = QuitCallback;
        m_RestartButtonCallback = RestartCallback;
    }

    public void ShowContinueButton( Action ContinueCallback ) {
        UIHelpers.ShowButtons( m_Buttons, 4 );
        m_ContinueButtonCallback = ContinueCallback;
    }

    public void OnClickQuit() {
        if( m_QuitButtonCallback != null ) {
            m_QuitButtonCallback();        
        }
    }

    public void OnClickRestart() {
        if( m_RestartButtonCallback != null ) {
            m_RestartButtonCallback();
        }
    }

    /// <summary>
    /// Hides the panel before running the callback, so a callback that shows this panel again is
    /// not undone afterwards. Quit and restart leave visibility to their callbacks.
    /// </summary>
    public void OnClickContinue() {
        Show( false );
        if( m_ContinueButtonCallback != null ) {
            m_ContinueButtonCallback();
        }        
    }


    //sfx
    public void SFX_GameComplete() {
        GameCoreClient.AudioManager.PlaySFX2D( m_sfx[0] );
    }

    public void SFX_FinalScore() {
        GameCoreClient.AudioManager.PlaySFX2D( m_sfx[3] );
    }

    /// <summary>
    /// Clamps the stored star count to 1–5 and adds 3, so 0 stars plays m_sfx[4] and 7 stars plays
    /// m_sfx[8].
    /// </summary>
    public void SFX_Stars() {
        int sfx_index = Mathf.Clamp( m_numstars, 1, 5 );
        GameCoreClient.AudioManager.PlaySFX2D( m_sfx[3 + sfx_index] );
    }

    public void SFX_ScoreloopStart() {
        m_scoresound = GameCoreClient.AudioManager.PlaySFX2D( m_sfx[1] );
    }

    /// <summary>
    /// Fades the loop out with 0.1 and drops the handle, so a second call, or a call with no loop
    /// running, does nothing.
    /// </summary>
    public void SFX_ScoreloopStop() {
        if( m_scoresound != null ) {
            m_scoresound.FadeAndDisable(0.1f);
            m_scoresound = null;
        }
    }

    /// <summary>
    /// Plays the same loop as SFX_ScoreloopStart, but only when the last ShowRewards call had
    /// rewards.
    /// </summary>
    public void SFX_ScoreloopStart2() {
        if( m_hasrewards ) {
            m_scoresound = GameCoreClient.AudioManager.PlaySFX2D( m_sfx[1] );
        }
    }

    public void SFX_PersonalBest() {
        if( m_ispersonalbest ) {
            GameCoreClient.AudioManager.PlaySFX2D( m_sfx[9] );
        }
    }

}
