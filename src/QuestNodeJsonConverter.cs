/*
 * Reads quest nodes from JSON by their type field. The converter claims only the abstract
 * QuestNode type. ReadJson loads the object, picks the concrete class from type, and deserializes
 * it again with settings whose resolver drops this converter for concrete node types; without
 * that, the second pass would call back into ReadJson. Writing is not supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public class QuestNodeJsonConverter : JsonConverter {
	/// <summary>
	/// Replace makes deserialized collections, such as links and nodes, replace the instances
	/// created by field initialisers instead of being added to them.
	/// </summary>
	private static JsonSerializerSettings settings = new JsonSerializerSettings {
		ContractResolver = new QuestNodeResolver(),
		ObjectCreationHandling = ObjectCreationHandling.Replace
	};

	private class QuestNodeResolver : DefaultContractResolver {
		protected override JsonConverter ResolveContractConverter(Type objectType) {
			// Returning null for concrete nodes removes the class-level converter attribute, so
			// they deserialize as plain objects.
			if (typeof(QuestNode).IsAssignableFrom(objectType) && !objectType.IsAbstract) {
				return null;
			}
			return base.ResolveContractConverter(objectType);
		}
	}

	public override bool CanConvert(Type objectType) {
		return objectType == typeof(QuestNode);
	}

	public override object ReadJson(JsonReader reader,
									Type objectType,
									object existingValue,
									JsonSerializer serializer) {
		JObject jObject = JObject.Load(reader);
		// ToObject accepts either the enum name written by StringEnumConverter or its number.
		switch (jObject["type"].ToObject<QuestNode.Type>()) {
			case QuestNode.Type.Entry:
				return JsonConvert.DeserializeObject<QuestEntryNode>(jObject.ToString(), settings);
			case QuestNode.Type.Action:
				return JsonConvert.DeserializeObject<QuestActionNode>(jObject.ToString(), settings);
			case QuestNode.Type.DialogTree:
				return JsonConvert.DeserializeObject<QuestDialogTreeNode>(jObject.ToString(), settings);
			case QuestNode.Type.Dialog:
				return JsonConvert.DeserializeObject<QuestDialogNode>(jObject.ToString(), settings);
			case QuestNode.Type.Exit:
				return JsonConvert.DeserializeObject<QuestExitNode>(jObject.ToString(), settings);
			case QuestNode.Type.While:
				// The While type is read as QuestUntilNode.
				return JsonConvert.DeserializeObject<QuestUntilNode>(jObject.ToString(), settings);
			case QuestNode.Type.Selector:
				return JsonConvert.DeserializeObject<QuestSelectorNode>(jObject.ToString(), settings);
			case QuestNode.Type.Condition:
				return JsonConvert.DeserializeObject<QuestConditionNode>(jObject.ToString(), settings);
			default:
				// Any type value not listed above throws.
				throw new Exception();
		}
	}

	public override bool CanWrite => false;

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException();
	}
}
