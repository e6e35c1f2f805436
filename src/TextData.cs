/*
 * Holds the game's localised text. Sections and a numeric-id-to-name table are loaded from JSON.
 * Load flattens every section into one id-to-text dictionary and then maps each exposed name to
 * its text, so lookups need no section. Every Text overload returns a "Text not found (...)"
 * placeholder for an unknown id instead of null. Section returns null for an unknown id.
 */
using UnityEngine;

using Framework;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[AttributeUsage(AttributeTargets.Field,
                AllowMultiple = true)]
public sealed class TextAttribute : PropertyAttribute {

    /// <summary>
    /// Null when the attribute is used without an argument.
    /// </summary>
    public string sectionName;

    public TextAttribute() : base()
    {
        this.sectionName = null;
    }

    public TextAttribute(string sectionName) : base()
    {
        this.sectionName = sectionName;
    }

}

[System.Serializable]
public class TextSection
{
    public int id;
    public string name;

    public Dictionary<int, string> database = new Dictionary<int, string>();

    public TextSection(int id, string name) {
        this.id = id;
        this.name = name;
    }

    public string Text(int ID) {
	    string text;
	    if (database.TryGetValue(ID, out text)) {
	        return text;
	    } else {
	        return "Text not found (" + ID + ")";
	    }
	}
}

[System.Serializable]
public class TextDatabase
{
	public const int version = 1;
	public enum Language
	{
		English = 0
	}
	[JsonConverter(typeof(StringEnumConverter))]
	public Language language;
	/// <summary>
	/// Private, but serialised through JsonProperty. database and exposedAssets are not serialised
	/// and are rebuilt by Load.
	/// </summary>
	[JsonProperty]
	private Dictionary<int, TextSection> sections;
	private Dictionary<int, string> database;


	[JsonProperty]
	private Dictionary<int, string> exposedIDs = new Dictionary<int, string>();
	private Dictionary<string, string> exposedAssets = new Dictionary<string, string>();

	public TextDatabase(Language language)
	{
		this.language = language;
		sections = new Dictionary<int, TextSection>();
		database = new Dictionary<int, string>();
	}

    public string Text(int ID)
    {
        string text;
        if (database.TryGetValue(ID, out text)) {
            return text;
        } else {
            return "Text not found (" + ID + ")";
        }
    }

	public string[] Text(int[] ID)
	{
		string[] texts = new string[ID.Length];
		for (int i = 0; i < ID.Length; i++) {
			texts[i] = Text(ID[i]);
		}
		return texts;
	}

	/// <summary>
	/// Clears the caller's list and refills it in id order.
	/// </summary>
	public void Text(List<int> IDs, List<string> strings)
	{
		strings.Clear();
		for (int i = 0; i < IDs.Count; i++) {
			strings.Add(Text(IDs[i]));
		}
	}

	/// <summary>
	/// Converts only the first count ids; a count larger than the array length throws
	/// IndexOutOfRangeException.
	/// </summary>
	public string[] Text(int[] ID, int count)
	{
		string[] texts = new string[count];
		for (int i = 0; i < count; i++) {
			texts[i] = Text(ID[i]);
		}
		return texts;
	}

	/// <summary>
	/// String ids resolve only through exposedAssets. A database built with the constructor has
	/// none, so every string lookup returns the placeholder.
	/// </summary>
	public string Text(string ID)
	{
		string text;
		if (exposedAssets.TryGetValue(ID, out text)) {
			return text;
		} else {
			return "Text not found (" + ID + ")";
		}
	}

	public TextSection Section(int ID)
	{
		TextSection text;
		if (sections.TryGetValue(ID, out text)) {
			return text;
		} else {
			return null;
		}
	}

	public static TextDatabase Load(Language language)
	{
		TextDatabase database = DataHelper.Load<TextDatabase>("English", version);

		if (database != null) {
			// Dictionary.Add throws if two sections contain the same numeric id.
			foreach (TextSection section in database.sections.Values) {
				foreach (KeyValuePair<int, string> keyValuePair in section.database) {
					database.database.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}

			foreach (KeyValuePair<int, string> keyValuePair in database.exposedIDs) {
				string result;
				// An exposed name whose numeric id has no text is skipped, so looking up that name
				// later returns the placeholder.
				if (database.database.TryGetValue(keyValuePair.Key, out result)) {
					database.exposedAssets.Add(keyValuePair.Value, result);
				}
			}
		}

		// Null when DataHelper finds no data.
		return database;
	}
}
