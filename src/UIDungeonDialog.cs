/*
 * Central access point for the dungeon enter, exit and token dialogs. Static methods route calls
 * to the one live instance, which is set in Start, and return false when no instance exists. It
 * also maps a dungeon level to a pair of loot tint colours taken from inspector data.
 */
using System;
using Framework;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeonDialog : MonoBehaviour
{
    static private UIDungeonDialog m_Dialog = null;

    public UIDungeonEnter   m_EnterDialog;
	public UIDungeonExit   m_ExitDialog;
	public UIDungeonTokens   m_TokensDialog;
	public Button[] m_buttons;

    /// <summary>
    /// One level band for loot tints; m_Level is the highest dungeon level the band covers.
    /// </summary>
    [System.Serializable]
    public class LootColourInfo
    {
        public int m_Level;
        public Color m_ColorInner;
        public Color m_ColorOuter;
    }

    public LootColourInfo[] m_LootColourInfo;

    void Start()
    {
        m_Dialog = this;
    }

    void OnDestroy()
    {
        m_Dialog = null;
    }

    static public bool ShowDungeonEnterDialog( int mapID, Action<int,int> EnterDungeonCallback )
    {
        if( m_Dialog != null )
        {
            m_Dialog.ShowEnterDialog(mapID, EnterDungeonCallback );

            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes the first band whose m_Level is at least the level, so bands must be listed in
    /// ascending order; e.g. bands 10 and 20 give level 15 the second band's colour, and levels
    /// above every band get gray.
    /// </summary>
    public Color _GetDungeonLootColourInner(int dungeonlevel)
    {
        Color c = Color.gray;

        for (int i = 0; i < m_LootColourInfo.Length; i++)
        {
            if (dungeonlevel <= m_LootColourInfo[i].m_Level)
            {
                c = m_LootColourInfo[i].m_ColorInner;
                break;
            }
        }

        return c;
    }

    public Color _GetDungeonLootColourOuter(int dungeonlevel)
    {
        Color c = Color.gray;

        for (int i = 0; i < m_LootColourInfo.Length; i++)
        {
            if (dungeonlevel <= m_LootColourInfo[i].m_Level)
            {
                c = m_LootColourInfo[i].m_ColorOuter;
                break;
            }
        }

        return c;
    }

	/// <summary>
	/// Outside a dungeon it shows an error popup and calls the callback with false; it returns
	/// false both then and when no dialog instance exists.
	/// </summary>
	static public bool ShowDungeonExitDialog( Action<bool> ExitDungeonCallback )
	{
		if( m_Dialog != null )
		{
			if( GameCoreClient.PlayerStateClient.IsDungeon == true )
			{
				m_Dialog.ShowExitDialog( ExitDungeonCallback );
				return true;
			}
			else
			{
				UIPopupDialog.ShowDialog( "ERROR!", "You aren't in a dungeon you muppet...", UIPopupDialog.DialogMode.Ok, null );
				if( ExitDungeonCallback != null )
				{
					ExitDungeonCallback(false);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Tokens dialog opens without changing the enter and exit button mask.
	/// </summary>
	static public bool ShowDungeonTokensDialog( Action TokenScreenExitCallback )
	{
		if( m_Dialog != null )
		{
			m_Dialog.ShowTokensDialog( TokenScreenExitCallback );
			return true;
		}
		return false;
	}

	/// <summary>
	/// Does nothing when no dialog instance exists.
	/// </summary>
	static public void SetSelectedDungeonToken( int currencyID )
	{
		if( m_Dialog != null )
		{			
			m_Dialog.m_TokensDialog.SetSelectedCurrencyText( currencyID );
		}
	}

    public void ShowEnterDialog( int mapID, Action<int,int> EnterDungeonCallback )
    {
        // Mask 1 shows only button 0; the exit dialog below uses 6, buttons 1 and 2.
        int buttonmask = 1;
        UIHelpers.ShowButtons( m_buttons, buttonmask );

        m_EnterDialog.ShowDialog( mapID, EnterDungeonCallback );
    }

	public void ShowExitDialog( Action<bool> ExitDungeonCallback )
	{
		int buttonmask = 6;
		UIHelpers.ShowButtons( m_buttons, buttonmask );

		int mapID = GameCoreClient.PlayerStateClient.DungeonMapID;

		m_ExitDialog.ShowDialog( mapID, ExitDungeonCallback );
	}

	public void ShowTokensDialog( Action TokenScreenExitCallback )
	{		
		m_TokensDialog.ShowDialog( TokenScreenExitCallback );
	}

    /// <summary>
    /// Gray is returned when no dialog instance exists, the same as for a level above every band.
    /// </summary>
    static public Color GetDungeonLootColourInner(int dungeonlevel)
    {
        Color c = Color.gray;

        if (m_Dialog != null)
        {
            c = m_Dialog._GetDungeonLootColourInner( dungeonlevel );
        }
        return c;
    }

    static public Color GetDungeonLootColourOuter(int dungeonlevel)
    {
                Color c = Color.gray;

        if (m_Dialog != null)
        {
            c = m_Dialog._GetDungeonLootColourOuter( dungeonlevel );
        }
        return c;
    }
}
