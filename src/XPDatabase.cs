/*
 * Loads XP entries grouped in sections and flattens them into one id-keyed table. XP(id) reads
 * that table and returns null for an unknown id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

[AttributeUsage(AttributeTargets.Field)]
public sealed class XPAttribute : UnityEngine.PropertyAttribute
{
}

[Serializable]
public class XP
{
  public int id;
  public float xp;
}

[Serializable]
public class XPSection
{
  public List<XP> database = new List<XP>();
}

[Serializable]
public class XPDatabase
{
  public const string filename = "XP";

  const int version = 1;

  [JsonProperty]
  Dictionary<int, XPSection> sections = new Dictionary<int, XPSection>();
  /// <summary>
  /// Filled only by CreateFrom, from the sections.
  /// </summary>
  Dictionary<int, XP> database = new Dictionary<int, XP>();

  public XP XP(int ID)
  {
    XP xp;
    database.TryGetValue(ID, out xp);
    return xp;
  }

  static public XPDatabase CreateFrom(string filename)
  {
    XPDatabase db = DataHelper.Load<XPDatabase>(filename, version);
    if (db != null)
    {
      // Ids must be unique across all sections, since Add throws on a repeat.
      foreach (var s in db.sections.Values)
      {
        foreach (var xp in s.database)
          db.database.Add(xp.id, xp);
      }
    }

    return db;
  }
}
