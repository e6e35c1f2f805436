/*
 * One named uid; pendingConfirmation is runtime-only and left out of JSON by JsonIgnore.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class UidEntry {
    public int uid;
    public string uidName;

    [JsonIgnore]
    public bool pendingConfirmation;
    public bool isActive;
}
