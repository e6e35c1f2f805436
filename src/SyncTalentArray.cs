/*
 * Network-synchronised array of talent records, built for the server or client side according to
 * the flag.
 */
using Framework;
using System;
using UnityEngine;

//---------------------------------------------------------------------------------------
[Serializable]
public class SyncTalentArray : SyncArray<SyncableTalent>
{
    public SyncTalentArray(bool isServer) : base(isServer, 0, false)
    {
    }
}
