using System.Linq;
using Framework;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void TheServerReplicatesEntitiesAndRemoteCallsGoBothWays()
    {
        LoginTests.LogInOnce();
        var client = NetworkClient.ActiveClient;
        var server = Engine.Server;
        var connection = server.Connections.Last();
        var serverPlayer = connection.networkEntity;
        Assert.True(Engine.RunUntil(() => client.PlayerNetworkEntity != null));

        // A child entity with synced fields: the client instantiates the registered prefab under the
        // player, applies the state and fires the sync callbacks.
        var serverCharacter = server.CreateEntity(connection, (GameObject)Resources.Load("Character"), "Character", serverPlayer,
            entity => entity.GetComponent<CharacterClient>().m_CharacterDatabaseID.Value = 1);
        Assert.True(Engine.RunUntil(() => GameCoreClient.CharacterClient != null && GameCoreClient.CharacterClient.m_CharacterDatabaseID.Value == 1));
        var character = GameCoreClient.CharacterClient;
        Assert.Same(client.PlayerNetworkEntity.transform, character.transform.parent);

        // An update, one of them larger than a packet, which arrives split and is put back together.
        int changes = 0;
        character.m_CharacterDatabaseID.OnSyncValueChanged += value => changes++;
        var longName = new string('x', 3000);
        serverCharacter.GetComponent<CharacterClient>().m_CharacterDatabaseID.Value = 2;
        serverCharacter.GetComponent<CharacterClient>().m_CurrentZoneEntryPoint.Value = longName;
        server.UpdateEntities(connection, serverCharacter);
        Assert.True(Engine.RunUntil(() => character.m_CurrentZoneEntryPoint.Value == longName));
        Assert.Equal(2, character.m_CharacterDatabaseID.Value);
        Assert.Equal(1, changes);

        // A client RPC reaches the server and its reply (the start's: a fresh code) comes back to the caller.
        CreateAccountLinkingCodeReply reply = null;
        client.PlayerNetworkEntity.GetComponent<AccountLinkingClient>().CreateAccountLinkingCode(r => reply = r);
        Assert.True(Engine.RunUntil(() => reply != null));
        Assert.Equal(8, reply.ClaimCode.Length);

        // A reply that arrives before its handler is set is kept for the handler.
        var earlyReply = client.PlayerNetworkEntity.NetworkRPCWithReply<CreateAccountLinkingCodeReply>("CreateAccountLinkingCode");
        Assert.True(Engine.RunUntil(() => earlyReply.GotReply));
        CreateAccountLinkingCodeReply kept = null;
        earlyReply.HandleReply(r => kept = r);
        Assert.NotNull(kept);
        Assert.Equal(8, kept.ClaimCode.Length);

        // A server RPC reaches the client's [NetworkRPC] method, and a returned value goes back.
        server.SendRPC(connection, serverPlayer, "LevelAchieved", null, 7);
        ControlFlowNode.Status? status = null;
        server.SendRPC(connection, serverPlayer, "ExecuteAutonomous", reader => status = (ControlFlowNode.Status)NetworkInternal.DeserialiseObject(typeof(ControlFlowNode.Status), reader), 999, 0);
        Assert.True(Engine.RunUntil(() => status != null));
        Assert.Equal(ControlFlowNode.Status.Complete, status);
        Assert.Equal("af_level_achieved", AppsFlyer.lastEventName);
        Assert.Equal("7", AppsFlyer.lastEventValues["af_level"]);

        // A destroy removes the client's copy.
        server.DestroyEntity(connection, serverCharacter);
        Assert.True(Engine.RunUntil(() => character == null));
        Assert.Null(GameCoreClient.CharacterClient);
    }

    /// <summary>No message of the program carries a behaviour before another value, so the client's
    /// reader is given one directly: a behaviour of an entity the client has not been sent.</summary>
    [Fact]
    public void ABehaviourOfAnEntityTheClientDoesNotKnowReadsAsNullAndWhatFollowsIsStillRead()
    {
        LoginTests.LogInOnce();
        var unknown = new GameObject("UnknownEntity").AddComponent<NetworkEntity>();
        unknown.networkId = -2;
        try
        {
            var writer = new NetworkWriter();
            writer.Write(unknown.gameObject.AddComponent<AccountLinkingClient>());
            writer.Write(42);
            byte[] data = writer.ToArray();
            var reader = new NetworkReader(data, data.Length) { NetworkEntityContext = NetworkClient.ActiveClient };
            Assert.Null(InGame.Read<AccountLinkingClient>(reader));
            Assert.Equal(42, reader.ReadInt32());
        }
        finally
        {
            Object.Destroy(unknown.gameObject);
        }
    }
}
