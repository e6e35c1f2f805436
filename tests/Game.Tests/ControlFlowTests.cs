using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class ControlFlowTests
{
    static NetworkConnection Connection { get { return Engine.Server.Connections.Last(); } }

    /// <summary>The zone's chest, which the server activated.</summary>
    static ImportantItemHandler Chest { get { return (ImportantItemHandler)ImportantItem.Find("Chest"); } }

    /// <summary>The server calls the client's control flow and waits for its reply.</summary>
    public static ControlFlowNode.Status Call(string rpcName, params object[] parameters)
    {
        ControlFlowNode.Status? status = null;
        Engine.Server.SendRPC(Connection, Connection.networkEntity, rpcName,
            reader => status = (ControlFlowNode.Status)NetworkInternal.DeserialiseObject(typeof(ControlFlowNode.Status), reader), parameters);
        Assert.True(Engine.RunUntil(() => status != null));
        return status.Value;
    }

    [Fact]
    public void ATapOnTheChestOpensItOnceForItsLootAndTheClientRunsTheNodesItOwns()
    {
        ZoneTests.EnterZone();
        var chest = Chest;
        var animator = chest.GetComponent<Animator>();

        // The chest's interaction runs graph 3: the server hands the client the node it owns, which opens
        // the chest, places the chest's loot in a bag at the chest and marks the chest Interacted.
        Assert.False(animator.GetBool("Open"));
        ZoneTests.Interact("Chest");
        Assert.True(Engine.RunUntil(() => animator.GetBool("Open") && (chest.GetState() & ImportantItem.State.Interacted) != 0));
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<LootBagPickup>() != null));
        var bag = Object.FindObjectOfType<LootBagPickup>();
        Assert.Equal(chest.Position, bag.transform.position);
        // It stays until it is collected (within its life of ten seconds).
        EngineHost.RunFrames(120);
        Assert.True(bag.gameObject.activeInHierarchy && !bag.IsFadingOut());

        // Tapped, the bag brings its gold and the battlestone into the user's currencies and bag.
        var inventory = GameCoreClient.UserInventoryClient;
        ZoneTests.Tap(bag.transform.position + Vector3.up * 1.3f);
        Assert.True(Engine.RunUntil(() => PlayerBase.Player.GetCharacterInventory().ItemCount(14) == 1));
        Assert.InRange(inventory.GetCurrencyAmount(GameCore.GoldItemID), 20, 40);
        Assert.True(Engine.RunUntil(() => !bag.gameObject.activeInHierarchy || bag.IsFadingOut()));

        // Opened, the chest shows no icon to a tap.
        ZoneTests.Tap(chest.Position + Vector3.up * 0.5f);
        EngineHost.RunFrames(5);
        Assert.False(chest.InteractConfig.elements[0].isActiveAndEnabled);

        // Asked again, the client runs the node it owns; the server's own nodes go back to it.
        Assert.Equal(ControlFlowNode.Status.Complete, Call("Execute", "Chest", 3, -1, 301));
        Assert.Equal(ControlFlowNode.Status.Deferred, Call("Execute", "Chest", 3, -1, 302));
        Assert.Equal(ControlFlowNode.Status.Deferred, Call("Execute", "Chest", 3, -1, 303));

        // An autonomous graph: map 1's welcome line goes to the game log after the graph's 2 s delay.
        ControlFlowTaskManagerClient.Instance.CreateAutonomousTask(4);
        float asked = Time.unscaledTime;
        var welcome = GameCoreClient.TextDatabase.Text(5701);
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<UIGameLog>().m_TextLines.Any(line => line.text == welcome && line.gameObject.activeSelf)));
        Assert.InRange(Time.unscaledTime - asked, 2f, 2.5f);

        // Item states go to the server and come back synced.
        chest.SetState(ImportantItem.State.Interacted);
        Assert.True(Engine.RunUntil(() => (chest.GetState() & ImportantItem.State.Interacted) != 0));
        chest.ClearState(ImportantItem.State.Interacted);
        Assert.True(Engine.RunUntil(() => (chest.GetState() & ImportantItem.State.Interacted) == 0));

        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void AnItemNotYetRegisteredCompletesWithoutRunning()
    {
        ZoneTests.EnterZone();
        // An item placed after the level's items were registered.
        var barrel = new GameObject("Barrel");
        var animator = barrel.AddComponent<Animator>();
        barrel.AddComponent<ImportantItemHandler>();

        Assert.Equal(ControlFlowNode.Status.Complete, Call("Execute", "Barrel", 3, -1, 301));
        Assert.False(animator.GetBool("Open"));

        ZoneTests.QuitToTitle();
    }

    [Fact]
    public void ConditionsTestTheSyncedVariablesStatisticsItemStatesAndInventory()
    {
        ZoneTests.EnterZone();
        var chest = Chest;
        var server = Engine.Server;
        var character = Startup.OnCharacter<NetworkEntity>(Connection);

        // 501 needs all of variable 7 at 3, three kills of character 101, the chest interacted with
        // and two old maps; 502 needs variable 7 at 99 or a gem collected.
        Assert.Equal(ControlFlowNode.Status.Running, Call("Execute", "Chest", 5, -1, 501));
        var statistics = character.GetComponent<QuestStatisticsClient>();
        character.GetComponent<QuestVariablesClient>().SetVariable(7, 3);
        statistics.characterKills[101] = 3;
        character.GetComponent<ImportantItemStateClient>().states[chest.Key] = ImportantItem.State.Active | ImportantItem.State.Interacted;
        server.UpdateEntities(Connection, character);
        Assert.Equal(ControlFlowNode.Status.Running, Call("Execute", "Chest", 5, -1, 501));

        Startup.UserInventory<SyncInventoryItemArray>(Connection, "m_BagItemInventory").Add(new SyncableInventoryItem(2, 17, 0));
        server.UpdateEntities(Connection, Connection.networkEntity);
        Assert.Equal(ControlFlowNode.Status.Complete, Call("Execute", "Chest", 5, -1, 501));

        Assert.Equal(ControlFlowNode.Status.Running, Call("Execute", "Chest", 5, -1, 502));
        statistics.CollectItem("Gems");
        server.UpdateEntities(Connection, character);
        Assert.Equal(ControlFlowNode.Status.Complete, Call("Execute", "Chest", 5, -1, 502));

        ZoneTests.QuitToTitle();
    }
}
