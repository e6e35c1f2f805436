/*
 * Central Json.NET setup and parsing helpers. Init puts the project's converters into one shared
 * list and installs a settings factory that hands out that list. AddConverter appends to the same
 * list, so converters added after Init still apply. The Parse methods share a reader factory that
 * disables date parsing, and they reject any content after the first value. Extension methods read
 * dates and optional values from tokens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = System.Object;

namespace Framework {
	public static class Json {
		static List<JsonConverter> defaultConverters = new List<JsonConverter>();

		public static void Init() {
			// Makes Init run its body at most once; it also does nothing if other code set
			// DefaultSettings first.
			if (JsonConvert.DefaultSettings != null) return;
			AddConverter(new AnimationCurveConverter());
			AddConverter(new DateTimeOffsetConverter());
			// With true, the default settings write every long and ulong as a quoted string.
			AddConverter(new LongAndUlongConverter(true));
			AddConverter(new UidJsonConverter());
			AddConverter(new Vector2Converter());
			AddConverter(new Vector3Converter());
			AddConverter(new ColorConverter());
			JsonConvert.DefaultSettings = () => new JsonSerializerSettings { Converters = defaultConverters };
		}

		/// Converters are typically stateless so this should be safe.
		/// https://stackoverflow.com/a/18352540
		public static void AddConverter(JsonConverter converter) => defaultConverters.Add(converter);

		/// <summary>
		/// Quotes only values a double cannot hold exactly; used solely by
		/// ToStringWithEmergencyLongQuoting.
		/// </summary>
		static readonly JsonConverter[] emergencyLongAndUlongConverter = { new LongAndUlongConverter(false) };

		public static string ToStringWithEmergencyLongQuoting(this JToken jToken, Formatting formatting) =>
			jToken.ToString(formatting, emergencyLongAndUlongConverter);

		public static JToken ParseJToken(string rawJson) {
			var reader = MakeJsonTextReader(rawJson);
			JToken result = JToken.Load(reader);
			CheckForEnd(reader);
			return result;
		}
		public static JObject ParseJObject(string rawJson) {
			var reader = MakeJsonTextReader(rawJson);
			JObject result = JObject.Load(reader);
			CheckForEnd(reader);
			return result;
		}
		public static JProperty ParseJProperty(string rawJson) {
			var reader = MakeJsonTextReader(rawJson);
			JProperty result = JProperty.Load(reader);
			CheckForEnd(reader);
			return result;
		}
		public static JArray ParseJArray(string rawJson) {
			var reader = MakeJsonTextReader(rawJson);
			JArray result = JArray.Load(reader);
			CheckForEnd(reader);
			return result;
		}

		static JsonTextReader MakeJsonTextReader(string rawJson) {
			var reader = new JsonTextReader(new StringReader(rawJson));
			// Keeps date-looking text as plain strings, so the date helpers parse it themselves
			// with their own styles.
			reader.DateParseHandling = DateParseHandling.None;
			return reader;
		}
		
		static void CheckForEnd(JsonTextReader reader) {
			// A trailing comment is allowed, but any other token after the value throws, e.g. the
			// second object in "{}{}".
			if (reader.Read() && reader.TokenType != JsonToken.Comment) {
				// If we have fields after "]" say that is a parse failure
				// This seems to: https://github.com/chocolatey/choco/issues/700 and https://stackoverflow.com/questions/33394113/danger-json-net-allows-to-deserialize-invalid-json
				throw new JsonReaderException("Additional text found in JSON string after parsing content.", reader.Path, reader.LineNumber, reader.LinePosition, null);
			}
		}

		public static DateTimeOffset ToDateTimeOffsetWithBugWorkaround(this JToken jToken) {
			// Accepts a property and uses its value; a token that is not a JValue throws on the
			// cast.
			if (jToken is JProperty prop) jToken = prop.Value;
			var jVal = (JValue) jToken;
			if (jVal.Value is string s) return DateTimeOffsetConverter.ParseWithBugWorkaround(s);
			else return (DateTimeOffset) jVal;
		}

		/// <summary>https://stackoverflow.com/q/37388255</summary>
		public static T GetValueOrDefault<T>(this JContainer container, string key) {
			// A missing key gives the default; a JSON null token is not C# null, so it still goes
			// through Value<T>.
			JToken token = container[key];
			return token == null ? default(T) : token.Value<T>();
		}

		/// <summary>https://stackoverflow.com/q/37388255</summary>
		public static T GetValueOrDefault<T>(this JContainer container, string key, T defaultVal) {
			JToken token = container[key];
			return token == null ? defaultVal : token.Value<T>();
		}
	}
}
