/*
 * Runs a dialog on the client as a state machine over several ticks. Enter resets the flags.
 * Execute waits for the UI dialog lock and, when required, for an interaction with the owner. It
 * then shows the dialog once and polls the UI result on later ticks. The chosen branch is kept in
 * currentThread; Advance uses it to pick the next node and releases the lock unless that node is
 * another dialog tree. On the server, Enter passes the node to the quest's ExecuteGraph and
 * Execute returns Deferred.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

[System.Serializable]
public sealed class QuestDialogTreeNode : QuestNode {
	/// <summary>
	/// A single static instance serves every dialog tree. Its ack flag is reset by the Initialise
	/// call made the first time a node waits.
	/// </summary>
	private static QuestWaitSelfInteractCondition wait = new QuestWaitSelfInteractCondition();

	/// <summary>
	/// ids runs in step with options and speakers: ids[i] is the node followed when the UI result
	/// is i + 1.
	/// </summary>
	private List<QuestNode> ids = new List<QuestNode>(4);
	
	private List<int> options = new List<int>(4);
	
	private List<QuestSpeaker> speakers = new List<QuestSpeaker>(4);
	
	private int optionCount;
	
	private QuestNode currentThread;
	
	private bool showDialog;
	
	private bool finished;
	
	private bool interacted;
	
	[JsonConverter(typeof(StringEnumConverter))]
	public QuestDialogType dialogType = QuestDialogType.Conversation;
	
	public bool needInteract;
	
	[Text]
	public int text;
	
	[Text]
	public int summary;

	public override Type type => Type.DialogTree;

	public override void OnRestorePreEntry(QuestContext context, int[] variables) {
		if (context.questManager.IsServer) {
			context.needInteract = !needInteract;
		}
	}

	public override void Enter(QuestContext context) {
		if (context.questManager.IsServer) {
			context.quest.ExecuteGraph(context, this);
			return;
		}
		currentThread = this;
		showDialog = true;
		finished = false;
		interacted = false;
	}

	public override Status Execute(QuestContext context) {
		if (context.questManager.IsServer) {
			return Status.Deferred;
		}
		if (finished) {
			return Status.Complete;
		}
		// Nothing is shown until this node holds the dialog lock; until then it keeps running.
		if (!context.quest.UI.TryLockDialog()) {
			return Status.Running;
		}
		// Waits when the node itself requires interaction, or when the context asks for it and
		// there is an owner. Clearing the context flag afterwards stops later dialogs from waiting
		// again.
		if (needInteract || (context.needInteract && context.owner != null)) {
			if (!interacted) {
				wait.Initialise(context, 0, false);
				interacted = true;
			}
			if (!wait.Test(context, 0)) {
				return Status.Running;
			}
			context.needInteract = false;
		}
		// The first tick after the waits shows the dialog; later ticks only poll for an answer. If
		// ShowDialog ends at once, the node completes without setting finished.
		if (showDialog) {
			if (ShowDialog(context.quest) != Status.Running) {
				return Status.Complete;
			}
			showDialog = false;
		}
		else if (UpdateDialog(context.quest) != Status.Running) {
			finished = true;
			return Status.Complete;
		}
		return Status.Running;
	}

	public override void Exit(QuestContext context) {
		if (context.questManager.IsServer && dialogType == QuestDialogType.YesNo
			&& (context.replyFlags & QuestReplyFlag.AcceptedQuest) != 0) {
			context.quest.UpdateProgress(0);
		}
	}

	public override QuestNode Advance(QuestEntryNode graph, QuestContext context) {
		QuestNode questNode = null;
		if (currentThread != null) {
			// A chosen branch other than this node advances from that branch. When the branch is
			// this node, its own links are used. With no branch, the next node is null.
			if (currentThread != this) {
				questNode = currentThread.Advance(graph, context);
			}
			else {
				questNode = base.Advance(graph, context);
			}
		}
		// The lock is kept when another dialog tree follows, so chained dialogs stay on screen.
		if (!(questNode is QuestDialogTreeNode)) {
			context.quest.UI.TryUnlockDialog();
		}
		return questNode;
    }

	private Status ShowDialog(Quest quest) {
		switch (dialogType) {
			case QuestDialogType.YesNo: {
				// A text id of 0 falls back to the graph's summary text.
				int num = ((text != 0) ? text : quest.Graph.summary);
				quest.UI.ShowOfferQuestDialog(num, summary);
				break;
			}
			case QuestDialogType.Options:
				DetermineContent(quest, currentThread, ref options, ref speakers, ref ids);
				quest.UI.ShowRewardsDialog(text, options);
				break;
			case QuestDialogType.Conversation:
				optionCount = DetermineContent(quest, currentThread, ref options, ref speakers, ref ids);
				// A conversation ends immediately if no dialog option passed its test, or if a
				// non-dialog node was reached first (-1).
				if (optionCount == 0 || optionCount == -1) {
					return Status.Complete;
				}
				quest.UI.ShowConversationDialog(options, speakers, optionCount);
				break;
			case QuestDialogType.OneLiner:
				ClearLists();
				options.Add(text);
				speakers.Add(QuestSpeaker.Character1);
				// The single choice leads to the first link's node, or to null when there are no
				// links.
				if (currentThread.links.Count != 0) {
					ids.Add(quest.Graph.Find(currentThread.links[0]));
				}
				else {
					ids.Add(null);
				}
				quest.UI.ShowConversationDialog(options, speakers, 1);
				break;
			case QuestDialogType.Complete:
				quest.UI.ShowCompleteDialog(text);
				return Status.Complete;
		}
		return Status.Running;
	}

	private Status UpdateDialog(Quest quest) {
		// A result of 0 means no answer yet; answers are 1-based. Resetting to 0 keeps the same
		// answer from being read twice.
		int dialogResult = quest.UI.DialogResult;
		if (dialogResult == 0) {
			return Status.Running;
		}
		quest.UI.DialogResult = 0;
		switch (dialogType) {
			case QuestDialogType.YesNo: {
				// Subtraction binds tighter than ^. Result 1 gives 0 ^ 1 = 1, and result 2 gives 1
				// ^ 1 = 0. So result 2 follows links[0] and marks the quest accepted. Result 1
				// follows links[1], or null when there is only one link.
				int index = dialogResult - 1 ^ 1;
				currentThread = ((links.Count == 1 && index == 1) ? null : quest.Graph.Find(links[index]));
				if (index == 0) {
					quest.context.replyFlags |= QuestReplyFlag.AcceptedQuest;
				}
				break;
			}
			case QuestDialogType.Options:
				currentThread = ids[dialogResult - 1];
				// Adds one unit of options[dialogResult - 1] to the player's character inventory
				// and follows the matching branch.
				PlayerBase.Player.GetCharacterInventory().AddItem(options[dialogResult - 1], 1);
				break;
			case QuestDialogType.Conversation:
				currentThread = ids[dialogResult - 1];
				// Choosing a dialog node makes it the current thread. The next tick shows that
				// node's own linked options, because DetermineContent reads currentThread.
				if (currentThread is QuestDialogNode) {
					showDialog = true;
					return Status.Running;
				}
				break;
			case QuestDialogType.OneLiner:
				// Pointing back at this node makes Advance use this node's own links.
				currentThread = this;
				break;
		}
		return Status.Complete;
	}

	private int DetermineContent(Quest quest, QuestNode node, ref List<int> options, ref List<QuestSpeaker> speakers, ref List<QuestNode> ids) {
		ClearLists();
		// Scans the links in order. Each passing dialog node becomes an option. The first passing
		// non-dialog node is appended to ids and stops the scan with -1. For example, links
		// [dialog A, action B], both passing, give options [A.text], ids [A, B] and -1.
		for (int i = 0; i < node.links.Count; i++) {
			QuestNode questNode = quest.Graph.Find(node.links[i]);
			if (questNode != null && questNode.Test(quest.context)) {
				QuestDialogNode questDialogNode = questNode as QuestDialogNode;
				if (questDialogNode != null) {
					options.Add(questDialogNode.text);
					speakers.Add(questDialogNode.speaker);
					ids.Add(questNode);
					continue;
				}
				ids.Add(questNode);
				return -1;
			}
		}
		return options.Count;
	}

	private void ClearLists() {
		options.Clear();
		speakers.Clear();
		ids.Clear();
	}
}
