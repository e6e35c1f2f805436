/*
 * Summary dialog shown when leaving a dungeon, with the name, difficulty, elapsed time, XP, tokens
 * earned and a face for the difficulty offset. ShowDialog fills these fields and marks the dungeon
 * complete in the player state. While the dialog is enabled the time display follows the player
 * state's dungeon timer. Leaving goes through the tokens dialog or straight to a fade, after which
 * the callback runs and the player moves to the map's exit zone.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonExit : MonoBehaviour
{
    public GameObject m_RootDialog;
    public GameObject m_EnterExitRoot;
    public Text m_DungeonNameText;
    public Text m_DungeonDifficultyText;
    public Text m_DungeonTimeText;
    public Text m_DungeonXPText;
    public UIDungeonTokenSlot[] m_DungeonTokens;
    public GameObject[] m_faces;

    private int m_mapID = -1;
    private Action<bool> m_ExitDungeonCallback;
    /// <summary>
    /// Flat pairs of currency ID and amount, built by CalcTokensEarned.
    /// </summary>
    private int[] m_tokensearned;

    public void OnEnable()
    {
        GameCoreClient.PauseGame(true);

        GameCoreClient.PlayerStateClient.AddDungeonTimerModifiedCallback(OnDungeonTimerModified);
    }

    public void OnDisable()
    {
        GameCoreClient.PauseGame(false);

		// Removal is skipped when PlayerStateClient is null.
		if (GameCoreClient.PlayerStateClient != null) {			
			GameCoreClient.PlayerStateClient.RemoveDungeonTimerModifiedCallback (OnDungeonTimerModified);
		}
    }

    public void ShowDialog(int mapID, Action<bool> ExitDungeonCallback )
    {
        m_mapID = mapID;

        MapDefinition m = GameCore.MapDatabase.GetMapDefinition(m_mapID);


        m_DungeonNameText.text = GameCoreClient.TextDatabase.Text(m.playerFacingName);

        m_DungeonDifficultyText.text = GameCoreClient.PlayerStateClient.m_DungeonDifficulty.ToString();

		OnDungeonTimerModified((float)GameCoreClient.PlayerStateClient.m_dungeonTimer);
        
        // XP is floored for display, e.g. 152.9 shows 152.
        int dungeonXP = Mathf.FloorToInt(GameCoreClient.PlayerStateClient.m_dungeonXP.Value); //int number no decimal place
        m_DungeonXPText.text = dungeonXP.ToString();

        m_tokensearned = CalcTokensEarned();
        ShowTokensEarned();

        int recommended = (int)PlayerBase.Player.GetPlayerState().m_RecommendedDifficulty;
		int offset = (int)GameCoreClient.PlayerStateClient.m_DungeonDifficulty - recommended;

        offset = Mathf.Clamp(offset, -5, 5); //from -5 to 5
        offset += 5; //from 0 to 10
        int bit = 1 << (offset); //from 0 to 0001000
        UIHelpers.ShowObjects(m_faces, bit);

        Show(true);

        // Marked complete each time the summary is shown, before any exit choice is made.
        GameCoreClient.PlayerStateClient.SetDungeonComplete();

        m_ExitDungeonCallback = ExitDungeonCallback;
    }

	public void OnDungeonTimerModified( float val )
	{
		int hours = Mathf.FloorToInt(val / 3600);
		int minutes = Mathf.FloorToInt(val / 60 % 60);
		int seconds = Mathf.FloorToInt(val % 60);
		
		m_DungeonTimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
	}

	public void ShowTokensEarned()
	{
		//load currencies
		for( int i=0; i<m_DungeonTokens.Length; i++ )
		{
			int currencyid = 0;
			int numtokens = 0;
			// Slot i reads the pair at 2i; slots past the earned list show currency 0 with 0
			// tokens, e.g. earned [7, 3] fills slot 0 and blanks the rest.
			int t = i << 1;
			if( t < m_tokensearned.Length )
			{
				currencyid = m_tokensearned[t];
				numtokens = m_tokensearned[t+1];
			}
			
			m_DungeonTokens[i].UpdateCurrencySlot( currencyid, numtokens );
		}
	}
	
	/// <summary>
	/// DungeonTokenTotals is read as currency and amount pairs; earned is the current inventory
	/// amount minus that amount, and only currencies with a positive gain are kept.
	/// </summary>
	private int[] CalcTokensEarned()
	{
        SyncArrayInt arr = GameCoreClient.PlayerStateClient.DungeonTokenTotals();
        
        int count = arr.Count;

		List<int> tokensearned = new List<int> ();
		
		for( int i=0; i<count; i+=2 )
		{
			int currencyid = arr[i];
            int numtokens = arr[i + 1];
			int totaltokens = GameCoreClient.UserInventoryClient.GetCurrencyAmount(currencyid);
			
			int earned = totaltokens - numtokens;
			if (earned > 0)
			{
				tokensearned.Add( currencyid );
				tokensearned.Add( earned );
			}
		}
		
		return tokensearned.ToArray();

	}

	private void Show(bool bShow)
	{
        UIHelpers.ShowGameObject(m_RootDialog, bShow);
        UIHelpers.ShowGameObject(m_EnterExitRoot, bShow);
        UIHelpers.ShowGameObject(this.gameObject, bShow);
    }

    public void ShowTokensDialog()
    {
        // Closing the tokens screen leads straight into ExitDungeon.
        UIDungeonDialog.ShowDungeonTokensDialog(ExitDungeon);
    }

    public void ExitDungeon()
    {
        UIFader.FadeToBlack(UIFader.FadeType.Misc1, _ExitMap);
    }
    
    /// <summary>
    /// Runs after the fade: it notifies with true, hides the dialog, then moves to the map's exit
    /// map at its entry point.
    /// </summary>
    public void _ExitMap()
    {
        if ( m_ExitDungeonCallback != null )
        {
            m_ExitDungeonCallback.Invoke(true);
        }

		Show(false);

		MapDefinition m = GameCore.MapDatabase.GetMapDefinition(m_mapID);
		GameCoreClient.TransitionToZone(m.exitMapID, m.entryPointName );
    }
}
