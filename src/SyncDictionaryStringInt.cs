/*
 * Concrete, serializable closed forms of the framework's SyncDictionary and SyncSet for string and
 * int keys, each passing isServer through with NetworkTypeNameHandling.Auto and false for the
 * remaining base argument.
 */
using System;
using Framework;

[Serializable]
public class SyncDictionaryStringInt : SyncDictionary<string, int>
{
    public SyncDictionaryStringInt( bool isServer ) : base( isServer, NetworkTypeNameHandling.Auto, false ) { }
}

[Serializable]
public class SyncDictionaryIntInt : SyncDictionary<int, int>
{
    public SyncDictionaryIntInt( bool isServer ) : base( isServer, NetworkTypeNameHandling.Auto, false ) { }
}

[Serializable]
public class SyncSetInt : SyncSet<int>
{
    public SyncSetInt( bool isServer ) : base( isServer, NetworkTypeNameHandling.Auto, false ) { }
}
