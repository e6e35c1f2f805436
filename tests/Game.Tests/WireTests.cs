/*
 * Round-trips values through NetworkWriter and NetworkReader. One test writes a network
 * serialisable object and a null. The other writes server-side sync array and sync value state and
 * reads it into client-side instances in the same order.
 */
using System.Collections.Generic;
using Framework;
using Xunit;

public class WireTests
{
    /// <summary>
    /// The reader is given the full written length, so it can read everything the writer holds.
    /// </summary>
    static NetworkReader ReaderFor(NetworkWriter writer)
    {
        byte[] data = writer.ToArray();
        return new NetworkReader(data, data.Length);
    }

    [Fact]
    public void ANetworkSerialisableComesBackWithItsFields()
    {
        var writer = new NetworkWriter();
        // The first constructor value does not come back: the read copy's id is expected to be
        // null.
        writer.Write(new Friend("ignored", 1234567890123L, new DisplayName("Zoë", 42)), typeof(Friend), NetworkTypeNameHandling.Auto);
        // A null is written under the same type and must read back as null.
        writer.Write((NetworkSerialisable)null, typeof(Friend), NetworkTypeNameHandling.Auto);

        var reader = ReaderFor(writer);
        Friend friend = reader.ReadNetworkSerialisable<Friend>();
        Assert.Equal("Zoë", friend.displayName.BaseName);
        Assert.Equal(42, friend.displayName.SequenceId);
        Assert.Equal(1234567890123L, friend.timeAdded);
        Assert.Null(friend.id);
        Assert.Null(reader.ReadNetworkSerialisable<Friend>());
    }

    [Fact]
    public void ServerChangesReachTheClientAsDeltas()
    {
        var serverArray = new SyncArrayInt(true);
        var clientArray = new SyncArrayInt(false);
        var serverLevel = new SyncValueInt(1);
        var clientLevel = new SyncValueInt(1);
        var inserted = new List<int>();
        int modified = 0;
        int levelSeen = 0;
        clientArray.OnElementInserted += (idx, element) => inserted.Add(element);
        clientArray.OnModified += () => modified++;
        clientLevel.OnSyncValueChanged += level => levelSeen = level;

        serverArray.Add(5);
        serverArray.Add(7);
        // Worked case: after Add(5), Add(7) and [0]=6, the client sees inserts 5 and 7, then one
        // modification, and ends with {6, 7}.
        serverArray[0] = 6;
        serverLevel.Value = 3;
        Assert.True(serverArray.IsDirty && serverLevel.IsDirty);

        var writer = new NetworkWriter();
        // The array is written before the level, so the client must read them in that same order.
        serverArray.SerialiseState(writer, false);
        serverLevel.SerialiseState(writer, false);
        // The test clears the dirty flags by hand after writing; the final assert checks they stay
        // clear after the client reads.
        serverArray.IsDirty = false;
        serverLevel.IsDirty = false;

        var reader = ReaderFor(writer);
        clientArray.DeserialiseState(reader);
        clientLevel.DeserialiseState(reader);

        Assert.Equal(new[] { 6, 7 }, (int[])clientArray);
        Assert.Equal(new[] { 5, 7 }, inserted);
        Assert.Equal(1, modified);
        Assert.Equal(3, (int)clientLevel);
        Assert.Equal(3, levelSeen);
        Assert.False(serverArray.IsDirty || serverLevel.IsDirty);
    }
}
