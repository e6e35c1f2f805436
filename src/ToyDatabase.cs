/*
 * Maps toy group and model ids to player config ids for figures and to item ids for accessories.
 * CreateFrom loads the two mapping lists and builds lookup dictionaries keyed by a composite int,
 * so the Try methods work only on instances it returned.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class ToyDatabase
{
  const int version = 1;
  public const string filename = "ToyMapping";

  public readonly List<ToyConfigMapping> figureMapping = new List<ToyConfigMapping>();
  public readonly List<AccessoryConfigMapping> accessoryMapping = new List<AccessoryConfigMapping>();
  [JsonIgnore] public IEnumerable<ToyConfigMapping> FigureMapping { get { return figureMapping; } }
  [JsonIgnore] public IEnumerable<AccessoryConfigMapping> AccessoryMapping { get { return accessoryMapping; } }

  Dictionary<int, ToyConfigMapping> figureIdToPlayerConfig;
  Dictionary<int, AccessoryConfigMapping> accessoryIdToItemConfig;

  /// <summary>
  /// Figures and accessories use the same composite key but separate dictionaries, so equal keys
  /// don't collide between them.
  /// </summary>
  public bool TryGetPlayerConfig(FigureId figureId, out int playerConfigId)
  {
    var compositeToyId = CreateCompositeToyId(figureId.FusableGroupId, figureId.FusableModelId);
    ToyConfigMapping mapping = null;
    if (!figureIdToPlayerConfig.TryGetValue(compositeToyId, out mapping))
    {
      playerConfigId = -1;
      //Do not output warning, as this is expected operation when looking for plastic.
      return false;
    }

    playerConfigId = mapping.configMappingId;
    return true;
  }

  public bool TryGetItem(AccessoryId accessoryId, out int itemId)
  {
    var compositeToyId = CreateCompositeToyId(accessoryId.FusableGroupId, accessoryId.FusableModelId);
    AccessoryConfigMapping mapping = null;

    if (!accessoryIdToItemConfig.TryGetValue(compositeToyId, out mapping))
    {
      itemId = -1;
      //Do not output warning, as this is expected operation when looking for plastic.
      return false;
    }

    itemId = mapping.configMappingId;
    return true;
  }

  public bool TryGetItemDefaultCorestone(AccessoryId accessoryId, out int itemId)
  {
    var compositeToyId = CreateCompositeToyId(accessoryId.FusableGroupId, accessoryId.FusableModelId);
    AccessoryConfigMapping mapping = null;

    if (!accessoryIdToItemConfig.TryGetValue(compositeToyId, out mapping))
    {
      itemId = -1;
      return false;
    }

    // A template id of 0 means none and is reported like a missing mapping.
    if (mapping.defaultCorestoneTemplateId == 0)
    {
      itemId = -1;
      return false;
    }

    itemId = mapping.defaultCorestoneTemplateId;
    return true;
  }

  static public ToyDatabase CreateFrom(string filename)
  {
    ToyDatabase db = null;

    try
    {
      // Any failure in this block, including a null result from Load or a duplicate figure key
      // thrown by Add, is caught below and gives null.
      db = DataHelper.Load<ToyDatabase>(filename, nameof(ToyDatabase), null, version);

      db.figureIdToPlayerConfig = new Dictionary<int, ToyConfigMapping>();
      foreach (var toyMapping in db.figureMapping)
      {
        db.figureIdToPlayerConfig.Add(CreateCompositeToyId(toyMapping.m_groupId, toyMapping.m_modelId), toyMapping);
      }

      db.accessoryIdToItemConfig = new Dictionary<int, AccessoryConfigMapping>();
      foreach (var accessoryMapping in db.accessoryMapping)
      {
        var compositeToyId = CreateCompositeToyId(accessoryMapping.m_groupId, accessoryMapping.m_modelId);

        // Unlike figures, a repeated accessory key is logged and skipped, so the first mapping is
        // kept.
        if (db.accessoryIdToItemConfig.ContainsKey(compositeToyId))
        {
          Debug.LogWarning("Duplicate toy => item link in ToyDB. Group: " + accessoryMapping.m_groupId + " Model: " + accessoryMapping.m_modelId);
          continue;
        }

        db.accessoryIdToItemConfig.Add(compositeToyId, accessoryMapping);
      }

      return db;
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// Puts the group id above the low 8 bits: group 2 and model 5 give 0x205 (517). Keys stay
  /// distinct only while model ids are below 256, since larger ones overlap the group bits.
  /// </summary>
  static int CreateCompositeToyId(uint groupId, uint modelId)
  {
    //y = b >> 8
    //x = b & 0xFF

    var i = (int)groupId;
    var m = (int)modelId;

    int res = ((i) << 8) | (m);
    return res;
  }
}
