/*
 * Holds per-stat and per-module UI details (name text, description text, icon) loaded from a JSON
 * stat list, plus extension methods that turn a possibly missing entry into display text and a
 * sprite. Entries with moduleID 0 are keyed by stat and all others by module id, and lookups
 * choose the table the same way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StatUIDetails
{
  [JsonConverter(typeof(StringEnumConverter))]
  public StatsComponent.Stat stat;
  [Module]
  public int moduleID;
  [Text]
  public int nameTextID;
  [Text]
  public int descriptionTextID;
  [GameAsset]
  public int icon;
}

public static class StatUIDetailsExt
{
  public static string GetStatName(this StatUIDetails details, StatsComponent.Stat stat, int moduleID)
  {
    if (details != null)
      return GameCoreClient.TextDatabase.Text(details.nameTextID);

    // A missing entry gives a placeholder instead of null: moduleID 0 shows the stat, any other
    // value shows the module, for example "*[moduleid 12]?".
    if (moduleID == 0)
      return "*["+stat+"]?";

    return "*[moduleid " + moduleID+ "]?";
  }

  public static string GetStatDescription(this StatUIDetails details, StatsComponent.Stat stat, int moduleID)
  {
    if (details != null)
      return GameCoreClient.TextDatabase.Text(details.descriptionTextID);

    if (moduleID == 0)
      return "*[" + stat + "]? description?";

    return "*[moduleid " + moduleID + "] description?";
  }

  public static Sprite GetStatIcon(this StatUIDetails details, StatsComponent.Stat stat, int moduleID)
  {
    if (details != null)
      return GameCoreClient.GameAssetDatabase.Load<Sprite>(details.icon);

    return null;
  }
}

[Serializable]
public class StatUIDatabase
{
  public const string filename = "StatUIDetails";
  const int version = 1;

  Dictionary<StatsComponent.Stat, StatUIDetails> stats = new Dictionary<StatsComponent.Stat, StatUIDetails>();
  Dictionary<int, StatUIDetails> modules = new Dictionary<int, StatUIDetails>();

  public StatUIDetails StatUIDetails(StatsComponent.Stat stat, int moduleID)
  {
    StatUIDetails details;
    if (moduleID == 0)
      stats.TryGetValue(stat, out details);
    else
      modules.TryGetValue(moduleID, out details);

    return details;
  }

  static public StatUIDatabase CreateFrom(string filename)
  {
    StatUIDatabase db = null;

    // A null from DataHelper.Open leaves db null, so callers must check the result.
    JObject config = DataHelper.Open<StatUIDatabase>(filename, version);
    if (config != null)
    {
      db = new StatUIDatabase();

      JToken token = config.GetValue("statList");
      // The config must contain statList, and a repeated stat or module id throws on Add.
      var detailsList = token.ToObject<List<StatUIDetails>>();
      foreach (var d in detailsList)
      {
        if (d.moduleID == 0)
          db.stats.Add(d.stat, d);
        else
          db.modules.Add(d.moduleID, d);
      }
    }

    return db;
  }
}
