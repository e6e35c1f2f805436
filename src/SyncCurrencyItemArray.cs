/*
 * Network-synchronised array of currency entries, built for the server or client side according to
 * the flag.
 */
using Framework;
using System;
using UnityEngine;

//---------------------------------------------------------------------------------------
[Serializable]
public class SyncCurrencyItemArray : SyncArray<SyncableCurrencyItem>
{
    public SyncCurrencyItemArray(bool isServer) : base(isServer, 0, false)
    {
    }
}
