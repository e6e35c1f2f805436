/*
 * Wraps a FusableId whose group id is one of three accessory groups (hand weapon, back, hand
 * shield), and refuses to build one from any other group. Raw strings, raw numbers and existing
 * FusableIds all go through FromFusableId. That method maps the invalid id to the shared INVALID
 * instance and any non-accessory group to null. JSON reads and writes the id as its string form
 * through the nested converter.
 */
using Framework;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject]
[JsonConverter(typeof(AccessoryIdConverter))]
[System.Serializable]
public class AccessoryId : FusableId
{
  public const uint ACCESSORY_HAND_WEAPON_GROUP_ID = 0x00000002;
  public const uint ACCESSORY_BACK_GROUP_ID        = 0x00000003;
  public const uint ACCESSORY_HAND_SHIELD_GROUP_ID = 0x00000004;

  private static readonly uint[] VALID_GROUP_IDS = { ACCESSORY_HAND_WEAPON_GROUP_ID, ACCESSORY_HAND_SHIELD_GROUP_ID, ACCESSORY_BACK_GROUP_ID };

  public AccessoryId() : base() {}

  private AccessoryId(FusableId fusableComponentId) : base(fusableComponentId.Id) {}

  private AccessoryId(ulong rawId) : base(rawId) {}
  
  public static readonly new AccessoryId INVALID = new AccessoryId(FusableId.INVALID);

  public static AccessoryId FromRawId(string rawId) 
  {
    var fusableComponentId = Framework.FusableId.CreateFusableId(rawId);
    if (fusableComponentId == null)
      return null;

    return FromFusableId(fusableComponentId);
  }

  public static AccessoryId FromRawId(ulong rawId) 
  {
    var fusableComponentId = new FusableId(rawId);

    return FromFusableId(fusableComponentId);
  }

  public static AccessoryId FromFusableId(FusableId fusableComponentId) 
  {
    // Checked first, so the invalid id yields INVALID rather than going through the group test.
    if (fusableComponentId == FusableId.INVALID)
      return INVALID;

    // An id from a group not listed, say 0x00000001, gets null here, so callers must handle null
    // as well as INVALID.
    if (!IsAccessory(fusableComponentId))
      return null;
      
    return new AccessoryId(fusableComponentId);
  }

  public static bool IsAccessory(FusableId fusableComponentId)
  {
    foreach (var groupId in VALID_GROUP_IDS)
    {
      if (fusableComponentId.FusableGroupId == groupId)
        return true;
    }
    return false;
  }

  public static implicit operator string(AccessoryId value)
  {
    return value.ToString();
  }

  public sealed class AccessoryIdConverter : JsonConverter
  {
    public override bool CanConvert(System.Type objectType)
    {
      return objectType == typeof(AccessoryId);
    }  

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      serializer.Serialize(writer, ((AccessoryId)value).ToString());
    }  

    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
    {
      string data = serializer.Deserialize<string>(reader);
      // Strings that CreateFusableId can't turn into an id, or that name a non-accessory group,
      // both deserialize as null, since FromRawId returns null for either.
      return AccessoryId.FromRawId(data);
    }
  }
}

public static class AcccessoryIdExt
{
  public static AccessoryId ToAccessoryId(this Framework.FusableId fusableId)
  {
    return AccessoryId.FromFusableId(fusableId);
  }
}
