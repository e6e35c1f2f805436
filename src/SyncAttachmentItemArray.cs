/*
 * Network-synchronised array of attachment items, built for the server or client side according to
 * the flag.
 */
using Framework;
using System;
using UnityEngine;

//---------------------------------------------------------------------------------------
[Serializable]
public class SyncAttachmentItemArray : SyncArray<SyncableAttachmentItem>
{
    public SyncAttachmentItemArray(bool isServer) : base(isServer, 0, false)
    {
    }
}
