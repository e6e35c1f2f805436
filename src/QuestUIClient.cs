/*
 * Client quest UI that holds a quest's localised stage texts, pushes stage changes to the quest
 * tab for the quest currently shown, and opens dialogs. One dialog owner and one result are shared
 * by all instances, so only one quest holds the dialog lock at a time. Each listener overload
 * writes its own code into that result: 2 for yes and 1 for no, the option index plus one, or 1.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;

public sealed class QuestUIClient : QuestUI
{
    public QuestUIClient()
    {
        StageText = new List<string>( 8 );
    }
    public List<string> StageText { get; private set; }

    /// <summary>
    /// Sets up a possibly reused instance: it takes a fallback character when the owner is a
    /// character item handler, looks up the graph's stage text ids, and puts the shared result back
    /// to 0.
    /// </summary>
    public override void Initialise( Quest quest )
    {
        owner = quest;
        QuestCharacterItemHandler characterItem = quest.Owner as QuestCharacterItemHandler;
        if ( characterItem != null )
            fallbackCharacterID = characterItem.character;

        StageText.Clear();
        int[] stageText = owner.Graph.stageText;
        if ( stageText != null )
        {
            for ( int n = 0; n < stageText.Length; ++n )
                StageText.Add( GameCoreClient.TextDatabase.Text( stageText[n] ) );
        }

        dialogResult = 0;
    }

    public override bool CanShow
    {
        // Shown only when the graph has the ShowInLog flag and at least one stage text.
        get { return ( owner.Graph.flags & QuestFlag.ShowInLog ) == QuestFlag.ShowInLog && StageText.Count != 0; }
    }

	public void ForceUpdateProgress()
	{
		bool pinned = (owner.Manager as QuestManagerClient).IsPinned( owner );
		int currentStage = owner.CurrentStage;
		// A negative stage is shown as stage 0, and a stage without text shows nothing.
		if ( currentStage < 0 )
			currentStage = 0;

		if ( currentStage < StageText.Count )
			UIQuestTab.SetQuestPending( owner.GraphID, owner.Graph.Title(), pinned, StageText[currentStage], false );
	}

    public override void UpdateProgress( int oldStage, int newStage )
    {
        // Does nothing unless the quest can be shown and is the quest active in the UI.
        if ( !CanShow || !( owner.Manager as QuestManagerClient ).IsActiveInUI( owner ) )
            return;

        bool pinned = (owner.Manager as QuestManagerClient).IsPinned( owner );

        bool showPending = false;
        // Going from -1 (no stage yet), any real stage is pending. Otherwise the old stage text is
        // written first, and the new stage is pending only if it differs. Example: 1 to 2 writes
        // stage 1, then stage 2 as pending; 2 to 2 only rewrites stage 2.
        if ( oldStage == -1 )
        {
            showPending = newStage != -1;
        }
        else
        {
            showPending = oldStage != newStage;
            if ( oldStage < StageText.Count )
                UIQuestTab.SetQuest( owner.GraphID, owner.Graph.Title(), pinned, StageText[oldStage], showPending );
        }

        if ( showPending && newStage < StageText.Count )
            UIQuestTab.SetQuestPending( owner.GraphID, owner.Graph.Title(), pinned, StageText[newStage], false );
    }

    public override void Complete()
    {
    }

    private static Quest dialogOwner { get; set; }

    public override bool TryLockDialog()
    {
        // Takes the lock only when no quest holds it and the game isn't paused; returns true
        // whenever this quest is the holder, including when it already was.
        if ( dialogOwner == null && !GameCoreClient.IsGamePaused() )
            dialogOwner = owner;

        return dialogOwner == owner;
    }

    public override bool TryUnlockDialog()
    {
        // Only the holder can release the lock; any other quest gets false.
        if ( dialogOwner == owner )
        {
            dialogOwner = null;
            return true;
        }

        return false;
    }

    public override int DialogResult
    {
        get { return dialogResult; }
        set { dialogResult = value; }
    }

    public static void Reset()
    {
        // Clears the shared lock and result; OnLevelPreLoad calls this before a level load.
        dialogOwner = null;
        dialogResult = 0;
    }

    public override void ShowCompleteDialog( int content )
    {
        TextDatabase textDb = GameCoreClient.TextDatabase;
        UIFlourishPopup.ShowQuestCompleteFlourish( textDb.Text( content ) );
	}

    public override void ShowRewardsDialog( int content, List<int> options )
    {
        TextDatabase textDb = GameCoreClient.TextDatabase;
        UIQuestRewards.ShowQuestRewardDialog( CharacterID( QuestSpeaker.Character1 ),  textDb.Text( content ), options, QuestDialogListener );
	}

    private static int dialogResult = 0;
	private static void QuestDialogListener( int index )
	{
		dialogResult = index + 1;
	}

    public override void ShowOfferQuestDialog( int content, int summary )
    {
        TextDatabase textDb = GameCoreClient.TextDatabase;

        UIQuestDialog.ShowQuestDialog( owner.GraphID, CharacterID( QuestSpeaker.Character1 ), owner.Graph.Title(),
            textDb.Text( content ),
            textDb.Text( summary ),
            QuestDialogListener );
	}

    private static void QuestDialogListener( bool yesNo )
	{
		dialogResult = yesNo ? 2 : 1;
	}

    public override void ShowConversationDialog( List<int> options, List<QuestSpeaker> speakers, int count )
    {
		// The first speaker gives the character id and whether the player speaks first; the texts
		// go into the shared strings list, and a count of 1 shows just the first line.
		bool playerFirst = ( speakers[0] == QuestSpeaker.Player );
		int characterID = CharacterID( speakers[0] );

        TextDatabase textDb = GameCoreClient.TextDatabase;
        textDb.Text( options, strings );

        if ( count == 1 )
            UIConversationDialog.ShowConversationDialog( characterID,  playerFirst, strings[0], QuestDialogListener);
        else
        UIConversationDialog.ShowConversationDialogOptions( characterID, playerFirst,  strings,
			QuestDialogListener );
	}
	private static void QuestDialogListener()
	{
		dialogResult = 1;
	}

	private static List<string> strings = new List<string>( 8 );

    private int CharacterID( QuestSpeaker speaker )
    {
        // The player maps to the local player's character; other speakers index the graph's
        // characters at the speaker value minus 1, falling back to the owner character when the
        // list is empty or too short.
        if ( speaker == QuestSpeaker.Player )
            return PlayerBase.Player.m_CharacterConfig.id;

        int index = (int)speaker - 1;
        if ( !owner.Graph.characters.IsNullOrEmpty() && index < owner.Graph.characters.Length )
            return owner.Graph.characters[index];

        return fallbackCharacterID;
    }

    public int OwnerID
    {
        get
        {
            // Prefers the owning character, then the graph's first character, then the local
            // player.
            if ( fallbackCharacterID != 0 )
                return fallbackCharacterID;
            
            if ( !owner.Graph.characters.IsNullOrEmpty() )
                return owner.Graph.characters[0];

            return PlayerBase.Player.m_CharacterConfig.id;
        }
    }

    private Quest owner;
    private int fallbackCharacterID;
}
