/*
 * Defines tutorial and tutorial-card records and a database that loads them from JSON and finds
 * them by id or name. Tutorials are polymorphic: the converter reads each object's type field and
 * deserialises it as the matching subclass. Lookups log an error and return null when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
[JsonConverter(typeof(TutorialDefinitionJsonConverter))]
public abstract class TutorialDefinition
{
  public string name;

  [JsonConverter(typeof(StringEnumConverter))]
  public abstract Type type { get; }

  public enum Type
  {
    Interactive,
    Card
  }
}

[Serializable]
public class InteractiveTutorialDefinition : TutorialDefinition
{
  public int index;

  public override Type type { get { return Type.Interactive; } }
}

[Serializable]
public class CardTutorialDefinition : TutorialDefinition
{
  public int[] cards;

  public override Type type { get { return Type.Card; } }
}

public class TutorialDefinitionJsonConverter : JsonConverter
{
  class TutorialDefinitionResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
  {
    /// <summary>
    /// The converter attribute on the base class also applies to subclasses. Returning null for
    /// concrete subclasses lets them use the default contract instead of re-entering this
    /// converter, which would recurse.
    /// </summary>
    protected override JsonConverter ResolveContractConverter(Type objectType)
    {
      if (typeof(TutorialDefinition).IsAssignableFrom(objectType) && !objectType.IsAbstract)
        return null;

      return base.ResolveContractConverter(objectType);
    }
  }

  /// <summary>
  /// Replace makes deserialised values overwrite member values instead of merging into them.
  /// </summary>
  static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
    ContractResolver = new TutorialDefinitionResolver(),
    ObjectCreationHandling = ObjectCreationHandling.Replace
  };

  public override bool CanConvert(Type objectType)
  {
    return objectType == typeof(TutorialDefinition);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    var jObject = JObject.Load(reader);
    // A missing type field or an unrecognised name throws here; a number outside the enum reaches
    // the throw after the switch.
    var defType = jObject["type"].ToObject<TutorialDefinition.Type>();
    switch (defType)
    {
      case TutorialDefinition.Type.Interactive:
        // Re-parses the object text with these settings, so the outer serializer's settings don't
        // apply to the subclass.
        return JsonConvert.DeserializeObject<InteractiveTutorialDefinition>(jObject.ToString(), settings);
      case TutorialDefinition.Type.Card:
        return JsonConvert.DeserializeObject<CardTutorialDefinition>(jObject.ToString(), settings);
    }
    throw new Exception();
  }

  /// <summary>
  /// With CanWrite false the serializer writes tutorials by its default rules, so WriteJson isn't
  /// called.
  /// </summary>
  public override bool CanWrite { get { return false; } }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    throw new NotSupportedException();
  }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class TutorialAttribute : PropertyAttribute { }
[AttributeUsage(AttributeTargets.Field)]
public sealed class TutorialCardAttribute : PropertyAttribute { }

[Serializable]
public class TutorialCardDefinition
{
  public enum Type
  {
    Standard,
    Ability,
    List,
    Character,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public Type type;
  public string name;
  [Text]
  public int title;
  [Text]
  public int description;
  [GameAsset]
  public int mainAsset;
  [Ability]
  public int abilityid;
  [Character]
  public int characterid;
  [JsonConverter(typeof(StringEnumConverter))]
  public UI3DCharacter.UICamera charactercamera;
  [JsonConverter(typeof(StringEnumConverter))]
  public UI3DCharacter.ForceAnim characteranim;

  public class ListDef
  {
    [Text]
    public int description;
    [GameAsset]
    public int icon;
  }
  public ListDef[] list;
}

[Serializable]
public class TutorialDatabase
{
  public const string filename = "Tutorials";
  const int version = 1;

  /// <summary>
  /// JsonProperty lets the private dictionaries be filled; their keys are tutorial and card ids.
  /// </summary>
  [JsonProperty]
  Dictionary<int, TutorialDefinition> tutorials = new Dictionary<int, TutorialDefinition>();
  [JsonProperty]
  Dictionary<int, TutorialCardDefinition> cards = new Dictionary<int, TutorialCardDefinition>();

  public TutorialDefinition Tutorial(int id)
  {
    // Id 0 returns null without logging, unlike an unknown id.
    if (id == 0) return null;
    TutorialDefinition d = null;
    if (!tutorials.TryGetValue(id, out d))
      Debug.LogError("Failed to find tutorial: " + id);
    return d;
  }
  public TutorialDefinition Tutorial(string name)
  {
    // Case-insensitive linear scan; if names repeat, which entry wins depends on dictionary order,
    // and an entry with a null name throws.
    foreach (var t in tutorials)
      if (t.Value.name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
        return t.Value;
    Debug.LogError("Failed to find tutorial: '" + name + "'");
    return null;
  }

  public TutorialCardDefinition Card(int id)
  {
    if (id == 0) return null;
    TutorialCardDefinition d = null;
    if (!cards.TryGetValue(id, out d)) 
      Debug.LogError("Failed to find card: " + id);
    return d;
  }
  public TutorialCardDefinition Card(string name)
  {
    foreach (var t in cards)
      if (t.Value.name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
        return t.Value;
    Debug.LogError("Failed to find card: '" + name + "'");
    return null;
  }

  static public TutorialDatabase CreateFrom(string filename)
  {
    // Adds no index, so all lookups read the deserialised dictionaries directly.
    return DataHelper.Load<TutorialDatabase>(filename, typeof(TutorialDatabase).Name, null, version);
  }
}
