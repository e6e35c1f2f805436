/*
 * A named group of uid entries; maxEntryId is computed on load rather than stored in JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class UidCategory {
    public ushort categoryId;
    public string categoryName;

    [JsonIgnore]
    public ushort maxEntryId;

    public List<UidEntry> uids = new List<UidEntry>();
}
