/*
 * Keeps the runtime state of one quest graph. Initialise fills the shared QuestContext with the
 * entry node, the owner and the manager, and sets the stage to -1. Subclasses then drive nodes
 * through Execute and Tick. QuestClient starts a node when Execute hands it over: it calls Enter
 * once, then calls the node's Execute on each Tick until that returns Complete. Nodes read the
 * providers that Initialise places in the context.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public abstract class Quest {
	public enum State {
		Pending,
		Active,
		Complete
	}

	public enum Status {
		Complete,
		Running,
		Advanced
	}
	
	public IQuestManager Manager {
		get;
		protected set;
	}

	public QuestEntryNode Graph {
		get;
		protected set;
	}

	public int GraphID {
		get;
		protected set;
	}

	public QuestNode CurrentNode {
		get;
		protected set;
	}

	/// <summary>
	/// The owner is read through the context, so after Move this returns the new owner.
	/// </summary>
	public IImportantItem Owner => context.owner;

	public QuestUI UI {
		get;
		protected set;
	}

	public int CurrentStage {
		get;
		protected set;
	}

	/// <summary>
	/// One context is shared by every node this quest runs; Initialise and QuestClient.Initialise
	/// fill it.
	/// </summary>
	public QuestContext context = new QuestContext();

	public abstract Status Tick();

	public abstract void Execute(QuestContext context, QuestNode node);

	public abstract void UpdateProgress(int stage);

	public virtual void Initialise(QuestEntryNode quest, IImportantItem owner, IQuestManager manager) {
		Graph = quest;
		GraphID = quest.id;
		Manager = manager;
		// -1 means no stage has been reached yet. Accepting a yes/no dialog on the server calls
		// UpdateProgress(0).
		CurrentStage = -1;
		context.quest = this;
		context.owner = owner;
		context.questManager = manager.Manager;
	}

	public void Move(IImportantItem newOwner) {
		context.owner = newOwner;
	}

	/// <summary>
	/// The base versions throw NotSupportedException. QuestDialogTreeNode calls ExecuteGraph on the
	/// server, and QuestExitNode calls Complete.
	/// </summary>
	public virtual void ExecuteGraph(QuestContext context, QuestNode node) {
		throw new System.NotSupportedException();
	}

	public virtual void Complete(float xp) {
		throw new System.NotSupportedException();
	}

	public override string ToString() {
		// Falls back to the numeric id when no graph is set.
		if (Graph != null) {
			return Graph.ToString();
		}
		return GraphID.ToString();
	}
}

[System.Serializable]
public sealed class QuestClient : Quest {
	public QuestClient() {
		UI = new QuestUIClient();
	}

	private bool CanExecute {
		get;
		set;
	}

	public override void Initialise(QuestEntryNode quest, IImportantItem owner, IQuestManager manager) {
		base.Initialise(quest, owner, manager);
		context.manager = manager.ControlFlowManager;
		context.stateProvider = ImportantItemStateClient.Instance;
		context.variablesProvider = QuestVariablesClient.Instance;
		context.statisticProvider = QuestStatisticsClient.Instance;
		context.playerStateProvider = PlayerStateClient.Instance;
		UI.Initialise(this);
	}

	public override Status Tick() {
		// Until Execute hands over a node, Tick reports Running without touching CurrentNode.
		if (CanExecute) {
			QuestNode.Status status = CurrentNode.Execute(context);
			// A node that returns Running or Deferred keeps the quest Running; only Complete stops
			// further execution of the node.
			if (status == QuestNode.Status.Complete) {
				CanExecute = false;
				return Status.Complete;
			}
		}
		return Status.Running;
	}

	public override void Execute(QuestContext context, QuestNode node) {
		CurrentNode = node;
		CanExecute = true;
		node.Enter(context);
	}

	public override void UpdateProgress(int stage) {
		CurrentStage = stage;
	}
}
