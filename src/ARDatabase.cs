/*
 * Holds AR configurations loaded from JSON by integer id. Once CreateFrom has run, it also holds a
 * second index by category name, which is private, not serialized and filled nowhere else.
 * ARJsonConverter reads an ARConfig by buffering the JSON object and deserializing it again under
 * its own settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Framework;
using Newtonsoft.Json;
using UnityEngine;

using Logger=UnityEngine.Logger;

[Serializable]
public class ARDatabase
{
	public const string filename = "ARConfig";
	private const int version = 1;

	static readonly Logger logger = Logging.GetLogger(typeof(ARDatabase));

	[JsonProperty]private Dictionary<int,ARConfig> arDefinitions = new Dictionary<int,ARConfig>();

	/// <summary>
	/// Private and unattributed, so Newtonsoft leaves it empty; loadFusionTagCategories rebuilds it
	/// from arDefinitions.
	/// </summary>
	private readonly Dictionary<string, ARConfig> arDefinitionsByCategoryName = new Dictionary<string, ARConfig>();

	private void loadFusionTagCategories()
	{
		foreach (var entry in arDefinitions.Values)
		{
			// An entry is indexed only when its category is non-null and not yet taken, so the
			// first entry enumerated keeps a shared name; every other entry goes to the error log.
			if (entry.fusionTagCategory != null && !arDefinitionsByCategoryName.ContainsKey(entry.fusionTagCategory))
			{
				arDefinitionsByCategoryName.Add(entry.fusionTagCategory, entry);
			}
			else
			{
				logger.LogError("Duplicate category name in AR config: " + entry.fusionTagCategory);
			}
		}
	}

	public ARConfig Definition(int id)
	{
		ARConfig def;
		// A missing id is logged at normal level, not as an error, and the default value is
		// returned.
		if (!arDefinitions.TryGetValue(id, out def))
        {
			logger.Log("Failed to find AR config: " + id);
        }
		return def;
	}

	public ARConfig DefinitionFromCategoryName(string categoryName)
	{
		ARConfig def;
		if (!arDefinitionsByCategoryName.TryGetValue(categoryName, out def))
		{
			logger.Log("Failed to find AR config for categoryName: " + categoryName);
		}
		return def;
	}

	public static ARDatabase CreateFrom(string filename)
	{
		var database = DataHelper.Load<ARDatabase>(filename, typeof(ARDatabase).Name, null, version);
		if (database != null)
		{
			database.loadFusionTagCategories();
		}

		return database;
	}
}

	
public class ARJsonConverter : JsonConverter
{
	/// <summary>
	/// Replace makes the inner deserialization build new objects and lists instead of adding to
	/// ones a constructor already made, so a default-filled list is overwritten by the JSON list.
	/// </summary>
	static private JsonSerializerSettings settings = new JsonSerializerSettings
	{
	    ContractResolver = new Resolver(),
		ObjectCreationHandling = ObjectCreationHandling.Replace,
	};


    class Resolver : Newtonsoft.Json.Serialization.DefaultContractResolver
	{
		protected override JsonConverter ResolveContractConverter(Type objectType)
		{
			// Returning null for concrete ARConfig types drops any converter declared on them, so
			// the inner DeserializeObject call in ReadJson does not route back into this
			// converter.
			return !objectType.IsAbstract && typeof(ARConfig).IsAssignableFrom(objectType) ? null : base.ResolveContractConverter(objectType);
		}
	}

	public override bool CanConvert(Type objectType)
	{
		var result = objectType == typeof(ARConfig);
		return result;
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		var obj = Newtonsoft.Json.Linq.JObject.Load(reader);
		var result = JsonConvert.DeserializeObject<ARConfig>(obj.ToString(), settings);
		return result;
	}

	/// <summary>
	/// False, so Newtonsoft writes ARConfig with its normal contract and does not call WriteJson.
	/// </summary>
	public override bool CanWrite {
		get {
			return false;
		}
	}
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException();
	}
}
