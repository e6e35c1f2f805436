/*
 * Per-quest UI contract that the quest logic drives: stage progress, completion, dialog locking,
 * and dialogs whose answer is read back through DialogResult.
 */
using System.Collections.Generic;

public abstract class QuestUI
{
    public QuestUI()
    {
    }
    public abstract void Initialise( Quest quest );

    public virtual bool CanShow
    {
		get { return false; }
	}

    public abstract void UpdateProgress( int oldStage, int newStage );

    public abstract void Complete();

    public abstract bool TryLockDialog();

    public abstract bool TryUnlockDialog();

    public abstract int DialogResult { get; set; }

    public abstract void ShowCompleteDialog( int content );

    public abstract void ShowRewardsDialog( int content, List<int> options );

    public abstract void ShowOfferQuestDialog( int content, int summary );

    public abstract void ShowConversationDialog( List<int> options, List<QuestSpeaker> speakers, int count );
}
