/*
 * Network-synchronised array of inventory slots, built for the server or client side according to
 * the flag.
 */
using Framework;
using System;
using UnityEngine;

//---------------------------------------------------------------------------------------
[Serializable]
public class SyncInventoryItemArray : SyncArray<SyncableInventoryItem>
{
    public SyncInventoryItemArray(bool isServer) : base(isServer, 0, false)
    {
    }
}
