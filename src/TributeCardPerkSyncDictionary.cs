/*
 * Serializable map from tribute card perk type to an integer value.
 */
using Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TributeCardPerkSyncDictionary : Dictionary<TributeCardPerkType, int>
{
    public TributeCardPerkSyncDictionary() { }
}
