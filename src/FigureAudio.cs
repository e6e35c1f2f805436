/*
 * Loads a JSON table of figure audio clips and answers lookups by clip id, clip name, or voice and
 * category. Deserialisation walks the voice, sfx and binseq sections, splits each clip name into
 * voice and category, and passes every clip to AddClip, which files it in three dictionaries at
 * once. The sfx and binseq sections are stored under the fixed voices "_sfx" and "_sequence", and
 * the listing properties skip every voice starting with an underscore. Requests by voice and
 * category pick one matching clip at random.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// String-backed named values: the constructor is private, so only these six instances exist, and
/// each converts implicitly to its string, which can differ from the field name as AttachJetpack
/// shows.
/// </summary>
public class FigureAudioCategory
{
  private readonly string category;

  FigureAudioCategory(string _category) {
    category = _category;
  }

  public static readonly FigureAudioCategory EnterWorld   = new FigureAudioCategory("EnterWorld");
  public static readonly FigureAudioCategory LowHealth    = new FigureAudioCategory("LowHealth");
  public static readonly FigureAudioCategory Death        = new FigureAudioCategory("Death");
  public static readonly FigureAudioCategory AttachWeapon = new FigureAudioCategory("AttachWeapon");
  public static readonly FigureAudioCategory AttachJetpack= new FigureAudioCategory("TimeToFly");
  public static readonly FigureAudioCategory Treasure = new FigureAudioCategory("Treasure");

  public static implicit operator string(FigureAudioCategory value)
  {
    return value.category;
  }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class FigureAudioCategoryAttribute : PropertyAttribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class FigureAudioClipAttribute : PropertyAttribute { }

public class FigureAudioDatabase : Framework.JsonConfigSingleton<FigureAudioDatabase, JObject>
{
  private static UnityEngine.Logger logger = Framework.Logging.GetLogger(typeof(FigureAudioDatabase));

  [JsonIgnore]
  public static readonly int currentVersion = 1;

  /// <summary>
  /// Only AddClip writes these tables, and it fills all three for every clip.
  /// </summary>
  private Dictionary<int, FigureAudioClip> figureAudioTableById;
  private Dictionary<string, FigureAudioClip> figureAudioTableByName;
  private Dictionary<string, Dictionary<string, List<FigureAudioClip>>> figureAudioTableByVoice;

  public FigureAudioDatabase() : base()
  {
    figureAudioTableById = new Dictionary<int, FigureAudioClip>();
    figureAudioTableByName = new Dictionary<string, FigureAudioClip>();
    figureAudioTableByVoice = new Dictionary<string, Dictionary<string, List<FigureAudioClip>>>();
  }

  [JsonIgnore]
  public override string ConfigFileName
  {
    get
    {
      return "Client/KeepInProduction/figureAudio.json";
    }
  }

  protected override void DeserialiseJsonConfig(JObject configAsJObject)
  {
    // All three sections must be present, because a missing key gives null here and Categorise
    // calls Properties() on what it receives.
    JObject voice = configAsJObject.Value<JObject>("voice");
    // "voice" has speaker voice categories, like YSB_SpeakerName
    // So we categorise them using default voice Categorizer.
    // We will handle "sfx" and binary sequences (if any) below.
    Categorise(voice, null);

    // "sfx" category has a voice of it's own
    JObject sfx = configAsJObject.Value<JObject>("sfx");
    Categorise(sfx, "_sfx");

    // "binseq" category has a voice of it's own
    JObject binseq = configAsJObject.Value<JObject>("binseq");
    Categorise(binseq, "_sequence");
  }

  private void Categorise(JObject clipList, string fixedVoice)
  {
    foreach (JProperty prop in clipList.Properties())
    {
      string clipName = prop.Name;

      // Walks back over trailing digits so numbered variants share a category: for
      // "Knight_Death02" the loop stops at 12, leaving "Knight_Death". The name must be non-empty,
      // since its last character is read first.
      int charIterator = clipName.Length;

      if (Char.IsNumber(clipName[charIterator - 1]))
      {
        while (charIterator > 0)
        {
          if (!Char.IsNumber(clipName[charIterator - 1]))
            break;
          charIterator--;
        }
      }

      string clipCategory = clipName.Substring(0, charIterator);

      string voice = fixedVoice;
      // With no fixed voice, the text before the first underscore becomes the lowercased voice and
      // the rest the category, so "Knight_Death" gives voice "knight" and category "Death". A name
      // with no underscore, or made only of digits, is logged and skipped.
      if (voice == null)
      {
        int firstUnderscore = clipCategory.IndexOf('_');
        if (firstUnderscore == -1)
        {
          Framework.LoggerExt.LogError(logger, "FigureAudioConfig: Invalid clip name " + prop.Name + ". No voice. Skipping.");
          continue;
        }

        voice = clipCategory.Substring(0, firstUnderscore).ToLower();
        clipCategory = clipCategory.Substring(firstUnderscore + 1, clipCategory.Length - firstUnderscore - 1);
      }

      // The first value in a JArray is the id, the second is the length.
      // The first value is an int, the second must be a float.
      FigureAudioClip clip;
      // An array value supplies id and length; a bare number gives only the id and leaves the
      // length at 0.
      if (prop.Value is JArray)
        clip = new FigureAudioClip(prop.Name, clipCategory, (int)prop.Value[0], (float)prop.Value[1]);
      else
        clip = new FigureAudioClip(prop.Name, clipCategory, prop.Value.Value<int>());

      AddClip(voice, clip);
    }
  }

  /// <summary>
  /// Flattens the category lists of every non-underscore voice into one sequence, evaluated lazily
  /// on each enumeration.
  /// </summary>
  public IEnumerable<FigureAudioClip> FigureAudioClips
  {
    get
    {
      // Filter out voices dictionary keys with a "_" prefix, which indicate sfx or other non-voice clips.
      // Get the entries from all non-sfx keys in the voices category table.
      // Then combine them all into a single enumerable of clips.
      IEnumerable<FigureAudioClip> clips =
        figureAudioTableByVoice.Where(byVoice => !byVoice.Key.StartsWith("_"))
                       .SelectMany(entry => entry.Value)
                       .SelectMany(entry => entry.Value);

      return clips;
    }
  }

  public IEnumerable<string> FigureAudioCategories
  {
    get
    {
      // Get all the category keys from the tables of non-sfx categories
      // Smooth over possible duplicates between voices here.
      var categoryDeduplicator = new HashSet<string>();
      // A category found under several voices is yielded once, in first-seen order.
      foreach (var category in figureAudioTableByVoice.Where(byVoice => !byVoice.Key.StartsWith("_"))
                                                      .SelectMany(entry => entry.Value)
                                                      .Select(entry => entry.Key))
      {
        if (categoryDeduplicator.Contains(category))
          continue;

        categoryDeduplicator.Add(category);
        yield return category;
      }
    }
  }

  public IEnumerable<string> FigureSfxCategories
  {
    get
    {
      Dictionary<string, List<FigureAudioClip>> sfxCategories;
      // Null rather than empty when no sfx clip was loaded, because AddClip creates a voice's
      // table only with its first clip; the binseq property below behaves the same way.
      return figureAudioTableByVoice.TryGetValue("_sfx", out sfxCategories) ? sfxCategories.Keys : null;
    }
  }

  public IEnumerable<string> FigureBinarySequenceCategories
  {
    get
    {
      Dictionary<string, List<FigureAudioClip>> binSeqCategories;
      return figureAudioTableByVoice.TryGetValue("_sequence", out binSeqCategories) ? binSeqCategories.Keys : null;
    }
  }

  public FigureAudioClip GetClip(int clipId)
  {
    FigureAudioClip clip;
    if (figureAudioTableById.TryGetValue(clipId, out clip))
      return clip;

    return null;
  }

  public int GetClipId(string clipName)
  {
    FigureAudioClip clip;
    if (figureAudioTableByName.TryGetValue(clipName, out clip))
      return clip.clipId;

    return -1;
  }

  public int GetVoiceClipId(string voice, string category)
  {
    // A null category returns -1 early; voice must not be null, since it is lowercased next.
    if (category == null)
      return -1;

    // Try to find the clip for a given voice, else search general speaker category.
    voice = voice.ToLower();

    Dictionary<string, List<FigureAudioClip>> byVoice;
    List<FigureAudioClip> clipList;
    // Voice keys were lowercased in AddClip, so the voice match ignores case while the category
    // match is exact.
    if (figureAudioTableByVoice.TryGetValue(voice, out byVoice)
      && byVoice.TryGetValue(category, out clipList))
    {
      // Range with int bounds excludes the upper bound, so any index from 0 to Count - 1 can come
      // back; lists are never empty because each is created together with its first clip.
      return clipList[UnityEngine.Random.Range(0, clipList.Count)].clipId;
    }

    return -1;
  }

  public int GetSfxClipId(string category)
  {
    // Lowercasing leaves "_sfx" unchanged, so it matches the key Categorise stored.
    return GetVoiceClipId("_sfx", category);
  }

  public int GetBinarySequenceId(string category)
  {
    return GetVoiceClipId("_sequence", category);
  }

  private void AddClip(string voice, FigureAudioClip clip)
  {
    // Dictionary.Add throws on a repeated key, so clip ids and names must be unique across all
    // three sections, and a duplicate stops the load partway.
    figureAudioTableById.Add(clip.clipId, clip);
    figureAudioTableByName.Add(clip.clipName, clip);

    voice = voice.ToLower();

    Dictionary<string, List<FigureAudioClip>> byVoice;
    if (!figureAudioTableByVoice.TryGetValue(voice, out byVoice))
    {
      byVoice = new Dictionary<string, List<FigureAudioClip>>();
      figureAudioTableByVoice.Add(voice, byVoice);
    }

    List<FigureAudioClip> clipList;
    if (!byVoice.TryGetValue(clip.clipCategory, out clipList))
    {
      clipList = new List<FigureAudioClip>();
      byVoice.Add(clip.clipCategory, clipList);
    }

    clipList.Add(clip);
  }
}

#region Entry Data Model
public class FigureAudioClip
{
  public readonly string clipName;
  public readonly string clipCategory;
  public readonly int clipId;
  public readonly float clipLength;

  public FigureAudioClip(string _clipName, string _clipCategory, int _clipId, float _clipLength = 0.0f)
  {
    clipName = _clipName;
    clipId = _clipId;
    clipCategory = _clipCategory;
    clipLength = _clipLength;
  }
}
#endregion Entry Data Model
