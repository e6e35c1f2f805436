/*
 * Keeps per-entity presence state: an online flag and named properties whose values arrive as
 * JSON. UpdateProperties merges incoming JSON into PresenceProperty entries and creates any that
 * are missing. Each entry holds its raw JSON until the first GetValue converts it, caches the
 * object and drops the JSON. GetJsonValue rebuilds JSON from the cached object when needed.
 */
using System.Collections.Generic;
using Framework;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class EntityPresence
{
	public readonly string id;
	public bool isOnline = false;
	public Dictionary<string, PresenceProperty> properties = new Dictionary<string, PresenceProperty>();

    public EntityPresence(string _id)
    {
        this.id = _id;
    }

	public bool HasProperty(string propertyName)
	{
		return properties.ContainsKey(propertyName);
	}

	/// <summary>
	/// An unknown name gives false and default(T). A known name is converted on its first read, so
	/// JSON that cannot become T throws from ToObject instead of returning false.
	/// </summary>
	public bool TryGetProperty<T>(string propertyName, out T propertyVal)
	{
		PresenceProperty val;
		if (properties.TryGetValue(propertyName, out val)) {
			propertyVal = val.GetValue<T>();
			return true;
		} else {
			propertyVal = default(T);
			return false;
		}
	}

	/// <summary>
	/// Names not in the JObject keep their current values. Names that are present get new JSON and
	/// are converted again on their next read.
	/// </summary>
	public void UpdateProperties(JObject propertiesJObject)
	{
		foreach (JProperty propertyJObject in propertiesJObject.Properties()) {
			PresenceProperty property;
			if (!properties.TryGetValue(propertyJObject.Name, out property)) {
				property = new PresenceProperty();
				properties.Add(propertyJObject.Name, property);
			}

			property.SetJsonValue(propertyJObject.Value);
		}
	}
}

namespace Framework
{
	public class PresenceProperty
	{
		private JToken jsonValue;
		private bool isDeserialised = false;

		private object value;

		public bool IsDirty {
			get;
			private set;
		}

		public object GetRawValue()
		{
			return value;
		}

		/// <summary>
		/// The first call fixes the stored object. A later call with a different T casts that
		/// cached object and can throw InvalidCastException.
		/// </summary>
		public T GetValue<T>()
		{
			if (!isDeserialised) {
				value = jsonValue.ToObject<T>();
				isDeserialised = true;
				jsonValue = null;
			}

			return (T) value;
		}

		public JToken GetJsonValue()
		{
			if (IsDirty || (jsonValue == null && isDeserialised)) {
				// Rebuilds the JSON after SetValue changed the value or after a read discarded it;
				// otherwise it returns whatever JSON is stored.
				jsonValue = value != null ? JToken.FromObject(value) : JValue.CreateNull();
				IsDirty = false;
			}

			return jsonValue;
		}

		public void SetValue<T>(T _value)
		{
			object oldValue = this.value;
			this.value = _value;
			this.isDeserialised = true;

			if (this.value != oldValue) {
				IsDirty = true;
			}
		}

		/// <summary>
		/// Clearing the flag makes the next GetValue convert this new JSON instead of returning the
		/// old cached object.
		/// </summary>
		public void SetJsonValue(JToken _jsonValue)
		{
			this.jsonValue = _jsonValue;
			this.isDeserialised = false;
		}
	}
}
